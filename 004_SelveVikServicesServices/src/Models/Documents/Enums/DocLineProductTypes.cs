namespace SelveVik.Services.Models.Documents.Enums
{
    public enum DocLineProductTypes
    {
        DocLineProductPcs,
        DocLineProductSerialNoPcs,
    }
}

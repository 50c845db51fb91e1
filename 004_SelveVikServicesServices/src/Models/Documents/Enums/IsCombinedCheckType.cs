namespace SelveVik.Services.Models.Documents.Enums
{
    public enum IsCombinedCheckType
    {
        No,
        Yes,
    }
}

namespace SelveVik.Services.Models.Documents.Enums
{
    /// <summary>
    /// The zero value is DocLineProductSerialNoPcs, so an unset field reads as that.
    /// </summary>
    public enum DocLineProductTypes
    {
        DocLineProductSerialNoPcs = 0,
        DocLineProductPcs = 1,
    }
}

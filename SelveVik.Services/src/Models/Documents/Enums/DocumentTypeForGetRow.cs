namespace SelveVik.Services.Models.Documents.Enums
{
    /// <summary>
    /// There is no zero member, so a default value is not Purchase.
    /// </summary>
    public enum DocumentTypeForGetRow
    {
        Purchase = 3,
    }
}

namespace SelveVik.Services.Models.Documents.Enums
{
    /// <summary>
    /// Purchase is 0, the default of an unset field.
    /// </summary>
    public enum IsSale
    {
        Purchase = 0,
    }
}

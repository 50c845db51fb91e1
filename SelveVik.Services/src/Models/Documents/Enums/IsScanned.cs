namespace SelveVik.Services.Models.Documents.Enums
{
    /// <summary>
    /// NotScanned is 0, the default of an unset field.
    /// </summary>
    public enum IsScanned
    {
        NotScanned = 0,
    }
}

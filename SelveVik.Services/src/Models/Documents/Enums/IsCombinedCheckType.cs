namespace SelveVik.Services.Models.Documents.Enums
{
    /// <summary>
    /// No is 0, the default of an unset field.
    /// </summary>
    public enum IsCombinedCheckType
    {
        No = 0,
        Yes = 1,
    }
}

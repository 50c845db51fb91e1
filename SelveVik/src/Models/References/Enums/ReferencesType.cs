namespace SelveVik.Models.References.Enums
{
    /// <summary>
    /// The document reference shows only the lines with differences, or all lines.
    /// </summary>
    public enum ReferencesType
    {
        GetDifferences = 0,
        GetAll = 1,
    }
}

namespace SelveVik.Services.Models.Revisions.Enums
{
    /// <summary>
    /// A revision counts items (Article) or the contents of shelves (Cell).
    /// </summary>
    public enum RevisionTypes
    {
        Article = 1,
        Cell = 2,
    }
}

namespace SelveVik.Services.Models.Revisions.Enums
{
    public enum RevisionTypes
    {
        Article,
        Cell,
        RevisionByItem,
        RevisionByShelf,
    }
}

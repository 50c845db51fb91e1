namespace SelveVik.Services.Models.Documents.Boxes
{
    /// <summary>
    /// How the business group records boxes: not at all, as detailed packages while picking, as
    /// box data when a document is finished, or per document (add-on).
    /// </summary>
    public enum BoxesTypeCheck
    {
        DontCheckBoxes = 0,
        CheckBoxes = 1,
        PalletCheck = 2,
        Document = 3,
    }
}

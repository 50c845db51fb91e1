namespace SelveVik.Services.Models.Documents.Boxes
{
    public enum BoxesTypeCheck
    {
        CheckBoxes,
        Document,
        DontCheckBoxes,
        Package,
        Packing,
        PalletCheck,
    }
}

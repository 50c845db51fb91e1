namespace SelveVik.Services.Models.Revisions.Enums
{
    /// <summary>
    /// RevisionItems is 0, so an unset search type means RevisionItems.
    /// </summary>
    public enum RevisionSearchItemTypes
    {
        RevisionItems = 0,
        BarcodeItems = 1,
        Shelf = 2,
        Item = 3,
        Barcode = 4,
        QtyInBarcode = 5,
        SearchParam = 6,
    }
}

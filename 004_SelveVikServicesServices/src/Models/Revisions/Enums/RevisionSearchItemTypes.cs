namespace SelveVik.Services.Models.Revisions.Enums
{
    public enum RevisionSearchItemTypes
    {
        Barcode,
        BarcodeItems,
        Item,
        QtyInBarcode,
        RevisionItems,
        SearchParam,
        Shelf,
    }
}

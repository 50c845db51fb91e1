namespace SelveVik.Services.Models.Locations.Enums
{
    public enum ItemLocationSearchTypes
    {
        Barcode,
        FreeText,
        FromServise,
        Item,
        ItemId,
        SearchByBarCode,
        SearchByItemId,
        SearchByString,
    }
}

namespace SelveVik.Services.Models.Locations.Enums
{
    /// <summary>
    /// Typed text, a scanned barcode, or one chosen item fetched again by its id.
    /// </summary>
    public enum ItemLocationSearchTypes
    {
        SearchByString = 0,
        SearchByBarCode = 1,
        SearchByItemId = 2,
    }
}

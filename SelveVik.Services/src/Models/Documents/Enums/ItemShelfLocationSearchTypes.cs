namespace SelveVik.Services.Models.Documents.Enums
{
    /// <summary>
    /// Collection into a cart looks at all of the item's shelves; other checks at its shelf
    /// locations.
    /// </summary>
    public enum ItemShelfLocationSearchTypes
    {
        ItemShelfLocations = 0,
        AllItemShelfLocations = 1,
        All = 2,
        ReturnSale = 3,
    }
}

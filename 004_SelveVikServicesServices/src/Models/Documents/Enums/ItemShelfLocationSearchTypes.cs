namespace SelveVik.Services.Models.Documents.Enums
{
    public enum ItemShelfLocationSearchTypes
    {
        All,
        AllItemShelfLocations,
        Default,
        InventorisationSale,
        ItemByIdAndPartNo,
        ItemShelfLocations,
        RestorageShelfs,
        ReturnSale,
    }
}

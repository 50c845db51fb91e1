namespace SelveVik.Services.Models.Documents.Enums
{
    public enum SerialNumbersSearchTypes
    {
        AllViewRegistered,
        ByItemId,
        ItemById,
        LocationAndRelocation,
        Normal,
        ShelfId,
    }
}

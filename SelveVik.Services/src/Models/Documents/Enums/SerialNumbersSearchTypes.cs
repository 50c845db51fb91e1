namespace SelveVik.Services.Models.Documents.Enums
{
    /// <summary>
    /// Normal is 0, so it is the search used when none is chosen.
    /// </summary>
    public enum SerialNumbersSearchTypes
    {
        Normal = 0,
        ByItemId = 1,
        ShelfId = 2,
        AllViewRegistered = 3,
    }
}

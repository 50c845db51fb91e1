namespace SelveVik.Services.Models.Locations
{
    /// <summary>
    /// A serial number of an item on a shelf; Direction is 1 while the unit is on that shelf.
    /// </summary>
    public class ItemSerialNoForShelf
    {
        public string Id { get; set; }
        public string Item_Id { get; set; }
        public string SerialNo { get; set; }
        public string ShelfId { get; set; }
        public int Direction { get; set; }
    }
}

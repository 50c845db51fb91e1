namespace SelveVik.Models.Documents
{
    /// <summary>
    /// Row model for one movement of an item on or off a shelf.
    /// </summary>
    public class ShelfMovementModel
    {
        public string ShelfCode { get; set; }
        public decimal Quantity { get; set; }
        public string Date { get; set; }
    }
}

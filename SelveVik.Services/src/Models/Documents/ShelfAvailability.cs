namespace SelveVik.Services.Models.Documents
{
    /// <summary>
    /// Quantity is a decimal and defaults to 0 when not set.
    /// </summary>
    public class ShelfAvailability
    {
        public string Description { get; set; }
        public string ItemId { get; set; }
        public decimal Quantity { get; set; }
        public string ShelfCode { get; set; }
    }
}

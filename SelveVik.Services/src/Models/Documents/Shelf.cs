namespace SelveVik.Services.Models.Documents
{
    /// <summary>
    /// Quantity is a decimal. Priority and MainPriority are separate ints.
    /// </summary>
    public class Shelf
    {
        public string Description { get; set; }
        public string Id { get; set; }
        public int InRevision { get; set; }
        public bool IsCart { get; set; }
        public bool IsConfirmed { get; set; }
        public int Priority { get; set; }
        public int MainPriority { get; set; }
        public decimal Quantity { get; set; }
        public string ShelfCode { get; set; }
    }
}

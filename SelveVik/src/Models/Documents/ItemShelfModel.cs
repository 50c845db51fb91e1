using SelveVik.Helpers;

namespace SelveVik.Models.Documents
{
    /// <summary>
    /// Row model for a shelf that holds an item.
    /// </summary>
    public class ItemShelfModel
    {
        public string Id { get; set; }
        public string ShelfCode { get; set; }
        public string Description { get; set; }
        public int Priority { get; set; }
        public decimal Quantity { get; set; }
        public int InRevision { get; set; }

        public string ShelfQuantityFormatted => Quantity.ConvertDecimalToString();
    }
}

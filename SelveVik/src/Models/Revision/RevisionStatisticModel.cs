using SelveVik.Helpers;

namespace SelveVik.Models.Revision
{
    /// <summary>
    /// Row model for an item's counted quantity in a revision's statistics.
    /// </summary>
    public class RevisionStatisticModel
    {
        public string ItemId { get; set; }
        public string Description { get; set; }
        public string No2 { get; set; }
        public decimal Quantity { get; set; }

        public string QuantityShortFormatted => Quantity.ConvertDecimalToString();
    }
}

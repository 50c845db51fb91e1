using SelveVik.Helpers;

namespace SelveVik.Models.DocumentPage.BaseDocumentPage
{
    /// <summary>
    /// Row model for an item on the shelf being looked up.
    /// </summary>
    public class ShelfAvailabilityLVModel
    {
        public string ShelfCode { get; set; }
        public string ItemId { get; set; }
        public string Description { get; set; }
        public decimal Quantity { get; set; }

        public bool IsVisibleDescription => !string.IsNullOrEmpty(Description);
        public string QuantityFormatted => Quantity.ConvertDecimalToString();
    }
}

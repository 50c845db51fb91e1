/*
 * Holds a document line's item and quantities for a list, with formatted text for binding.
 */
using SelveVik.Helpers;

namespace CustomPackages.UserInterface.ListViews.Models
{
    public class DocumentLineItemLVModel
    {
        public string Id { get; set; }
        public string ItemId { get; set; }
        public string Description { get; set; }
        public decimal Quantity { get; set; }

        public decimal DocumentQuantity { get; set; }
        public decimal CollectedQuantity { get; set; }

        public string QuantityFormatted => (Quantity).ConvertDecimalToString() ?? "";
        
        public decimal ScannedQty { get; set; }

        public string DocumentQuantityFormatted => (DocumentQuantity).ConvertDecimalToString() ?? "";
       

        /// <summary>
        /// Positive when the document asks for more than Quantity, so 10 against 7 gives 3. It goes
        /// negative when Quantity exceeds it.
        /// </summary>
        public decimal DifferenceQty => DocumentQuantity - Quantity;

        public string DifferenceQtyFormatted => (DifferenceQty).ConvertDecimalToString() ?? "";
        
    }
}

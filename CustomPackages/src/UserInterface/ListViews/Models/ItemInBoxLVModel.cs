/*
 * Describes an item in a box with its expected and scanned quantities, each also exposed as
 * formatted text.
 */
using SelveVik.Helpers;

namespace CustomPackages.UserInterface.ListViews.Models
{
    public class ItemInBoxLVModel
    {
        public string ItemId { get; set; }
        public string ItemDesc { get; set; }
        public string BoxNo { get; set; }
        public decimal Quantity { get; set; }

        public string QuantityFormatted => (Quantity).ConvertDecimalToString() ?? "";
        public decimal ScannedQty { get; set; }

        public string ScannedQtyFormatted => (ScannedQty).ConvertDecimalToString() ?? "";

        /// <summary>
        /// Expected minus scanned, so 5 expected and 2 scanned leave 3. Over-scanning goes
        /// negative.
        /// </summary>
        public decimal DifferenceQty => Quantity - ScannedQty ;

        public string DifferenceQtyFormatted => (DifferenceQty).ConvertDecimalToString() ?? "";
        

    }
}

/*
 * Holds one receiver's line in a purchase distribution and derives display strings and a colour
 * name from its quantities.
 */
using SelveVik.Helpers;

namespace CustomPackages.UserInterface.ListViews.Models
{
    public class DistributionPurchLVModel
    {
        public string Id { get; set; }
        public string DocumentId { get; set; }
        public string DocumemtNo { get; set; }
        public int DocumentType { get; set; }
        public string DocumentLineId { get; set; }
        public string ReceiverCode { get; set; }
        public string ReceiverName { get; set; }
        public decimal NeededQuantity { get; set; }
        public decimal PlaceQuantity { get; set; }
        public string Comment { get; set; }
        public decimal CollectedQuantity { get; set; }

        public string NeededQuantityFormatted
        {

            // Shows the sum of needed and collected, so needed 3 and collected 2 give the text for
            // 5. An empty string replaces a null from the helper.
            get => (NeededQuantity + CollectedQuantity).ConvertDecimalToString() ?? "";
        }

        public string CollectedQuantityFormatted => (CollectedQuantity).ConvertDecimalToString() ?? "";

        public string DifferenceQuantityLabelTextColor
        {
            get
            {
                // The test holds only when NeededQuantity is zero, so green marks a line with
                // nothing left needed.
                if (NeededQuantity + CollectedQuantity == CollectedQuantity)
                    return "Green";

                return "TextColorPrimaryDark";
            }
        }
    }
}

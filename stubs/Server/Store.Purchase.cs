// Part of the stand-in for the WMS API server (stubs/Server): direct-purchase data.
namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// The add-on's direct purchase: how the lines of its purchase documents go to clients
    /// (receivers), the items' countries of origin and weights, and the choices made for lines
    /// left with differences.
    /// </summary>
    public partial class Store
    {
        public List<DistributionData> Distributions { get; set; } = new();
        public List<PurchaseItemData> PurchaseItems { get; set; } = new();
        public List<PurchaseChoiceData> PurchaseChoices { get; set; } = new();

        public PurchaseItemData PurchaseItem(string itemId)
        {
            var item = PurchaseItems.FirstOrDefault(i => i.ItemId == itemId);
            if (item == null)
            {
                PurchaseItems.Add(item = new PurchaseItemData { ItemId = itemId });
            }
            return item;
        }
    }

    /// <summary>
    /// The part of a purchase line that one client ordered (OrderNo): still needed and already
    /// put into the client's packages.
    /// </summary>
    public class DistributionData
    {
        public string Id { get; set; }
        public string DocumentId { get; set; }
        public string LineId { get; set; }
        public string ReceiverId { get; set; }
        public string OrderNo { get; set; }
        public decimal NeededQuantity { get; set; }
        public decimal CollectedQuantity { get; set; }
        /// <summary>The country of origin given when the quantity went to a foreign client.</summary>
        public string CountryOfOrigin { get; set; }
    }

    public class PurchaseItemData
    {
        public string ItemId { get; set; }
        /// <summary>The country id last stored for the item.</summary>
        public string CountryOfOrigin { get; set; }
        /// <summary>Kilograms a piece.</summary>
        public decimal Weight { get; set; }
    }

    /// <summary>
    /// What was decided for an item of a document ended with differences: Option 0 a barcode
    /// added, 1 not found, 2 no barcode; Missing once it is recorded as not found.
    /// </summary>
    public class PurchaseChoiceData
    {
        public string DocumentId { get; set; }
        public string ItemId { get; set; }
        public byte? Option { get; set; }
        public bool Missing { get; set; }
    }
}

// Part of the stand-in for the WMS API server (stubs/Server): package and receiver data.
namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// The add-on's packages ('@' codes) and their receivers.
    /// </summary>
    public partial class Store
    {
        public List<PackageData> Packages { get; set; } = new();
        /// <summary>Contragents (Type 0) and objects (Type 1) that packages are made for.</summary>
        public List<ReceiverData> Receivers { get; set; } = new();

        public PackageData FindPackage(string businessGroupId, string boxNo)
        {
            return Packages.FirstOrDefault(p => p.BusinessGroup_Id == businessGroupId && p.BoxNo == boxNo);
        }

        public ReceiverData FindReceiver(string id) => Receivers.FirstOrDefault(r => r.Id == id);
    }

    public class ReceiverData
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        /// <summary>A client abroad: goods put in its packages need a country of origin.</summary>
        public bool Foreign { get; set; }
    }

    public class PackageData
    {
        public string BoxNo { get; set; }
        public string BusinessGroup_Id { get; set; }
        public decimal Length { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public string ReceiverId { get; set; }
        public int ReceiverType { get; set; }
        /// <summary>The printer the last reprinted label went to.</summary>
        public int? LabelPrinterNo { get; set; }
        public List<PackageItemData> Items { get; set; } = new();

        public bool SameReceiver(PackageData other) => ReceiverId == other.ReceiverId && ReceiverType == other.ReceiverType;

        /// <summary>Adds (or with a negative quantity takes) an item; a row that reaches 0 goes.</summary>
        public void Add(string itemId, decimal quantity)
        {
            var row = Items.FirstOrDefault(i => i.ItemId == itemId);
            if (row == null)
            {
                Items.Add(row = new PackageItemData { ItemId = itemId });
            }
            row.Quantity += quantity;
            Items.RemoveAll(i => i.Quantity <= 0);
        }
    }

    public class PackageItemData
    {
        public string ItemId { get; set; }
        public decimal Quantity { get; set; }
    }
}

using SelveVik.Models.Documents;

namespace SelveVik.Services.Models.Revisions
{
    public class ItemForRevision
    {
        public string Description { get; set; }
        public decimal FreeQty { get; set; }
        public string ItemId { get; set; }
        public bool ItemTracking { get; set; }
        public int OrderMultiple { get; set; }
        public PictureInfoModel PictureInfo { get; set; }
        public decimal QtyInStock { get; set; }
        public decimal Quantity { get; set; }
    }
}

namespace SelveVik.Services.Models.Documents.RequestModels
{
    /// <summary>
    /// CheckType, PrinterNo and Scanned are bytes limited to 0 to 255. Quantity is a decimal, so
    /// fractional counts pass through.
    /// </summary>
    public class PublishCheckedQtyRequestModel : BaseRequestModel
    {
        public string Barcode { get; set; }
        public string BoxId { get; set; }
        public byte CheckType { get; set; }
        public string DocumentForCheckId { get; set; }
        public string ItemId { get; set; }
        public string LineDetail_Id { get; set; }
        public string PartNo { get; set; }
        public byte PrinterNo { get; set; }
        public decimal Quantity { get; set; }
        public byte Scanned { get; set; }
        public string SerialNo { get; set; }
        public string ShelfCode { get; set; }
        public string TmpShelf_Code { get; set; }
    }
}

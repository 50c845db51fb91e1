namespace SelveVik.Services.Models
{
    /// <summary>
    /// CheckType and PrinterNo are bytes, so only 0 to 255 can be sent. Quantity is a decimal.
    /// </summary>
    public class AddForPrintRequestModel : BaseRequestModel
    {
        public string Barcode { get; set; }
        public byte CheckType { get; set; }
        public string DocumentForCheckId { get; set; }
        public string DocumentForCheckLineId { get; set; }
        public int DocumentType { get; set; }
        public string ItemId { get; set; }
        public string LineDetailId { get; set; }
        public byte PrinterNo { get; set; }
        public decimal Quantity { get; set; }
    }
}

namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// PrinterNo is an int here, unlike the byte PrinterNo in AddForPrint and PublishCheckedQty
    /// requests.
    /// </summary>
    public class CreateBoxRequestModel : BaseRequestModel
    {
        public int Count { get; set; }
        public string DocumentForCheckHeaderId { get; set; }
        public decimal Height { get; set; }
        public decimal Length { get; set; }
        public int PrinterNo { get; set; }
        public string Receiver { get; set; }
        public decimal Width { get; set; }
    }
}

namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// PrinterNo is an int and defaults to 0 when not set.
    /// </summary>
    public class FinishPackagingListRequestModel : BaseRequestModel
    {
        public string Id { get; set; }
        public int PrinterNo { get; set; }
    }
}

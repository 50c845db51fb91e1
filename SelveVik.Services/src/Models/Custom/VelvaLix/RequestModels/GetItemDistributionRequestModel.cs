namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// Quantity is a decimal and defaults to 0 when not set.
    /// </summary>
    public class GetItemDistributionRequestModel : BaseRequestModel
    {
        public string DocumentId { get; set; }
        public string ItemId { get; set; }
        public decimal Quantity { get; set; }
    }
}

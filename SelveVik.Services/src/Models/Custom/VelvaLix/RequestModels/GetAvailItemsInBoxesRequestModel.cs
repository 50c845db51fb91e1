namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// ScanType is a byte and defaults to 0 when not set.
    /// </summary>
    public class GetAvailItemsInBoxesRequestModel : BaseRequestModel
    {
        public string ItemId { get; set; }
        public byte ScanType { get; set; }
    }
}

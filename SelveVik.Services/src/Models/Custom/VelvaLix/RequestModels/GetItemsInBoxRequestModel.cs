namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// ScanType is a byte while SearchType is an int. Both default to 0.
    /// </summary>
    public class GetItemsInBoxRequestModel : BaseRequestModel
    {
        public string BoxId { get; set; }
        public string ItemId { get; set; }
        public byte ScanType { get; set; }
        public int SearchType { get; set; }
    }
}

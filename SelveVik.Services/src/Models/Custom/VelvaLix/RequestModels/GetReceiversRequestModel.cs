namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// SearchType is a byte and defaults to 0 when not set.
    /// </summary>
    public class GetReceiversRequestModel : BaseRequestModel
    {
        public string Code { get; set; }
        public byte SearchType { get; set; }
    }
}

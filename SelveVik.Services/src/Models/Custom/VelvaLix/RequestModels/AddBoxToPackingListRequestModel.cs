namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// Id and BoxId go out as JSON keys exactly as named.
    /// </summary>
    public class AddBoxToPackingListRequestModel : BaseRequestModel
    {
        public string BoxId { get; set; }
        public string Id { get; set; }
    }
}

namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// The direction is fixed by the field names: from FromBoxId into ToBoxId.
    /// </summary>
    public class MergeBoxesRequestModel : BaseRequestModel
    {
        public string FromBoxId { get; set; }
        public string ToBoxId { get; set; }
    }
}

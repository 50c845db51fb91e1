namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// Pairs a box with a receiver id. Both are plain strings.
    /// </summary>
    public class ValidateBoxRequestModel : BaseRequestModel
    {
        public string BoxId { get; set; }
        public string ReceiverId { get; set; }
    }
}

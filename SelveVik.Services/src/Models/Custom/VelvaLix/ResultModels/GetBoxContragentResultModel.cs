namespace SelveVik.Services.Models.Custom.VelvaLix.ResultModels
{
    /// <summary>
    /// ContragentCode is the only value added to Code and Message.
    /// </summary>
    public class GetBoxContragentResultModel : BaseResultModel
    {
        public string ContragentCode { get; set; }
    }
}

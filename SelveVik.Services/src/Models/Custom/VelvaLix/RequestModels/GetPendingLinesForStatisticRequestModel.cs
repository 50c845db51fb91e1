namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// GetAll is a byte, not a bool, so it is serialized as a number.
    /// </summary>
    public class GetPendingLinesForStatisticRequestModel : BaseRequestModel
    {
        public byte CheckType { get; set; }
        public string DocumentForCheckHeaderId { get; set; }
        public byte GetAll { get; set; }
    }
}

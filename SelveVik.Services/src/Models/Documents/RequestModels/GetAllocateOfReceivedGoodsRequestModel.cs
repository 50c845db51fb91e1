namespace SelveVik.Services.Models.Documents.RequestModels
{
    /// <summary>
    /// Built by DocumentLine with the line's own Id as DocumentForCheckLineId.
    /// </summary>
    public class GetAllocateOfReceivedGoodsRequestModel : BaseRequestModel
    {
        public string DocumentForCheckId { get; set; }
        public string DocumentForCheckLineId { get; set; }
    }
}

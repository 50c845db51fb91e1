namespace SelveVik.Services.Models.Revisions.RequestModels
{
    public class GetRevisionStatisticRequestModel : BaseRequestModel
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
        public string RevisionId { get; set; }
    }
}

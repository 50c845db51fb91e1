namespace SelveVik.Services.Models.Revisions.RequestModels
{
    public class GetRevisionRequestModel : BaseRequestModel
    {
        public string DocumentNo { get; set; }
        public int DocumentType { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}

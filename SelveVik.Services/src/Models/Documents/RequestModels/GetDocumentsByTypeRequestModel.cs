namespace SelveVik.Services.Models.Documents.RequestModels
{
    /// <summary>
    /// Page and PageSize select one page of documents. The result returns TotalItems and
    /// TotalPages.
    /// </summary>
    public class GetDocumentsByTypeRequestModel : BaseRequestModel
    {
        public string DocumentNo { get; set; }
        public int DocumentType { get; set; }
        public int IsPreCollectionChecked { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}

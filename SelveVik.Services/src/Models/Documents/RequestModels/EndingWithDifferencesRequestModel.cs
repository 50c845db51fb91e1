namespace SelveVik.Services.Models.Documents.RequestModels
{
    /// <summary>
    /// DocumentType is a plain int, not one of the enums.
    /// </summary>
    public class EndingWithDifferencesRequestModel : BaseRequestModel
    {
        public string DocumentId { get; set; }
        public int DocumentType { get; set; }
    }
}

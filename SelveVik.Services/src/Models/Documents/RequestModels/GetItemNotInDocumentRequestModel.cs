namespace SelveVik.Services.Models.Documents.RequestModels
{
    /// <summary>
    /// SearchString is the only field added to the base fields.
    /// </summary>
    public class GetItemNotInDocumentRequestModel : BaseRequestModel
    {
        public string SearchString { get; set; }
    }
}

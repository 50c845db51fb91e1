namespace SelveVik.Services.Models.Documents.RequestModels
{
    /// <summary>
    /// Lang_Id is sent alongside the base fields. IsPreCollectionChecked is an int.
    /// </summary>
    public class GetDocumentsForCheckCountRequestModel : BaseRequestModel
    {
        public int DocumentType { get; set; }
        public int IsPreCollectionChecked { get; set; }
        public string Lang_Id { get; set; }
    }
}

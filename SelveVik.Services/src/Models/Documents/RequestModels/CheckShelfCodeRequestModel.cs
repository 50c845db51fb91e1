namespace SelveVik.Services.Models.Documents.RequestModels
{
    /// <summary>
    /// ShelfCode is the only field added to the base fields.
    /// </summary>
    public class CheckShelfCodeRequestModel : BaseRequestModel
    {
        public string ShelfCode { get; set; }
    }
}

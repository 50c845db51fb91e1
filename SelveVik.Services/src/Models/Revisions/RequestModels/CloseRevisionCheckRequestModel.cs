namespace SelveVik.Services.Models.Revisions.RequestModels
{
    public class CloseRevisionCheckRequestModel : BaseRequestModel
    {
        public string RevisionId { get; set; }
    }
}

namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// The single field names the header whose package statistics are requested.
    /// </summary>
    public class GetDocumentPackageStatRequestModel : BaseRequestModel
    {
        public string DocumentForCheckHeaderId { get; set; }
    }
}

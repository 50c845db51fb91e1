namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// DocumentNo is the only field added to the base fields.
    /// </summary>
    public class GetPackageListForLoadingRequestModel : BaseRequestModel
    {
        public string DocumentNo { get; set; }
    }
}

namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// PackageId is the only field added to the base fields.
    /// </summary>
    public class GetReceiversForPackageRequestModel : BaseRequestModel
    {
        public string PackageId { get; set; }
    }
}

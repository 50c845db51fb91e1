namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// DriverName and RegistrationNo match the fields returned in PackageListHeader.
    /// </summary>
    public class PackageListOperationRequestModel : BaseRequestModel
    {
        public string DriverName { get; set; }
        public string Id { get; set; }
        public string RegistrationNo { get; set; }
    }
}

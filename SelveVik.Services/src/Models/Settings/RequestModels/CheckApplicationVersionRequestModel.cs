namespace SelveVik.Services.Models.Settings.RequestModels
{
    public class CheckApplicationVersionRequestModel : BaseRequestModel
    {
        public string CurrentVersion { get; set; }
    }
}

namespace SelveVik.Services.Models.User.RequestModels
{
    /// <summary>
    /// Does not derive from BaseRequestModel, unlike LoginRequestModel.
    /// </summary>
    public class LoginInnovasysRequestModel
    {
        public string Application_Id { get; set; }
        public string Contragent_Id { get; set; }
        public string Description { get; set; }
        public string DeviceUnique_Id { get; set; }
        public string User_Id { get; set; }
    }
}

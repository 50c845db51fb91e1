namespace SelveVik.Services.Models.User.RequestModels
{
    public class LoginRequestModel : BaseRequestModel
    {
        public string Password { get; set; }
    }
}

namespace SelveVik.Services.Models.Pictures.RequestModels
{
    public class GetPictureInfoRequestModel : BaseRequestModel
    {
        public string ItemIds { get; set; }
    }
}

namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    public class InsertChosenOptionRequestModel : BaseRequestModel
    {
        public string DocumentForCheckHeaderId { get; set; }
        public string ItemId { get; set; }
    }
}

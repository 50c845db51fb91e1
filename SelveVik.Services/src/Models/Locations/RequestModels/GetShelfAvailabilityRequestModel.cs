namespace SelveVik.Services.Models.Locations.RequestModels
{
    public class GetShelfAvailabilityRequestModel : BaseRequestModel
    {
        public string ShelfCode { get; set; }
    }
}

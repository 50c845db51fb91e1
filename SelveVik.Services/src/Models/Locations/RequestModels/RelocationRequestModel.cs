namespace SelveVik.Services.Models.Locations.RequestModels
{
    public class RelocationRequestModel : BaseRequestModel
    {
        public string ItemIds { get; set; }
        public string NewShelfId { get; set; }
        public string OldShelfId { get; set; }
        public decimal Quanty { get; set; }
        public string Serial { get; set; }
    }
}

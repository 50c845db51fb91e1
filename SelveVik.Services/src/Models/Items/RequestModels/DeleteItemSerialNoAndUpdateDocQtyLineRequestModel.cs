namespace SelveVik.Services.Models.Items.RequestModels
{
    public class DeleteItemSerialNoAndUpdateDocQtyLineRequestModel : BaseRequestModel
    {
        public string DocumentForCheckHeaderId { get; set; }
        public string DocumentForCheckLineId { get; set; }
        public string ItemId { get; set; }
        public string ItemSerialNoId { get; set; }
    }
}

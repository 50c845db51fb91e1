namespace SelveVik.Services.Models.Revisions.RequestModels
{
    public class AddRevisionLineRequestModel : BaseRequestModel
    {
        public string ItemId { get; set; }
        public decimal Quantity { get; set; }
        public string RevisionId { get; set; }
        public string SerNo { get; set; }
        public string SerialNo { get; set; }
        public string ShelfCode { get; set; }
    }
}

namespace SelveVik.Services.Models.Revisions.RequestModels
{
    public class AddShelfRevisionLineItemsRequestModel : BaseRequestModel
    {
        public int ClearTable { get; set; }
        public string Lang_Id { get; set; }
        public string Revision_Id { get; set; }
        public string Shelf_Code { get; set; }
    }
}

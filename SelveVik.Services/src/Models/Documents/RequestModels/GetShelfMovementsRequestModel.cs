namespace SelveVik.Services.Models.Documents.RequestModels
{
    /// <summary>
    /// Does not inherit BaseRequestModel, so it sends no User_Id.
    /// </summary>
    public class GetShelfMovementsRequestModel
    {
        public string BusinessGroup_Id { get; set; }
        public string DocId { get; set; }
        public string ItemId { get; set; }
    }
}

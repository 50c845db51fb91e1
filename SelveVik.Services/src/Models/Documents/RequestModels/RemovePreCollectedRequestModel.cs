namespace SelveVik.Services.Models.Documents.RequestModels
{
    /// <summary>
    /// Does not inherit BaseRequestModel, so it sends no User_Id. IsCombined is a byte.
    /// </summary>
    public class RemovePreCollectedRequestModel
    {
        public string BusinessGroup_Id { get; set; }
        public string DocumentNo { get; set; }
        public byte IsCombined { get; set; }
    }
}

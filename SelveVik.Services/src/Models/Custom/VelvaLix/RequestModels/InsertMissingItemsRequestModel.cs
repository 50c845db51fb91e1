namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// Sends a document id and an item id alongside the base fields.
    /// </summary>
    public class InsertMissingItemsRequestModel : BaseRequestModel
    {
        public string DocumentForCheckId { get; set; }
        public string ItemId { get; set; }
    }
}

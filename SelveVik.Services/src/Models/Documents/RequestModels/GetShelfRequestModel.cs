namespace SelveVik.Services.Models.Documents.RequestModels
{
    /// <summary>
    /// Type is an int and defaults to 0 when not set.
    /// </summary>
    public class GetShelfRequestModel : BaseRequestModel
    {
        public string ItemId { get; set; }
        public string ShelfCode { get; set; }
        public int Type { get; set; }
    }
}

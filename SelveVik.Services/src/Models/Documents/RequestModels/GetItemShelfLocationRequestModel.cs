using SelveVik.Services.Models.Documents.Enums;

namespace SelveVik.Services.Models.Documents.RequestModels
{
    /// <summary>
    /// If ItemShelfLocationSearchType is not set, it falls back to that enum's zero value.
    /// </summary>
    public class GetItemShelfLocationRequestModel : BaseRequestModel
    {
        public string DocumentForCheckHeaderId { get; set; }
        public string ItemId { get; set; }
        public ItemShelfLocationSearchTypes ItemShelfLocationSearchType { get; set; }
        public string PartNo { get; set; }
    }
}

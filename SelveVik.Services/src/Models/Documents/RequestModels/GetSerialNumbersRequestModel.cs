using SelveVik.Services.Models.Documents.Enums;

namespace SelveVik.Services.Models.Documents.RequestModels
{
    /// <summary>
    /// If SerialNumbersSearchType is not set, it stays Normal (0).
    /// </summary>
    public class GetSerialNumbersRequestModel : BaseRequestModel
    {
        public string DocumentForCheckId { get; set; }
        public string ItemId { get; set; }
        public SerialNumbersSearchTypes SerialNumbersSearchType { get; set; }
        public string ShelfId { get; set; }
    }
}

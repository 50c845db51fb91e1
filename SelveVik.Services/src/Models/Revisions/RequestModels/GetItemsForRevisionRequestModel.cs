using SelveVik.Services.Models.Revisions.Enums;

namespace SelveVik.Services.Models.Revisions.RequestModels
{
    public class GetItemsForRevisionRequestModel : BaseRequestModel
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
        public string RevisionId { get; set; }
        public RevisionSearchItemTypes RevisionSearchItemType { get; set; }
        public string SearchParam { get; set; }
    }
}

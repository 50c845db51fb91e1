using System.Collections.Generic;

namespace SelveVik.Services.Models.Revisions.ResultModels
{
    public class GetItemsForRevisionResultModel : BaseResultModel
    {
        /// <summary>
        /// Starts empty, unlike Revisions and RevisionStatistics, which stay null until set.
        /// </summary>
        public List<ItemForRevision> ItemsForRevision { get; set; } = new List<ItemForRevision>();
        public int TotalItems { get; set; }
        public int TotalPages { get; set; }
    }
}

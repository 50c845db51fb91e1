using System.Collections.Generic;

namespace SelveVik.Services.Models.Revisions.ResultModels
{
    public class GetRevisionStatisticResultModel : BaseResultModel
    {
        public IEnumerable<RevisionStatistic> RevisionStatistics { get; set; }
        public int TotalItems { get; set; }
        public int TotalPages { get; set; }
    }
}

using System.Collections.Generic;

namespace SelveVik.Services.Models.Revisions.ResultModels
{
    public class GetRevisionsResultModel : BaseResultModel
    {
        public List<RevisionHeader> Revisions { get; set; }
        public int TotalItems { get; set; }
        public int TotalPages { get; set; }
    }
}

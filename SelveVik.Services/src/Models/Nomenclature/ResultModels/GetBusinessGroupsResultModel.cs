using System.Collections.Generic;

namespace SelveVik.Services.Models.Nomenclature.ResultModels
{
    public class GetBusinessGroupsResultModel : BaseResultModel
    {
        public List<BusinessGroup> BusinessGroups { get; set; }
    }
}

using System.Collections.Generic;

namespace SelveVik.Services.Models.Custom.VelvaLix.ResultModels
{
    /// <summary>
    /// List has no initializer, so it is null unless filled.
    /// </summary>
    public class GetItemDistributionResultModel : BaseResultModel
    {
        public List<DistributionPurch> List { get; set; }
    }
}

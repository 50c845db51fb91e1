using System.Collections.Generic;

namespace SelveVik.Services.Models.Custom.VelvaLix.ResultModels
{
    /// <summary>
    /// Packages has no initializer, so it is null unless filled.
    /// </summary>
    public class GetPackageListForLoadingResultModel : BaseResultModel
    {
        public List<PackageListHeader> Packages { get; set; }
    }
}

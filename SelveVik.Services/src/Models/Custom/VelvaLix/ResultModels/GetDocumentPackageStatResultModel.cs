using System.Collections.Generic;

namespace SelveVik.Services.Models.Custom.VelvaLix.ResultModels
{
    /// <summary>
    /// Clients has no initializer, so it is null unless filled.
    /// </summary>
    public class GetDocumentPackageStatResultModel : BaseResultModel
    {
        public List<PurchaseClientInfo> Clients { get; set; }
    }
}

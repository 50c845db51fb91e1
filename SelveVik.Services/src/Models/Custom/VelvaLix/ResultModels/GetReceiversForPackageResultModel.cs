using System.Collections.Generic;

namespace SelveVik.Services.Models.Custom.VelvaLix.ResultModels
{
    /// <summary>
    /// Receivers has no initializer, so it is null unless filled.
    /// </summary>
    public class GetReceiversForPackageResultModel : BaseResultModel
    {
        public List<ReceiverModel> Receivers { get; set; }
    }
}

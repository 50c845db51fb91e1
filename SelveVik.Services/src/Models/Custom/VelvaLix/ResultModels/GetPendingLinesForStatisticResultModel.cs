using System.Collections.Generic;

namespace SelveVik.Services.Models.Custom.VelvaLix.ResultModels
{
    /// <summary>
    /// Lines has no initializer, so it is null unless filled.
    /// </summary>
    public class GetPendingLinesForStatisticResultModel : BaseResultModel
    {
        public List<DocumentLineItem> Lines { get; set; }
    }
}

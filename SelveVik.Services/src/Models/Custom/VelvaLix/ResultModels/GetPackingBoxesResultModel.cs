using System.Collections.Generic;

namespace SelveVik.Services.Models.Custom.VelvaLix.ResultModels
{
    /// <summary>
    /// Boxes has no initializer, so it is null unless filled.
    /// </summary>
    public class GetPackingBoxesResultModel : BaseResultModel
    {
        public List<PackingBox> Boxes { get; set; }
    }
}

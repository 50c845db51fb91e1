using System.Collections.Generic;
using SelveVik.Services.Models.Documents.Boxes;

namespace SelveVik.Services.Models.Documents.Boxes.ResultModels
{
    /// <summary>
    /// Boxes has no initializer, so it is null unless filled.
    /// </summary>
    public class GetBoxesResultModel : BaseResultModel
    {
        public List<Box> Boxes { get; set; }
    }
}

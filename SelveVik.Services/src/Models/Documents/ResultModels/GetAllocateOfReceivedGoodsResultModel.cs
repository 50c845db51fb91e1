using System.Collections.Generic;

namespace SelveVik.Services.Models.Documents.ResultModels
{
    /// <summary>
    /// The list has no initializer, so it is null unless filled.
    /// </summary>
    public class GetAllocateOfReceivedGoodsResultModel : BaseResultModel
    {
        public List<AllocateOfReceivedGoods> AllocateOfReceivedGoods { get; set; }
    }
}

using System.Collections.Generic;

namespace SelveVik.Services.Models.Custom.VelvaLix.ResultModels
{
    /// <summary>
    /// Items has no initializer, so it is null unless filled.
    /// </summary>
    public class GetItemsInBoxResultModel : BaseResultModel
    {
        public List<ItemInBox> Items { get; set; }
    }
}

using System.Collections.Generic;

namespace SelveVik.Services.Models.Documents.ResultModels
{
    /// <summary>
    /// ItemShelfsLocations has no initializer, so it is null unless filled.
    /// </summary>
    public class GetItemShelfLocationResultModel : BaseResultModel
    {
        public List<Shelf> ItemShelfsLocations { get; set; }
    }
}

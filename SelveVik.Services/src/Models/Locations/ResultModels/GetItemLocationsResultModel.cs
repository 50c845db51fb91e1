using System.Collections.Generic;

namespace SelveVik.Services.Models.Locations.ResultModels
{
    public class GetItemLocationsResultModel : BaseResultModel
    {
        public List<ItemLocation> ItemLocations { get; set; }
    }
}

using System.Collections.Generic;
using SelveVik.Services.Models.Documents;

namespace SelveVik.Services.Models.Locations.ResultModels
{
    public class GetShelfAvailabilityResultModel : BaseResultModel
    {
        public List<ShelfAvailability> ShelfAvailabilities { get; set; }
    }
}

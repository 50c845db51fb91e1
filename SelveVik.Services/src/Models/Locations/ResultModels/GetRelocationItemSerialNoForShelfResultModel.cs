using System.Collections.Generic;
using SelveVik.Services.Models.Documents;

namespace SelveVik.Services.Models.Locations.ResultModels
{
    public class GetRelocationItemSerialNoForShelfResultModel : BaseResultModel
    {
        public List<ItemSerialNoForShelf> ItemSerialsNo { get; set; }
    }
}

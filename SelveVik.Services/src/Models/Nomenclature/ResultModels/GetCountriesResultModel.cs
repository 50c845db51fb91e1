using System.Collections.Generic;

namespace SelveVik.Services.Models.Nomenclature.ResultModels
{
    public class GetCountriesResultModel : BaseResultModel
    {
        public IEnumerable<Country> Countries { get; set; }
        public int TotalItems { get; set; }
        public int TotalPages { get; set; }
    }
}

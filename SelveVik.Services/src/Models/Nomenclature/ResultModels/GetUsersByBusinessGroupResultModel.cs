using System.Collections.Generic;

namespace SelveVik.Services.Models.Nomenclature.ResultModels
{
    public class GetUsersByBusinessGroupResultModel : BaseResultModel
    {
        public List<User> Users { get; set; }
    }
}

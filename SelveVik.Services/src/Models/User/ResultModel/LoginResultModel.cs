using SelveVik.Models.Settings;
using SelveVik.Services.Models.Documents.Boxes;
using SelveVik.Services.Models.User.Enums;

namespace SelveVik.Services.Models.User.ResultModel
{
    public class LoginResultModel : BaseResultModel
    {
        public BGMachinesSettings BGMachinesSettings { get; set; }
        public BoxesTypeCheck BoxesTypeCheck { get; set; }
        public string BribeviaURL { get; set; }
        public bool FillQtyFromDocCheck { get; set; }
        public bool IsLogin { get; set; }
        /// <summary>
        /// Defaults to 0, which names no member; only SaleModule (1) is defined.
        /// </summary>
        public SerialNumbersTypeCheck SerialNumbersTypeCheck { get; set; }
        public bool ShowQtyInRevisionDetailsPage { get; set; }
    }
}

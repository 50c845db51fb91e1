using System.Collections.Generic;
using SelveVik.Models.Documents;

namespace SelveVik.Services.Models.Pictures.ResultModels
{
    public class GetPictureInfoResultModel : BaseResultModel
    {
        /// <summary>
        /// Starts empty, so it is not null unless a caller sets null.
        /// </summary>
        public List<PictureInfoModel> Pictures { get; set; } = new List<PictureInfoModel>();
    }
}

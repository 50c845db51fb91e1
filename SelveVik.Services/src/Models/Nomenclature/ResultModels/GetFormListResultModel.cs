using System.Collections.Generic;

namespace SelveVik.Services.Models.Nomenclature.ResultModels
{
    public class GetFormListResultModel : BaseResultModel
    {
        public List<PageFormList> PageForms { get; set; }
        /// <summary>
        /// Same Cyrillic А and М as the matching property in AllPageForms.
        /// </summary>
        public List<PageFormList> АdditionalМainPagesForms { get; set; }
    }
}

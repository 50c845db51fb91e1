using System.Collections.Generic;

namespace SelveVik.Services.Models.Nomenclature
{
    public class AllPageForms
    {
        public List<PageFormList> PageForms { get; set; }
        /// <summary>
        /// The А and М in this name are Cyrillic letters, not Latin.
        /// </summary>
        public List<PageFormList> АdditionalМainPagesForms { get; set; }
    }
}

namespace SelveVik.Services.Models.Nomenclature
{
    public class PageFormList
    {
        public string Caption { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Assembly-qualified name of the page class behind the form ("Namespace.Class, Assembly"),
        /// from which CreatePage builds the page.
        /// </summary>
        public string PageTypeName { get; set; }
    }
}

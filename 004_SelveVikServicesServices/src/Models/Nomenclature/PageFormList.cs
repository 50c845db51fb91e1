namespace SelveVik.Services.Models.Nomenclature
{
    public class PageFormList
    {
        public string Caption { get; set; }
        public int Id { get; set; }
    }
}

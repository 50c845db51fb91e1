namespace SelveVik.Services.Models.Nomenclature
{
    public class BusinessGroup
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool UseShelfs { get; set; }
    }
}

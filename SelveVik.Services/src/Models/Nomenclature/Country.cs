namespace SelveVik.Services.Models.Nomenclature
{
    public class Country
    {
        public string EUCode { get; set; }
        public string Id { get; set; }
        public string IntrastatCode { get; set; }
        public string Name { get; set; }
    }
}

namespace SelveVik.Models.Nomenclature
{
    /// <summary>
    /// Row model for a country of origin.
    /// </summary>
    public class CountryModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string EUCode { get; set; }
        public string IntrastatCode { get; set; }
        // Shown after the name in the country list, e.g. "Китай (CN)".
        public string IdFormatted => $" ({Id})";
    }
}

namespace SelveVik.Models.Settings
{
    /// <summary>
    /// The customer this build is made for.
    /// </summary>
    public class SystemContragentModel
    {
        public string ContragentId { get; set; }
        public string ContragentImage { get; set; }
        public bool IsCustomPage { get; set; }
    }
}

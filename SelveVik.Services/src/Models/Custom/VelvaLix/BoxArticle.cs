namespace SelveVik.Services.Models.Custom.VelvaLix
{
    /// <summary>
    /// Quantity is a decimal, so fractional amounts per box can be listed in EndRevisionPackage
    /// requests.
    /// </summary>
    public class BoxArticle
    {
        public string BoxNo { get; set; }
        public string ItemId { get; set; }
        public decimal Quantity { get; set; }
    }
}

namespace SelveVik.Services.Models.Documents
{
    /// <summary>
    /// Shared by DocumentLine and DocumentLineVelvaLix. ItemTracking and OrderMultiple default to
    /// false and 0.
    /// </summary>
    public class Item
    {
        public string CatalogNo { get; set; }
        public string Description { get; set; }
        public string Description2 { get; set; }
        public string Id { get; set; }
        public string ItemLastShelfNo { get; set; }
        public bool ItemTracking { get; set; }
        public int OrderMultiple { get; set; }
        public string ProducerName { get; set; }
        public string VendorItemNo { get; set; }
    }
}

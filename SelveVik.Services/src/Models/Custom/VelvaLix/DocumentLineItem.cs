namespace SelveVik.Services.Models.Custom.VelvaLix
{
    /// <summary>
    /// DocumentQuantity, CollectedQuantity and Quantity are separate decimal fields for the same
    /// line.
    /// </summary>
    public class DocumentLineItem
    {
        public decimal CollectedQuantity { get; set; }
        public string Description { get; set; }
        public decimal DocumentQuantity { get; set; }
        public string Id { get; set; }
        public string ItemId { get; set; }
        public decimal Quantity { get; set; }
    }
}

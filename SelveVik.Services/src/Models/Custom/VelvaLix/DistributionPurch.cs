namespace SelveVik.Services.Models.Custom.VelvaLix
{
    /// <summary>
    /// How much of a purchase line one receiver still needs and has been given.
    /// </summary>
    public class DistributionPurch
    {
        public string Id { get; set; }
        public string DocumentId { get; set; }
        public string DocumemtNo { get; set; }
        public int DocumentType { get; set; }
        public string DocumentLineId { get; set; }
        public string ReceiverCode { get; set; }
        public string ReceiverName { get; set; }
        public decimal NeededQuantity { get; set; }
        public decimal PlaceQuantity { get; set; }
        public decimal CollectedQuantity { get; set; }
        public string Comment { get; set; }
        public int Prio { get; set; }
    }
}

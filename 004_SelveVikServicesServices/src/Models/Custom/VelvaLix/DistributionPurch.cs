namespace SelveVik.Services.Models.Custom.VelvaLix
{
    public class DistributionPurch
    {
        public string DocumentLineId { get; set; }
        public decimal NeededQuantity { get; set; }
        public string ReceiverCode { get; set; }
        public string ReceiverName { get; set; }
    }
}

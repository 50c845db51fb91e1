namespace SelveVik.Services.Models.Documents
{
    /// <summary>
    /// One receiver's share of a line. NeededQuantity and CollectedQuantity are decimals.
    /// </summary>
    public class AllocateOfReceivedGoods
    {
        public decimal CollectedQuantity { get; set; }
        public string DocumentForCheckSubDetailId { get; set; }
        public decimal NeededQuantity { get; set; }
        public string ReceiverName { get; set; }
    }
}

namespace SelveVik.Services.Models.Custom.VelvaLix
{
    /// <summary>
    /// Count and TotalQty are ints, while TotalWeight is a decimal.
    /// </summary>
    public class PurchaseClientInfo
    {
        public int Count { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public int TotalQty { get; set; }
        public decimal TotalWeight { get; set; }
    }
}

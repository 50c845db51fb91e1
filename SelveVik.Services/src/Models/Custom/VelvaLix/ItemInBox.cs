namespace SelveVik.Services.Models.Custom.VelvaLix
{
    /// <summary>
    /// Quantity and ScannedQty are decimals. Item_Id and Item_Desc keep the underscore in their
    /// names.
    /// </summary>
    public class ItemInBox
    {
        public string BoxNo { get; set; }
        public string Item_Desc { get; set; }
        public string Item_Id { get; set; }
        public decimal Quantity { get; set; }
        public decimal ScannedQty { get; set; }
    }
}

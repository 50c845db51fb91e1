namespace SelveVik.Services.Models.Revisions
{
    public class RevisionStatistic
    {
        public string Description { get; set; }
        public string ItemId { get; set; }
        public string No2 { get; set; }
        public decimal Quantity { get; set; }
    }
}

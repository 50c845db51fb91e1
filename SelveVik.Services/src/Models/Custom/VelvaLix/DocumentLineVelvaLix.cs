using SelveVik.Services.Models.Documents;

namespace SelveVik.Services.Models.Custom.VelvaLix
{
    /// <summary>
    /// The quantities are ints except Current, which is a decimal. Item is null unless set.
    /// </summary>
    public class DocumentLineVelvaLix
    {
        public string Barcode { get; set; }
        public int CheckBeforeAdd { get; set; }
        public int CheckedQuantity { get; set; }
        public decimal Current { get; set; }
        public int DocumentQuantity { get; set; }
        public Item Item { get; set; }
        public string LineDetail_Id { get; set; }
        public int ScanedOrTyped { get; set; }
    }
}

namespace SelveVik.Models.Documents.Relocation
{
    /// <summary>
    /// Row model for an item chosen for relocation: its quantity, or its serial number.
    /// </summary>
    public class ItemRelocationModel
    {
        public string ItemId { get; set; }
        public string QuantityOrSerialNum { get; set; }
    }
}

namespace SelveVik.Models.Documents.Enums
{
    /// <summary>
    /// The line searches (the request's Type) of an outgoing document.
    /// </summary>
    public class DocumentLinesForCheckTypes
    {
        public enum SaleTypes
        {
            ByBarcodeAndInCompleteItemCodeQtyNotCompleted = 0,
            AllItemsFromDocumentQtyNotCompleted = 1,
        }
    }
}

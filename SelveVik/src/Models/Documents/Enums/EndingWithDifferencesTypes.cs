namespace SelveVik.Models.Documents.Enums
{
    /// <summary>
    /// The document type sent when a document is finished; the values match DocumentForCheckTypes.
    /// </summary>
    public enum EndingWithDifferencesTypes
    {
        Sale = 1,
        CreditPurchase = 2,
        Purchase = 3,
        CreditSale = 4,
        TransferRecive = 5,
        TransferSend = 6,
        Collection = 10,
        InputInvoice = 20,
        InputOrder = 21,
        PackageListing = 22,
        Shortage = 23,
        InputComplaint = 24,
        ClientReturn = 26,
    }
}

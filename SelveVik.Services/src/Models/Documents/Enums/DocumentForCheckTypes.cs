namespace SelveVik.Services.Models.Documents.Enums
{
    /// <summary>
    /// What a document is checked as; the values are the server's document types, so a document's
    /// DocumentType casts to this enum. Incoming lists the purchases and sale credits together.
    /// </summary>
    public enum DocumentForCheckTypes
    {
        Sale = 1,
        CreditPurchase = 2,
        Purchase = 3,
        CreditSale = 4,
        TransferRecive = 5,
        TransferSend = 6,
        Inventory = 7,
        Incoming = 8,
        Collection = 10,
        Receiving = 11,
        InputInvoice = 20,
        InputOrder = 21,
        PackageListing = 22,
        Shortage = 23,
        InputComplaint = 24,
        SaleReturn = 25,
        ClientReturn = 26,
    }
}

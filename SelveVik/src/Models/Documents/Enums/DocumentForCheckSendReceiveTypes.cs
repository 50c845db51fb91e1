namespace SelveVik.Models.Documents.Enums
{
    /// <summary>
    /// The direction of a document check: outgoing (Send) or incoming (Receive).
    /// </summary>
    public enum DocumentForCheckSendReceiveTypes
    {
        NoType = 0,
        Send = 1,
        Receive = 2,
        Sale = 3,
        Input = 4,
    }
}

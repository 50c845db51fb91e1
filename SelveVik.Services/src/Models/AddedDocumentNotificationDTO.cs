namespace SelveVik.Models.Documents
{
    /// <summary>
    /// What the notification hub sends when a new document is added.
    /// </summary>
    public class AddedDocumentNotificationDTO
    {
        public string BusinessGroup_Id { get; set; }
    }
}

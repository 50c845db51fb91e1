namespace SelveVik.Models.Documents
{
    /// <summary>
    /// What the user hub sends when another user opens a document.
    /// </summary>
    public class NewUserInDocumentModel
    {
        public string UserId { get; set; }
        public string DocumentNo { get; set; }
    }
}

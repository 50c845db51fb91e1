namespace SelveVik.Services.Models.Documents
{
    /// <summary>
    /// How many documents of one document type wait for checking.
    /// </summary>
    public class DocumentForCheckCount
    {
        public int DocumentType { get; set; }
        public int Count { get; set; }
    }
}

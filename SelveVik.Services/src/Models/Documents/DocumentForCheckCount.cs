using SelveVik.Services.Models.Documents.Enums;

namespace SelveVik.Services.Models.Documents
{
    /// <summary>
    /// How many documents of one document type wait for checking.
    /// </summary>
    public class DocumentForCheckCount
    {
        public DocumentForCheckTypes DocumentType { get; set; }
        public int Count { get; set; }
    }
}

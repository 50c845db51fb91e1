using System.Collections.Generic;

namespace SelveVik.Services.Models.Documents.ResultModels
{
    /// <summary>
    /// Lines starts as an empty list, so it is never null unless set to null.
    /// </summary>
    public class GetDocumentLinesResultModel : BaseResultModel
    {
        public List<DocumentLine> Lines { get; set; } = new List<DocumentLine>();
        public int TotalItems { get; set; }
        public int TotalPages { get; set; }
    }
}

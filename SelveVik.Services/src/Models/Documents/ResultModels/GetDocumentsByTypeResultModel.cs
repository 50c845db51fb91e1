using System.Collections.Generic;

namespace SelveVik.Services.Models.Documents.ResultModels
{
    /// <summary>
    /// Documents has no initializer, unlike Lines in GetDocumentLinesResultModel.
    /// </summary>
    public class GetDocumentsByTypeResultModel : BaseResultModel
    {
        public List<Document> Documents { get; set; }
        public int TotalItems { get; set; }
        public int TotalPages { get; set; }
    }
}

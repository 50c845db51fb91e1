using System.Collections.Generic;

namespace SelveVik.Services.Models.Documents.ResultModels
{
    /// <summary>
    /// DocumentsInfo has no initializer, so it is null unless filled.
    /// </summary>
    public class GetDocumentsForCheckCountResultModel : BaseResultModel
    {
        public List<DocumentForCheckCount> DocumentsInfo { get; set; }
    }
}

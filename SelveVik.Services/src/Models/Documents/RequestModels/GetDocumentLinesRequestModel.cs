using System;
using SelveVik.Services.Models.Documents.Enums;

namespace SelveVik.Services.Models.Documents.RequestModels
{
    /// <summary>
    /// ExpiryDate is not nullable, so it is always sent, as DateTime.MinValue when unset. Page and
    /// PageSize select one page of lines.
    /// </summary>
    public class GetDocumentLinesRequestModel : BaseRequestModel
    {
        public int CheckType { get; set; }
        public DocumentForCheckTypes DocumentForCheckType { get; set; }
        public string Document_Id { get; set; }
        public DateTime ExpiryDate { get; set; }
        public int IsCombinedCheck { get; set; }
        public int IsSale { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
        public string PartNo { get; set; }
        public string SearchString { get; set; }
        public string SerialNo { get; set; }
        public int Type { get; set; }
    }
}

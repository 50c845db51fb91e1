using System;

namespace SelveVik.Services.Models.Documents
{
    /// <summary>
    /// Has its own BusinessGroup_Id without inheriting BaseRequestModel. DocumentDate is not
    /// nullable, so it defaults to DateTime.MinValue.
    /// </summary>
    public class Document
    {
        public string BoxId { get; set; }
        public string BusinessGroup_Id { get; set; }
        public string CombinedNo { get; set; }
        public string Comment { get; set; }
        public string ContragentCode { get; set; }
        public string ContragentName { get; set; }
        public DateTime DocumentDate { get; set; }
        public decimal DocumentDifference { get; set; }
        public string DocumentId { get; set; }
        public string DocumentNo { get; set; }
        public int DocumentType { get; set; }
        public string Id { get; set; }
        public bool IsForCollection { get; set; }
        public string VendorDocumentNo { get; set; }
    }
}

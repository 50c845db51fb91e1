using System;
using Xamarin.Forms;

namespace SelveVik.Models.Documents.Sale
{
    /// <summary>
    /// Row model for a document in the document lists.
    /// </summary>
    public class DocumentModel
    {
        public string Id { get; set; }
        public string DocumentId { get; set; }
        public string DocumentNo { get; set; }
        public int DocumentType { get; set; }
        public DateTime DocumentDate { get; set; }
        public string BusinessGroup_Id { get; set; }
        public string ContragentCode { get; set; }
        public string ContragentName { get; set; }
        public string Comment { get; set; }
        public string CombinedNo { get; set; }
        public string BoxId { get; set; }
        public decimal DocumentDifference { get; set; }
        public bool IsForCollection { get; set; }
        public string VendorDocumentNo { get; set; }

        /// <summary>
        /// Every document row shows the same bundled image; a new source is built on each read.
        /// </summary>
        public ImageSource ImageSource => ImageSource.FromFile("document.jpg");
        /// <summary>
        /// A null DocumentNo prints as nothing before the separator.
        /// </summary>
        public string DocumentNoAndDateText => $"{DocumentNo} / {DocumentDate:dd.MM.yyyy}";
    }
}

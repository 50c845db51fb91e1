using System;

namespace SelveVik.Services.Models.Revisions
{
    public class RevisionHeader
    {
        public string BusinessGroupId { get; set; }
        public string Comment { get; set; }
        public DateTime DocumentDate { get; set; }
        public string DocumentNo { get; set; }
        public string Id { get; set; }
        public string ShelfCode { get; set; }
        public string ShelfId { get; set; }
        public bool UseShelfs { get; set; }
    }
}

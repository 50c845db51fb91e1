/*
 * Holds one revision's header values and derives two display values from them: the date as
 * fixed-format text, and whether the comment is shown.
 */
using System;

namespace SelveVik.Models.Revision
{
    /// <summary>
    /// Row model for a revision (stock count) in the revision list.
    /// </summary>
    public class RevisionHeaderModel
    {
        public string RevisionId { get; set; }
        public string BusinessGroupId { get; set; }
        public string DocumentNo { get; set; }
        public DateTime DocumentDate { get; set; }
        public string Comment { get; set; }
        public string ShelfId { get; set; }
        public string ShelfCode { get; set; }
        public bool UseShelfs { get; set; }

        /// <summary>
        /// Day and month are zero-padded and the year has four digits, so the text is always ten
        /// characters.
        /// </summary>
        public string DocumentDateText => DocumentDate.ToString("dd.MM.yyyy");
        /// <summary>
        /// A comment of only spaces still counts as present and is shown.
        /// </summary>
        public bool IsVisibleComment => !string.IsNullOrEmpty(Comment);
    }
}

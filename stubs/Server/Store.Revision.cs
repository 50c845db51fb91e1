// Part of the stand-in for the WMS API server (stubs/Server): revision data.
namespace SelveVik.Stubs.Server
{
    public partial class Store
    {
        public List<RevisionData> Revisions { get; set; } = new();

        /// <summary>
        /// Whether an open revision already counts this shelf.
        /// </summary>
        public bool ShelfInRevision(string shelfId)
        {
            return Revisions.Any(r => !r.Closed && r.ShelfIds.Contains(shelfId));
        }
    }

    /// <summary>
    /// A stock count: the items it covers, the shelves added to it (the last one is its current
    /// shelf) and the lines counted so far.
    /// </summary>
    public class RevisionData
    {
        public string Id { get; set; }
        public string BusinessGroup_Id { get; set; }
        public string DocumentNo { get; set; }
        public DateTime DocumentDate { get; set; }
        public string Comment { get; set; }
        public bool Closed { get; set; }
        public List<string> ItemIds { get; set; } = new();
        public List<string> ShelfIds { get; set; } = new();
        public List<RevisionLineData> Lines { get; set; } = new();
    }

    public class RevisionLineData
    {
        public string ItemId { get; set; }
        public string ShelfCode { get; set; }
        public decimal Quantity { get; set; }
        public string SerialNo { get; set; }
        public string User_Id { get; set; }
    }
}

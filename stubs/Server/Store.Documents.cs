// Part of the stand-in for the WMS API server (stubs/Server): document data.
namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// What checking documents leaves behind: serial numbers marked on documents, print jobs,
    /// shelf movements, packages and boxes, and the receivers that incoming lines are allocated to.
    /// </summary>
    public partial class Store
    {
        public List<DocumentSerialData> DocumentSerials { get; set; } = new();
        public List<PrintJobData> PrintJobs { get; set; } = new();
        public List<ShelfMovementData> ShelfMovements { get; set; } = new();
        public List<DocumentPackageData> DocumentPackages { get; set; } = new();
        public List<AllocationData> Allocations { get; set; } = new();
        public List<DocumentBoxData> DocumentBoxes { get; set; } = new();

    }

    /// <summary>
    /// A serial number marked on a document line.
    /// </summary>
    public class DocumentSerialData
    {
        public string Id { get; set; }
        public string DocumentId { get; set; }
        public string LineId { get; set; }
        public string ItemId { get; set; }
        public string SerialNo { get; set; }
        public bool Collected { get; set; }
    }

    /// <summary>
    /// A document or item labels sent to a printer.
    /// </summary>
    public class PrintJobData
    {
        public string DocumentId { get; set; }
        public string ItemId { get; set; }
        public decimal Quantity { get; set; }
        public int PrinterNo { get; set; }
    }

    /// <summary>
    /// The part of an incoming line that goes to one receiver: still needed and already received.
    /// </summary>
    public class AllocationData
    {
        public string Id { get; set; }
        public string LineId { get; set; }
        public string ReceiverName { get; set; }
        public decimal NeededQuantity { get; set; }
        public decimal CollectedQuantity { get; set; }
    }

    /// <summary>
    /// A package (box) filled while picking a document; one at a time is open.
    /// </summary>
    public class DocumentPackageData
    {
        public string Id { get; set; }
        public string DocumentId { get; set; }
        public string Description { get; set; }
        public decimal? Height { get; set; }
        public decimal? Width { get; set; }
        public decimal? Length { get; set; }
        /// <summary>Pieces marked into it.</summary>
        public decimal Quantity { get; set; }
        public bool Closed { get; set; }
    }

    /// <summary>
    /// A box (of a box type, with its measures) that a finished document was packed in.
    /// </summary>
    public class DocumentBoxData : SelveVik.Services.Models.Documents.Boxes.Box
    {
        public string DocumentId { get; set; }
    }

    public class ShelfMovementData
    {
        public string BusinessGroup_Id { get; set; }
        public string ItemId { get; set; }
        public string ShelfCode { get; set; }
        public decimal Quantity { get; set; }
        public string DocumentId { get; set; }
        public DateTime Date { get; set; }
    }
}

// Part of the stand-in for the WMS API server (stubs/Server): loading-list data.
namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// The add-on's loading (packing) lists: vehicle, receivers and the packages loaded.
    /// </summary>
    public partial class Store
    {
        public List<PackageListData> PackageLists { get; set; } = new();

        public PackageListData FindPackageList(string businessGroupId, string id)
        {
            return PackageLists.FirstOrDefault(l => l.BusinessGroup_Id == businessGroupId && l.Id == id);
        }
    }

    public class PackageListData
    {
        public string Id { get; set; }
        public string BusinessGroup_Id { get; set; }
        public string DocumentNo { get; set; }
        public string User_Id { get; set; }
        public DateTime CreateDate { get; set; }
        public string DriverName { get; set; }
        public string RegistrationNo { get; set; }
        public bool Finished { get; set; }
        /// <summary>The printer the finished list was printed on.</summary>
        public int? PrinterNo { get; set; }
        public List<PackageListReceiverData> Receivers { get; set; } = new();
        public List<PackageListBoxData> Boxes { get; set; } = new();
    }

    public class PackageListReceiverData
    {
        public string Id { get; set; }
        public string ReceiverId { get; set; }
    }

    public class PackageListBoxData
    {
        public string Id { get; set; }
        public string BoxId { get; set; }
    }
}

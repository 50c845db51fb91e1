using System;

namespace SelveVik.Services.Models.Custom.VelvaLix
{
    /// <summary>
    /// CreateDate is not nullable, so it reads as DateTime.MinValue when unset.
    /// </summary>
    public class PackageListHeader
    {
        public DateTime CreateDate { get; set; }
        public string DocumentNo { get; set; }
        public string DriverName { get; set; }
        public string Id { get; set; }
        public string RegistrationNo { get; set; }
    }
}

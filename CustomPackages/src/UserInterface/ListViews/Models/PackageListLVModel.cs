/*
 * Holds one package entry for LoadPackagesListView, which binds DocumentNo and CreateDateText.
 */
using System;

namespace CustomPackages.UserInterface.ListViews.Models
{
    public class PackageListLVModel
    {
        public string Id { get; set; }
        public string DocumentNo { get; set; }
        public DateTime CreateDate { get; set; }
        public string RegistrationNo { get; set; }
        public string DriverName { get; set; }

        /// <summary>
        /// Day, month and four-digit year joined by literal dots.
        /// </summary>
        public string CreateDateText => CreateDate.ToString("dd.MM.yyyy") ?? "";
        
    }
}

using System;

namespace SelveVik.Services.Models.Settings.ResultModels
{
    public class CheckApplicationVersionResultModel : BaseResultModel
    {
        public string CurrentVersion { get; set; }
        public bool HasNewVersion { get; set; }
        public string NewVersion { get; set; }
        /// <summary>
        /// Not nullable, so it stays DateTime.MinValue when never set.
        /// </summary>
        public DateTime NewVersionReleaseDate { get; set; }
        public string UpdateURL { get; set; }
    }
}

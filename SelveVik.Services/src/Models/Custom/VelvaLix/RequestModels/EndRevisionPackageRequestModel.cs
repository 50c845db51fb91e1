using System.Collections.Generic;

namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// Items has no initializer, so it stays null unless a list is assigned.
    /// </summary>
    public class EndRevisionPackageRequestModel : BaseRequestModel
    {
        public string BoxId { get; set; }
        public List<BoxArticle> Items { get; set; }
    }
}

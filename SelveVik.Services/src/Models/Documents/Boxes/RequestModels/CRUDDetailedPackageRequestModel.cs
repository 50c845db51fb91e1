using SelveVik.Services.Models.Documents.Boxes;

namespace SelveVik.Services.Models.Documents.Boxes.RequestModels
{
    /// <summary>
    /// CRUDTypes has no zero member, so this field must be set to Create or End explicitly.
    /// </summary>
    public class CRUDDetailedPackageRequestModel : BaseRequestModel
    {
        public Box Box { get; set; }
        public string BoxId { get; set; }
        public CRUDTypes CRUDTypes { get; set; }
        public string DocumentForCheckId { get; set; }
    }
}

namespace SelveVik.Services.Models.Documents.Boxes.ResultModels
{
    /// <summary>
    /// BoxId is the only value added to Code and Message.
    /// </summary>
    public class CRUDDetailedPackageResultModel : BaseResultModel
    {
        public string BoxId { get; set; }
    }
}

namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// Has the same fields as AddBoxToPackingListRequestModel, so the two can be built from one
    /// PackingBox.
    /// </summary>
    public class DeletePackingBoxRequestModel : BaseRequestModel
    {
        public string BoxId { get; set; }
        public string Id { get; set; }
    }
}

namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// Id is the only field added to the base fields.
    /// </summary>
    public class GetPackingBoxesRequestModel : BaseRequestModel
    {
        public string Id { get; set; }
    }
}

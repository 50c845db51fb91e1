namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// BoxNo is the only field added to the base user and business group fields.
    /// </summary>
    public class GetBoxByCodeRequestModel : BaseRequestModel
    {
        public string BoxNo { get; set; }
    }
}

namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// ItemId is the only field added to the base fields.
    /// </summary>
    public class LoadCountryOfOriginRequestModel : BaseRequestModel
    {
        public string ItemId { get; set; }
    }
}

namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// Code is the only field added to the base fields.
    /// </summary>
    public class IsContragentForeignRequestModel : BaseRequestModel
    {
        public string Code { get; set; }
    }
}

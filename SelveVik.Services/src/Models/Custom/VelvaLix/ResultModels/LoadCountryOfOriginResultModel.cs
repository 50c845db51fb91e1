namespace SelveVik.Services.Models.Custom.VelvaLix.ResultModels
{
    /// <summary>
    /// CountryOfOrigin is a string and is null unless set.
    /// </summary>
    public class LoadCountryOfOriginResultModel : BaseResultModel
    {
        public string CountryOfOrigin { get; set; }
    }
}

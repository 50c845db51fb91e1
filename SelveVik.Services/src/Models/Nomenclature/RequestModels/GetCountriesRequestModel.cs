namespace SelveVik.Services.Models.Nomenclature.RequestModels
{
    public class GetCountriesRequestModel : BaseRequestModel
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
        public string SearchString { get; set; }
        public byte SearchType { get; set; }
    }
}

namespace SelveVik.Services.Models.Locations.ResultModels
{
    public class GetShelfIdResultModel : BaseResultModel
    {
        public string Id { get; set; }
        public string ShelfCode { get; set; }
    }
}

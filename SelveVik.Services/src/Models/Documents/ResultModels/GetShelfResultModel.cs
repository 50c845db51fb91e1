namespace SelveVik.Services.Models.Documents.ResultModels
{
    /// <summary>
    /// Shelf is null unless the result fills it.
    /// </summary>
    public class GetShelfResultModel : BaseResultModel
    {
        public Shelf Shelf { get; set; }
    }
}

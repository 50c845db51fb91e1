namespace SelveVik.Services.Models.Custom.VelvaLix.ResultModels
{
    /// <summary>
    /// Quantity is an int here, while ItemInBox and BoxArticle hold decimals.
    /// </summary>
    public class GetArticleFromBoxResultModel : BaseResultModel
    {
        public string ItemId { get; set; }
        public int Quantity { get; set; }
    }
}

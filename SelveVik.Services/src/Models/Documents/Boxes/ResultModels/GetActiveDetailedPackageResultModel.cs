namespace SelveVik.Services.Models.Documents.Boxes.ResultModels
{
    /// <summary>
    /// Package is null unless the result fills it.
    /// </summary>
    public class GetActiveDetailedPackageResultModel : BaseResultModel
    {
        public Box Package { get; set; }
    }
}

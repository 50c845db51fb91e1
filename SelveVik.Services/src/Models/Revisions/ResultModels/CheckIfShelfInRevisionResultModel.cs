namespace SelveVik.Services.Models.Revisions.ResultModels
{
    public class CheckIfShelfInRevisionResultModel : BaseResultModel
    {
        public int InRevision { get; set; }
    }
}

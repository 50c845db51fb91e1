namespace SelveVik.Services.Models.Documents.Boxes.RequestModels
{
    /// <summary>
    /// DocumentForCheckId is the only field added to the base fields.
    /// </summary>
    public class GetActiveDetailedPackageRequestModel : BaseRequestModel
    {
        public string DocumentForCheckId { get; set; }
    }
}

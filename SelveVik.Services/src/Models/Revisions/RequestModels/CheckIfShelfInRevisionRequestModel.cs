namespace SelveVik.Services.Models.Revisions.RequestModels
{
    /// <summary>
    /// Does not derive from BaseRequestModel, so it carries only these two fields.
    /// </summary>
    public class CheckIfShelfInRevisionRequestModel
    {
        public string BusinessGroup_Id { get; set; }
        public string ShelfId { get; set; }
    }
}

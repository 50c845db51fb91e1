namespace SelveVik.Services.Models.Locations.RequestModels
{
    /// <summary>
    /// Does not derive from BaseRequestModel, so it carries only these two fields.
    /// </summary>
    public class CheckIfShelfExistsRequestModel
    {
        public string BusinessGroup_Id { get; set; }
        public string Shelf_Id { get; set; }
    }
}

namespace SelveVik.Services.Models.Locations.RequestModels
{
    public class GetRelocationItemSerialNoForShelfsRequestModel : BaseRequestModel
    {
        public string Item_Id { get; set; }
    }
}

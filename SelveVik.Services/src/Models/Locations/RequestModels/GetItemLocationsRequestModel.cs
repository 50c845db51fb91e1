using SelveVik.Services.Models.Locations.Enums;

namespace SelveVik.Services.Models.Locations.RequestModels
{
    public class GetItemLocationsRequestModel : BaseRequestModel
    {
        public ItemLocationSearchTypes ItemLocationSearchType { get; set; }
        public string SearchString { get; set; }
        public bool UseShelfs { get; set; }
    }
}

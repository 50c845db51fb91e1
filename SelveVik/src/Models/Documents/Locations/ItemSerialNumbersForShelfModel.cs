using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Models.Locations;

namespace SelveVik.Models.Documents.Locations
{
    /// <summary>
    /// An item's serial numbers on one shelf, handed to the serial numbers page.
    /// </summary>
    public class ItemSerialNumbersForShelfModel
    {
        public ItemLocation ItemLocation { get; set; }
        public ItemShelfModel Shelf { get; set; }
        public GetSerialNumbersResultModel SerialNumbers { get; set; }

        public string ItemId => ItemLocation?.ItemId;
        public string Description => ItemLocation?.Description;
        public string ShelfCode => Shelf?.ShelfCode;
    }
}

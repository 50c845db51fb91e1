using System.Collections.Generic;
using SelveVik.Models.Documents;
using SelveVik.Services.Models.Documents;

namespace SelveVik.Services.Models.Locations
{
    public class ItemLocation
    {
        public string Description { get; set; }
        public decimal FreeQuantity { get; set; }
        public string ItemId { get; set; }
        /// <summary>
        /// Null until assigned; unlike GetPictureInfoResultModel.Pictures, neither list here has an
        /// initializer.
        /// </summary>
        public List<SerialNumber> ItemSerialNumbers { get; set; }
        public List<Shelf> ItemShelfsLocations { get; set; }
        public bool ItemTracking { get; set; }
        public PictureInfoModel PictureInfo { get; set; }
        public string ProducerName { get; set; }
        public decimal QtyInStock { get; set; }
    }
}

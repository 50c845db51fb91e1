namespace SelveVik.Models.Documents
{
    /// <summary>
    /// An item's picture, as a URL or as Base64 data.
    /// </summary>
    public class PictureInfoModel
    {
        public string ItemId { get; set; }
        public string Url { get; set; }
        public string Base64String { get; set; }
    }
}

using SelveVik.Helpers;

namespace SelveVik.Models.DocumentsPages.Internal
{
    /// <summary>
    /// Row model for a box entered when a document is finished.
    /// </summary>
    public class BoxListViewModel
    {
        public int Count { get; set; }
        public string Description { get; set; }
        public decimal? Height { get; set; }
        public decimal? Width { get; set; }
        public decimal? Length { get; set; }
        public decimal? Weight { get; set; }

        /// <summary>
        /// Example: Count 3 and Description "Carton" give "3. Carton".
        /// </summary>
        public string DescriptionFormatted => $"{Count}. {Description}";
        public string HeightFormatted => StringHelper.ConvertNullableDecimalToString(Height);
        public string WidthFormatted => StringHelper.ConvertNullableDecimalToString(Width);
        public string LengthFormatted => StringHelper.ConvertNullableDecimalToString(Length);
        public string WeightFormatted => StringHelper.ConvertNullableDecimalToString(Weight);
    }
}

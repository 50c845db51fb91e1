namespace SelveVik.Services.Models.Documents.Boxes
{
    /// <summary>
    /// The dimensions and weight are nullable, so an unset size differs from 0.
    /// </summary>
    public class Box
    {
        public string Description { get; set; }
        public decimal? Height { get; set; }
        public string Id { get; set; }
        public decimal? Length { get; set; }
        public decimal? Weight { get; set; }
        public decimal? Width { get; set; }
    }
}

namespace SelveVik.Services.Models.Custom.VelvaLix
{
    /// <summary>
    /// Holds the same BoxId and Id pair that the packing-list box requests carry.
    /// </summary>
    public class PackingBox
    {
        public string BoxId { get; set; }
        public string Id { get; set; }
    }
}

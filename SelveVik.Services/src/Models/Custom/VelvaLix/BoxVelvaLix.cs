namespace SelveVik.Services.Models.Custom.VelvaLix
{
    /// <summary>
    /// The dimensions are non-nullable decimals, so unset sizes read as 0, unlike in Box.
    /// </summary>
    public class BoxVelvaLix
    {
        public string BoxNo { get; set; }
        public decimal Height { get; set; }
        public decimal Length { get; set; }
        public string ReceiverId { get; set; }
        public int ReceiverType { get; set; }
        public decimal Width { get; set; }
    }
}

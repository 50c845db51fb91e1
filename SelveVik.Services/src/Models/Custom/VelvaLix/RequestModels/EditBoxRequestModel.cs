namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// IsPrintLabel defaults to false. PrinterNo is an int here.
    /// </summary>
    public class EditBoxRequestModel : BaseRequestModel
    {
        public string BoxNo { get; set; }
        public decimal Height { get; set; }
        public bool IsPrintLabel { get; set; }
        public decimal Length { get; set; }
        public int PrinterNo { get; set; }
        public decimal Width { get; set; }
    }
}

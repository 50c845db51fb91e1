namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    public class InsertChosenOptionRequestModel : BaseRequestModel
    {
        public string DocumentForCheckHeaderId { get; set; }
        public string ItemId { get; set; }
        /// <summary>0 a barcode added, 1 not found, 2 no barcode.</summary>
        public byte Type { get; set; }
    }
}

namespace SelveVik.Services.Models.Items.RequestModels
{
    public class InsertBarcodeRequestModel : BaseRequestModel
    {
        public string Barcode { get; set; }
        public string ItemId { get; set; }
    }
}

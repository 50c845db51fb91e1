namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// FromBox_Id, Item_Id and ToBox_Id are sent as JSON keys exactly as written, so renaming them
    /// changes the request.
    /// </summary>
    public class TransferArticleBetweenBoxesRequestModel : BaseRequestModel
    {
        public string FromBox_Id { get; set; }
        public string Item_Id { get; set; }
        public decimal Quantity { get; set; }
        public string ToBox_Id { get; set; }
    }
}

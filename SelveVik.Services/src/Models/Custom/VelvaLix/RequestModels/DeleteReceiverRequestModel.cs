namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// Receiver is null unless set, and it is serialized as a nested object.
    /// </summary>
    public class DeleteReceiverRequestModel : BaseRequestModel
    {
        public ReceiverModel Receiver { get; set; }
    }
}

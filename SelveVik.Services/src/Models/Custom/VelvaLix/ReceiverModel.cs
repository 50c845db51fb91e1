namespace SelveVik.Services.Models.Custom.VelvaLix
{
    /// <summary>
    /// The same shape is sent in Add and DeleteReceiver requests and returned in receiver lists.
    /// </summary>
    public class ReceiverModel
    {
        public string BgId { get; set; }
        public string Code { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string PackageId { get; set; }
        public string ReceiverId { get; set; }
        public int Type { get; set; }
        public string UserId { get; set; }
    }
}

namespace SelveVik.Services.Models.Documents
{
    /// <summary>
    /// Both fields are strings and are null unless set.
    /// </summary>
    public class SerialNumber
    {
        public string Id { get; set; }
        public string SerialNo { get; set; }
    }
}

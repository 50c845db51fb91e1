namespace SelveVik.Models.Documents
{
    /// <summary>
    /// A user connected to the user hub.
    /// </summary>
    public class UserHubConnectionModel
    {
        public string UserId { get; set; }
    }
}

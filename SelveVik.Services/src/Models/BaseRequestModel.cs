namespace SelveVik.Services.Models
{
    /// <summary>
    /// Every request model inheriting this sends these two values. HttpPost serializes property
    /// names as the JSON keys.
    /// </summary>
    public class BaseRequestModel
    {
        public string BusinessGroup_Id { get; set; }
        public string User_Id { get; set; }
    }
}

namespace SelveVik.Services.Models
{
    /// <summary>
    /// Code 1 is success and -1 a failure; Message carries the server's text, or the response body
    /// when returned by WebRequestHelper.
    /// </summary>
    public class BaseResultModel
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }
}

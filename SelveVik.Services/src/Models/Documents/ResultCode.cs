namespace SelveVik.Services.Models.Documents
{
    /// <summary>
    /// Success matches Code 1 returned by the web helper.
    /// </summary>
    public enum ResultCode
    {
        Success = 1,
    }
}

namespace SelveVik.Services.Models.Documents.Enums
{
    /// <summary>
    /// OK matches Code 1, which the web helper returns on success.
    /// </summary>
    public enum FenraNorBaseResponseCodeTypes
    {
        OK = 1,
    }
}

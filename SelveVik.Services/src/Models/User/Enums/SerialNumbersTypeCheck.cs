namespace SelveVik.Services.Models.User.Enums
{
    /// <summary>
    /// No member is 0, so default(SerialNumbersTypeCheck) names no member.
    /// </summary>
    public enum SerialNumbersTypeCheck
    {
        SaleModule = 1,
    }
}

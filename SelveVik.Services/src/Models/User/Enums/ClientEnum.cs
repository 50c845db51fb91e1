namespace SelveVik.Services.Models.User.Enums
{
    /// <summary>
    /// No member is 0, so default(ClientEnum) names no member.
    /// </summary>
    public enum ClientEnum
    {
        AlvaRen = 1,
    }
}

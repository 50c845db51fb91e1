namespace SelveVik.Services.Models.Nomenclature
{
    /// <summary>
    /// No member is 0, so default(PagesFormTypes) names no member.
    /// </summary>
    public enum PagesFormTypes
    {
        Registration = 1,
        Incoming = 2,
    }
}

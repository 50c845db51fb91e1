namespace SelveVik.Services.Models.Nomenclature
{
    public enum PagesFormTypes
    {
        Incoming,
        Registration,
    }
}

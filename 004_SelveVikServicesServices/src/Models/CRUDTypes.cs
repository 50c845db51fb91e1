namespace SelveVik.Services.Models
{
    public enum CRUDTypes
    {
        Create,
        End,
    }
}

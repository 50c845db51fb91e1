namespace SelveVik.Services.Models
{
    /// <summary>
    /// There is no zero member, so an unset CRUDTypes value is neither Create nor End.
    /// </summary>
    public enum CRUDTypes
    {
        Create = 1,
        End = 2,
    }
}

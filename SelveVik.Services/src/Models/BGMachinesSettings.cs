namespace SelveVik.Models.Settings
{
    /// <summary>
    /// The business group's machine settings sent with the login result.
    /// </summary>
    public class BGMachinesSettings
    {
    }
}

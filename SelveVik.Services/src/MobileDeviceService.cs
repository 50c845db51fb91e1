using System;
using System.Runtime.InteropServices;

namespace SelveVik.Services.Services
{
    /// <summary>
    /// What the login tells the servers about this device and the installed application.
    /// </summary>
    public class MobileDeviceService
    {
        public string GetAppVersion()
        {
            return typeof(MobileDeviceService).Assembly.GetName().Version.ToString(3);
        }

        public string GetDeviceUniqueId()
        {
            return Environment.MachineName;
        }

        public string GetDescription()
        {
            return $"{Environment.MachineName} ({RuntimeInformation.OSDescription})";
        }
    }
}

using System.Threading.Tasks;

namespace SelveVik.Managers.Download.Install
{
    /// <summary>
    /// The platform's part of AppManager, handed in by the head with AppManager.Init.
    /// </summary>
    public interface IAppManagerPlatform
    {
        /// <summary>
        /// Hands an existing, completely downloaded installer file to the system installer.
        /// </summary>
        Task InstallDownloadedFile(string filePath);
    }
}

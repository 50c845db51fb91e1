using System.Threading.Tasks;

namespace SelveVik.Managers.Download.Install
{
    /// <summary>
    /// The platform's part of AppManager, handed in by the head with AppManager.Init.
    /// </summary>
    public interface IAppManagerPlatform
    {
        /// <summary>
        /// Asks for the storage permissions at start-up. True when granted.
        /// </summary>
        Task<bool> GetExternalStoragePermissions();

        /// <summary>
        /// Asks for the permissions an update needs (storage, installing packages). True when
        /// granted.
        /// </summary>
        Task<bool> GetPermissions();

        /// <summary>
        /// Hands an existing, completely downloaded installer file to the system installer.
        /// </summary>
        Task InstallDownloadedFile(string filePath);
    }
}

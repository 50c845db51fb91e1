using System.IO;
using System.Threading.Tasks;

namespace SelveVik.Managers.Download.Install
{
    /// <summary>
    /// Permissions, file clean-up and installing a downloaded update. Installing is done by the
    /// platform part the head registers with Init.
    /// </summary>
    public sealed class AppManager
    {
        private IAppManagerPlatform platform;

        private AppManager()
        {
        }

        public static AppManager Instance { get; } = new AppManager();

        /// <summary>
        /// Called once by the head at start-up, before the app is loaded.
        /// </summary>
        public static void Init(IAppManagerPlatform platform)
        {
            Instance.platform = platform;
        }

        /// <summary>
        /// Always granted: updates are downloaded into the temp folder (DownloadManager), which
        /// needs no storage permission.
        /// </summary>
        public Task<bool> GetExternalStoragePermissions()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// As GetExternalStoragePermissions.
        /// </summary>
        public Task<bool> GetPermissions()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Deletes the file if it exists; a missing file is not an error.
        /// </summary>
        public Task DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// False, without asking the platform, when there is no file to install (e.g. the
        /// download failed); true once the platform has taken the file.
        /// </summary>
        public async Task<bool> InstallDownloadedFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }

            await platform.InstallDownloadedFile(filePath);
            return true;
        }
    }
}

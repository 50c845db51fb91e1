using System;
using System.IO;
using System.Threading.Tasks;

namespace SelveVik.Managers.Download.Install
{
    /// <summary>
    /// Permissions, file clean-up and installing a downloaded update. Permissions and installing
    /// are done by the platform part the head registers with Init; until then those calls fail
    /// with an InvalidOperationException (in the returned task).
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

        public Task<bool> GetExternalStoragePermissions()
        {
            return platform?.GetExternalStoragePermissions() ?? Task.FromException<bool>(NoPlatform());
        }

        public Task<bool> GetPermissions()
        {
            return platform?.GetPermissions() ?? Task.FromException<bool>(NoPlatform());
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

            if (platform == null)
            {
                throw NoPlatform();
            }

            await platform.InstallDownloadedFile(filePath);
            return true;
        }

        private static InvalidOperationException NoPlatform()
        {
            return new InvalidOperationException("AppManager has no platform part: the head must call AppManager.Init at start-up.");
        }
    }
}

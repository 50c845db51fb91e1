using System.Threading.Tasks;
using Android.App;
using Android.Content;
using SelveVik.Managers.Download.Install;

namespace SelveVik.Droid.Managers.AppOperations
{
    /// <summary>
    /// The Android part of AppManager: installing hands the file to the system installer.
    /// </summary>
    public class AppManagerAndroid : IAppManagerPlatform
    {
        private const string PackageArchive = "application/vnd.android.package-archive";

        private readonly Activity activity;

        /// <summary>
        /// Private, so instances only come from Init, which registers the single instance with
        /// AppManager.
        /// </summary>
        private AppManagerAndroid(Activity activity)
        {
            this.activity = activity;
        }

        public static void Init(Activity activity)
        {
            AppManager.Init(new AppManagerAndroid(activity));
        }

        public Task InstallDownloadedFile(string filePath)
        {
            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.Parse("file://" + filePath), PackageArchive);
            activity.StartActivity(intent);
            return Task.CompletedTask;
        }
    }
}

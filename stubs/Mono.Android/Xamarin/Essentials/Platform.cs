// Stand-in for the Android-only part of Xamarin.Essentials (Xamarin.Essentials.Platform), which
// the netstandard Xamarin.Essentials assembly lacks. Init remembers the activity; permission
// results have no pending request to complete on this host.
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }
    }
}

// Stand-in for the Android-only part of Xamarin.Essentials (Xamarin.Essentials.Platform), which
// the netstandard Xamarin.Essentials assembly lacks. Nothing needs the activity here, and
// permission results have no pending request to complete on this host.
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }
    }
}

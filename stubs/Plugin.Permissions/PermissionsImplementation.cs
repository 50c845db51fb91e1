// Stand-in for Plugin.Permissions.PermissionsImplementation (Plugin.Permissions package): the
// Android permission-result hook. Nothing requests permissions through it here, so there is no
// pending request to complete.
using Android.Content.PM;
using Android.Runtime;

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }
    }
}

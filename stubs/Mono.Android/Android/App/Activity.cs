// Stand-in for Android.App.Activity (Mono.Android): the lifecycle and input callbacks the head
// overrides, plus public Perform* entry points through which the host (in place of the OS)
// drives the protected callbacks.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public class Activity : Context
    {
        /// <summary>Host entry point: what the OS does when it creates the activity.</summary>
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        /// <summary>Host entry point: what the OS does when a new intent reaches the running activity.</summary>
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>Back; FormsAppCompatActivity hands it to the Forms pages.</summary>
        public virtual void OnBackPressed()
        {
        }

        /// <summary>Default dispatch: no focused native view takes key events on this host.</summary>
        public virtual bool DispatchKeyEvent(KeyEvent e) => false;
    }
}

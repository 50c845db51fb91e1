using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using FFImageLoading.Forms.Platform;
using SelveVik.Droid.Managers.AppOperations;
using SelveVik.Droid.Services;
using SelveVik.Managers.Download.Install;
using SelveVik.Models.Base;
using SelveVik.XamarinServices.Managers;
using SelveVik.XamarinServices.Messages;
using SelveVik.Views;
using Plugin.Permissions;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;

using AcrUserDialogs = Acr.UserDialogs.UserDialogs;


namespace SelveVik.Droid
{
    /// <summary>
    /// Size and orientation changes do not recreate the activity, so scan state and subscriptions
    /// survive them.
    /// </summary>
    [Activity(Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        private static string ACTION_DATAWEDGE_FROM_6_2 = "com.symbol.datawedge.api.ACTION";
        private static string EXTRA_CREATE_PROFILE = "com.symbol.datawedge.api.CREATE_PROFILE";
        private static string EXTRA_SET_CONFIG = "com.symbol.datawedge.api.SET_CONFIG";
        private static string EXTRA_PROFILE_NAME = "Inventory DEMO";

        private DataWedgeReceiver _broadcastReceiver;

        App app;

        Intent serviceIntent = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            Platform.Init(this, savedInstanceState);
            AcrUserDialogs.Init(this);

            // Flags must be set before Forms.Init to take effect.
            Xamarin.Forms.Forms.SetFlags("UseLegacyRenderers");
            Forms.Init(this, savedInstanceState);
            CachedImageRenderer.Init(true);

            AppManagerAndroid.Init(this);

            var manager = GetSystemService(Context.NotificationService) as Android.App.NotificationManager;
            NotificationsManager.Init(this, manager);

            // Created before the subscriptions because both handlers reuse this intent.
            serviceIntent = new Intent(this, typeof(SignalRInitializationService));

            SetServiceMethods();

            AppManager.Instance.GetExternalStoragePermissions();
            app = new App();           

            LoadApplication(app);
        }

        private void SetServiceMethods()
        {
            MessagingCenter.Subscribe<StartServiceMessage>(this, "ServiceStarted", (message => {
                if (!IsServiceRunning(typeof(SignalRInitializationService)))
                {
                    // Android 8 and later restrict plain background service starts, so the
                    // foreground variant is used there.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    {
                        StartForegroundService(serviceIntent);
                        return;
                    }
                    StartService(serviceIntent);
                }
            }), null);

            MessagingCenter.Subscribe<StopServiceMessage>(this, "ServiceStopped", (message => {
                if (IsServiceRunning(typeof(SignalRInitializationService)))
                {
                    StopService(serviceIntent);
                }
            }), null);
        }

        private bool IsServiceRunning(System.Type cls)
        {
            ActivityManager manager = (ActivityManager)GetSystemService(Context.ActivityService);
            foreach (var service in manager.GetRunningServices(int.MaxValue))
            {
                // Matched by Java canonical name, since that is what the running-service list
                // reports.
                if (service.Service.ClassName.Equals(Java.Lang.Class.FromType(cls).CanonicalName))
                {
                    return true;
                }
            }
            return false;
        }

        protected override void OnNewIntent(Intent intent)
        {
            if (intent.HasExtra("OpenPage")) {
                // A missing value counts as "None". Any other value opens the same
                // expansion-orders menu.
                string openPage = intent.GetStringExtra("OpenPage") ?? "None";
                if (openPage != "None")
                {
                    Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new MainMenuPage(MainPagesTypes.ExpansionOrders));
                }
            }

            base.OnNewIntent(intent);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Both permission libraries get the result so each one's pending request completes.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override async void OnBackPressed()
        {
            // Back is consumed unless the app reports it may leave the current page.
            var result = await app.DoBack();
            if (result)
            {
                base.OnBackPressed();
            }
        }

        private string barCode = "";

        private bool barCodeMode = false;

        [Obsolete]
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            try
            {
                if (e.KeyCode == 0)
                {
                    // With key code 0 the whole string arrives at once in Characters. A lone "^"
                    // is not sent.
                    if (e.Action == KeyEventActions.Multiple && e.Characters.StartsWith('^') && e.Characters.Length > 1)
                    {
                        Xamarin.Forms.MessagingCenter.Send<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", e.Characters);
                    }
                }
                else
                {
                    if (e.KeyCode == Keycode.ShiftLeft)
                    {
                        barCodeMode = true;
                    }
                    // Scanner input arrives as keystrokes from device -1 once left Shift is seen.
                    // Each key-up other than Shift or Enter appends its character, so the code is
                    // built one character at a time across calls.
                    if (e.DeviceId == -1 && barCodeMode == true)
                    {
                        if (e.Action == KeyEventActions.Up && e.KeyCode != Keycode.ShiftLeft && e.KeyCode != Keycode.Enter)
                        {
                            barCodeMode = true;
                            char unicodeChar = (char)e.UnicodeChar;
                            barCode = barCode + unicodeChar.ToString();
                        }
                    }
                    else
                    {
                        // Keys from any other device except id 7 clear a partial code and go
                        // straight to base. Device 7 falls through, so its Enter can still end a
                        // code.
                        if (e.DeviceId != 7)
                        {
                            barCode = "";
                            barCodeMode = false;
                            return base.DispatchKeyEvent(e);
                        }
                    }
                    if (e.KeyCode == Keycode.Enter)
                    {
                        // Enter always clears the buffer and leaves scan mode. A code is forwarded
                        // only if it starts with '^', so "^A12" is sent and "A12" is dropped.
                        if (barCode.Length > 0)
                        {
                            if (barCode[0] == '^')
                            {
                                Xamarin.Forms.MessagingCenter.Send<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", barCode);
                            }
                        }
                        barCode = "";
                        barCodeMode = false;
                    }
                }

                // Enter from a real input source (non-zero scan code, positive device id) is also
                // announced on its own. Events from device -1 never get here.
                if (e.Action == KeyEventActions.Up && e.Source != InputSourceType.None && e.Source != InputSourceType.Unknown && e.ScanCode > 0 && e.DeviceId > 0)
                {
                    var key = e.KeyCode;
                    switch (key)
                    {
                        case Keycode.Enter:
                            Xamarin.Forms.MessagingCenter.Send<object>(this, "MessagingCallback_PressedButton_Enter");
                            break;
                    }
                }
            }
            catch (Exception exc)
            {

            }
            // Every event reaches base, even after an exception above is swallowed.
            return base.DispatchKeyEvent(e);
        }
    }
}

using Android.App;
using Android.Content;
using Android.OS;

namespace SelveVik.Droid.Services
{
    /// <summary>
    /// Runs while a user is logged in: opens the app's SignalR hub connections when started and
    /// stops them when it ends.
    /// </summary>
    [Service]
    public class SignalRInitializationService : Service
    {
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            _ = AWMSData.InitializeSignalR();
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            _ = AWMSData.NotificationHubConnection?.StopAsync();
            _ = AWMSData.UserHubConnection?.StopAsync();
            base.OnDestroy();
        }
    }
}

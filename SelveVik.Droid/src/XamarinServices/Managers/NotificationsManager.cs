using Android.App;
using Android.Content;
using SelveVik.Models.Documents;
using Xamarin.Forms;

namespace SelveVik.XamarinServices.Managers
{
    /// <summary>
    /// Shows an Android notification for each new document the main menu hears of; tapping it
    /// brings the activity back with the OpenPage extra, which opens the orders menu.
    /// </summary>
    public static class NotificationsManager
    {
        private static int notificationId;

        public static void Init(Activity activity, NotificationManager manager)
        {
            MessagingCenter.Subscribe<object, AddedDocumentNotificationDTO>(activity, "NewDocumentAddedSubscription", (sender, dto) =>
            {
                var intent = new Intent(activity, activity.GetType());
                intent.PutExtra("OpenPage", "ExpansionOrders");
                var pendingIntent = PendingIntent.GetActivity(activity, 0, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
                var notification = new Notification.Builder(activity)
                    .SetContentTitle("Нов документ")
                    .SetContentText("Добавен е нов документ за проверка.")
                    .SetContentIntent(pendingIntent)
                    .SetAutoCancel(true)
                    .Build();
                manager.Notify(++notificationId, notification);
            });
        }
    }
}

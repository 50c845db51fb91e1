// Stand-in for Android.App.Notification, Notification.Builder and PendingIntent (Mono.Android):
// a posted notification with a title, a text and the intent its tap sends back to the activity.
using System;
using Android.Content;

namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        public string ContentTitle { get; private set; }
        public string ContentText { get; private set; }
        public PendingIntent ContentIntent { get; private set; }
        public bool AutoCancel { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetContentTitle(string title)
            {
                _notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.ContentText = text;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _notification.AutoCancel = autoCancel;
                return this;
            }

            public Notification Build() => _notification;
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728,
        Immutable = 67108864,
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly Activity _activity;
        private readonly Intent _intent;

        private PendingIntent(Activity activity, Intent intent)
        {
            _activity = activity;
            _intent = intent;
        }

        /// <summary>An intent that, when sent, reaches the given (running) activity.</summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent(context as Activity, intent);

        /// <summary>Host-only: what the OS does when the user taps the notification.</summary>
        public void Send() => _activity?.PerformNewIntent(_intent);
    }
}

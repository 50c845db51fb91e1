// Stand-in for Android.App.Service and its start enums (Mono.Android). The host's
// ActivityManager creates, starts and destroys services in-process.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public enum StartCommandResult
    {
        Sticky = 1,
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    public abstract class Service : Context
    {
        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
            => StartCommandResult.Sticky;

        public virtual void OnDestroy()
        {
        }

        public abstract IBinder OnBind(Intent intent);
    }
}

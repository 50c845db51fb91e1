// Stand-in for Android.Content.Context / ComponentName (Mono.Android): system-service lookup and
// starting/stopping services. On this host services run in-process and synchronously.
using System;
using Android.App;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string ActivityService = "activity";

        /// <summary>The process-wide system service of that name, or null.</summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService: return NotificationManager.Instance;
                case ActivityService: return ActivityManager.Instance;
                default: return null;
            }
        }

        /// <summary>Creates the service named by the intent if it is not running (OnCreate), then
        /// hands it the intent (OnStartCommand).</summary>
        public virtual ComponentName StartService(Intent service) => ActivityManager.Instance.Start(service);

        public virtual ComponentName StartForegroundService(Intent service) => ActivityManager.Instance.Start(service);

        /// <summary>Stops the running service named by the intent (OnDestroy); false if none ran.</summary>
        public virtual bool StopService(Intent name) => ActivityManager.Instance.Stop(name);

        /// <summary>Host-only: raised for each activity started, such as the package installer.</summary>
        public static event Action<Intent> ActivityStarted;

        /// <summary>Hands the intent to the activity that handles it; on this host, to the host.</summary>
        public virtual void StartActivity(Intent intent) => ActivityStarted?.Invoke(intent);
    }

    /// <summary>Names a component; ClassName is the CLR full name on this host.</summary>
    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        /// <summary>Host-only: the name of the component class <paramref name="type"/>.</summary>
        internal static ComponentName For(Type type) => new ComponentName("host", Java.Lang.Class.FromType(type).CanonicalName);

        public string PackageName { get; }
        public string ClassName { get; }
    }
}

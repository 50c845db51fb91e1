// Stand-in for Android.App.ActivityManager and NotificationManager (Mono.Android). The
// ActivityManager keeps the in-process list of running services (see Context.StartService).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.App
{
    public class ActivityManager : Java.Lang.Object
    {
        /// <summary>The one system activity manager of the process.</summary>
        public static ActivityManager Instance { get; } = new ActivityManager();

        private readonly List<(Type Type, Service Service)> _running = new List<(Type, Service)>();
        private readonly object _gate = new object();
        private int _nextStartId;

        public IList<RunningServiceInfo> GetRunningServices(int maxNum)
        {
            lock (_gate)
                return _running.Take(Math.Max(0, maxNum))
                    .Select(r => new RunningServiceInfo { Service = ComponentName.For(r.Type) })
                    .ToList();
        }

        internal ComponentName Start(Intent intent)
        {
            var type = intent?.ComponentType ?? throw new ArgumentException("only explicit intents (new Intent(context, type)) start services here");
            Service service;
            bool created = false;
            lock (_gate)
            {
                service = _running.FirstOrDefault(r => r.Type == type).Service;
                if (service == null)
                {
                    service = (Service)Activator.CreateInstance(type);
                    _running.Add((type, service));
                    created = true;
                }
            }
            // Unlike Android, which runs OnCreate and OnStartCommand later on the app's main
            // thread, this stub calls them here, on the caller's thread, before Start returns.
            if (created)
                service.OnCreate();
            service.OnStartCommand(intent, 0, ++_nextStartId);
            return ComponentName.For(type);
        }

        internal bool Stop(Intent intent)
        {
            var type = intent?.ComponentType;
            Service service;
            lock (_gate)
            {
                service = _running.FirstOrDefault(r => r.Type == type).Service;
                if (service == null)
                    return false;
                _running.RemoveAll(r => r.Service == service);
            }
            service.OnDestroy();
            return true;
        }

        public class RunningServiceInfo : Java.Lang.Object
        {
            public ComponentName Service { get; set; }
        }
    }

    /// <summary>The system notification service; notifications have nowhere to go on this host.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public static NotificationManager Instance { get; } = new NotificationManager();

        /// <summary>Host-only: raised for each notification posted, with its id.</summary>
        public event Action<int, Notification> Posted;

        public void Notify(int id, Notification notification) => Posted?.Invoke(id, notification);
    }
}

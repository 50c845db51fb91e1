// Part of the stand-in for Xamarin.Forms' Android platform: the static Xamarin.Forms.Forms entry
// point (Forms core has no such type). Init wires Forms core to this host: platform services on
// the one UI thread, device info, idiom, flags, and the DependencyService entries core needs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static string[] s_flags = new string[0];

        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        /// <summary>Where GetUserStoreForApplication keeps its files (default: a fresh temp folder
        /// per process). Settable before Init.</summary>
        public static string StorageDirectory { get; set; } =
            Path.Combine(Path.GetTempPath(), "selvevik-host-" + Environment.ProcessId, "store");

        /// <summary>Flags for Forms core (Device.Flags); call before Init.</summary>
        public static void SetFlags(params string[] flags)
        {
            s_flags = flags ?? new string[0];
            Device.SetFlags(s_flags);
        }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            LoadReferences(activity?.GetType().Assembly);

            Device.PlatformServices = new HostPlatformServices(UiThread.Main);
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(s_flags);
            DependencyService.Register<ISystemResourcesProvider, HostSystemResourcesProvider>();
            DependencyService.Register<IDeserializer, HostDeserializer>();
            IsInitialized = true;
        }

        // As in an installed app, every assembly the head references is available to Forms'
        // assembly scans (DependencyService, Device.GetAssemblies).
        private static void LoadReferences(Assembly root)
        {
            if (root == null)
                return;
            var seen = new HashSet<string>();
            var todo = new Stack<Assembly>();
            todo.Push(root);
            while (todo.Count > 0)
            {
                foreach (var name in todo.Pop().GetReferencedAssemblies())
                {
                    if (!seen.Add(name.FullName) || IsFramework(name.Name))
                        continue;
                    try { todo.Push(Assembly.Load(name)); }
                    catch (Exception) { }
                }
            }
        }

        private static bool IsFramework(string name)
            => name == "netstandard" || name == "mscorlib" || name.StartsWith("System", StringComparison.Ordinal)
               || name.StartsWith("Microsoft.", StringComparison.Ordinal);
    }
}

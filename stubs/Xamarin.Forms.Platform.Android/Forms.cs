// Part of the stand-in for Xamarin.Forms' Android platform: the static Xamarin.Forms.Forms entry
// point (Forms core has no such type). Init wires Forms core to this host: platform services on
// the one UI thread, device info, idiom, and the DependencyService entries core needs; SetFlags
// sets Device.Flags.
using System;
using System.IO;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>Where GetUserStoreForApplication keeps its files: a fresh temp folder per process.</summary>
        internal static string StorageDirectory { get; } =
            Path.Combine(Path.GetTempPath(), "selvevik-host-" + Environment.ProcessId, "store");

        /// <summary>Flags for Forms core (Device.Flags); call before Init.</summary>
        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new HostPlatformServices(UiThread.Main);
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HostSystemResourcesProvider>();
            DependencyService.Register<IDeserializer, HostDeserializer>();
            IsInitialized = true;
        }
    }
}

// Stand-in for Android.OS.Bundle, Build / BuildVersionCodes and IBinder (Mono.Android).
namespace Android.OS
{
    /// <summary>Saved instance state; the host always starts fresh (null), so it holds nothing.</summary>
    public class Bundle : Java.Lang.Object
    {
    }

    /// <summary>Android API levels (the ones the head compares and the host runs).</summary>
    public enum BuildVersionCodes
    {
        O = 26,
        R = 30,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The API level the host pretends to run.</summary>
            public static BuildVersionCodes SdkInt { get; } = BuildVersionCodes.R;
        }
    }

    /// <summary>A bound-service handle (returned by Service.OnBind).</summary>
    public interface IBinder
    {
    }
}

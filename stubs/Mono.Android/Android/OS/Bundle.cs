// Stand-in for Android.OS.Bundle, Build / BuildVersionCodes and IBinder (Mono.Android).
using System.Collections.Generic;

namespace Android.OS
{
    /// <summary>Saved instance state; the host always starts fresh (null), so it is a plain map.</summary>
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void PutString(string key, string value) => Values[key] = value;

        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;

        public bool ContainsKey(string key) => Values.ContainsKey(key);
    }

    /// <summary>Android API levels (the ones worth naming).</summary>
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The API level the host pretends to run; settable for tests.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.R;
        }
    }

    /// <summary>A bound-service handle (returned by Service.OnBind).</summary>
    public interface IBinder
    {
    }
}

// Stand-in for Android.Content.PM enums (Mono.Android): ConfigChanges, ScreenOrientation,
// Permission. Values follow the Android API documentation.
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

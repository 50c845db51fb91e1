// Host: the start of the stand-in device (stubs/Host). Creates the app's real MainActivity and
// hands it to the console loop; see ConsoleHost and Screen.
using System;

namespace Host
{
    public static class Program
    {
        public static int Main() => ConsoleHost.Run(new SelveVik.Droid.MainActivity(), Console.In, Console.Out);
    }
}

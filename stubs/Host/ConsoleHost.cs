// Host: the console loop of the stand-in device (stubs/Host). Starts the activity through a
// Screen, then reads one command a line and prints the screen after each, separated by "---".
using System;
using System.IO;
using System.Threading;
using Xamarin.Forms.Platform.Android;

namespace Host
{
    public static class ConsoleHost
    {
        /// <summary>Runs the activity until `quit`, end of input or Application.Quit. Returns the
        /// process exit code.</summary>
        public static int Run(FormsAppCompatActivity activity, TextReader input, TextWriter output)
        {
            var print = new object();
            using (var screen = new Screen(activity))
            {
                bool busy = true;
                void Show(string text)
                {
                    lock (print)
                    {
                        output.WriteLine();
                        output.WriteLine("---");
                        output.WriteLine(text);
                        output.Flush();
                    }
                }

                // Changes that arrive between commands (a notification, a timer) are printed too.
                int pending = 0;
                screen.Changed += () =>
                {
                    if (Interlocked.Exchange(ref pending, 1) == 1)
                        return;
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        Thread.Sleep(50);
                        lock (print)
                        {
                            Interlocked.Exchange(ref pending, 0);
                            if (!busy)
                                Show(screen.Run("show"));
                        }
                    });
                };

                // Application.Quit() ends the program even while it waits for input.
                bool ending = false;
                var ui = UiThread.Main;
                new Thread(() =>
                {
                    ui.WaitForQuit();
                    lock (print)
                    {
                        if (ending)
                            return;
                        output.WriteLine("(the app quit)");
                        output.Flush();
                    }
                    Environment.Exit(0);
                }) { IsBackground = true }.Start();

                lock (print)
                {
                    output.WriteLine(Screen.Help);
                    Show(screen.Start());
                    busy = false;
                }
                while (!ui.IsQuitRequested)
                {
                    var line = input.ReadLine();
                    if (line == null || line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase))
                        break;
                    if (line.Trim().Length == 0)
                        continue;
                    lock (print)
                    {
                        busy = true;
                        Show(screen.Run(line));
                        busy = false;
                    }
                }
                lock (print) ending = true;
                ui.RequestQuit();
            }
            return 0;
        }
    }
}

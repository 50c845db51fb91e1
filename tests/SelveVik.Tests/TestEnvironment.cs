using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace SelveVik.Tests
{
    /// <summary>
    /// The app keeps its settings file beside the user's documents folder, so the tests give the
    /// process a home of its own in a fresh temporary folder.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string Home { get; private set; }

        [ModuleInitializer]
        internal static void Initialize()
        {
            var root = Path.Combine(Path.GetTempPath(), "selvevik-tests-" + Guid.NewGuid().ToString("N"));
            Home = Path.Combine(root, "home");
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
        }

        /// <summary>
        /// The settings file the app reads and writes.
        /// </summary>
        public static string SettingsFile =>
            string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "AWMSSettings.txt");
    }
}

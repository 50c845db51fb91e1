// Part of the stand-in for Xamarin.Forms' Android platform: the services Forms core asks the
// platform for (IPlatformServices, DeviceInfo, Ticker, isolated storage, system resources,
// Application.Properties storage), implemented for the console host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class HostPlatformServices : IPlatformServices
    {
        private static readonly HttpClient s_http = new HttpClient();
        // Timers stay rooted here until their callback returns false.
        private readonly HashSet<Timer> _timers = new HashSet<Timer>();
        private readonly UiThread _ui;

        public HostPlatformServices(UiThread ui) => _ui = ui;

        public bool IsInvokeRequired => !_ui.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub, unlike the Android platform, where the theme follows the
        /// device's night mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _ui.Post(action);

        public Ticker CreateTicker() => new HostTicker(_ui);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 14;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            if (uri.IsFile)
                return File.OpenRead(uri.LocalPath);
            var response = await s_http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new HostIsolatedStorage(Forms.StorageDirectory);

        /// <summary>
        /// This stub only logs the address, unlike the Android platform, which opens it with a view
        /// Intent.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.Error.WriteLine("[host] open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            var period = interval < TimeSpan.FromMilliseconds(1) ? TimeSpan.FromMilliseconds(1) : interval;
            timer = new Timer(_ => _ui.PostBackground(() =>
            {
                bool again;
                lock (_timers)
                    if (!_timers.Contains(timer))
                        return;
                try { again = callback(); }
                catch { again = false; Stop(timer); throw; }
                if (!again)
                    Stop(timer);
            }));
            lock (_timers) _timers.Add(timer);
            timer.Change(period, period);
        }

        private void Stop(Timer timer)
        {
            lock (_timers) _timers.Remove(timer);
            timer.Dispose();
        }

        public void QuitApplication() => _ui.RequestQuit();

        /// <summary>No native views (and no page is ever laid out here): a fixed size.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(100, 40));
    }

    internal sealed class HostTicker : Ticker
    {
        private readonly UiThread _ui;
        private Timer _timer;

        public HostTicker(UiThread ui) => _ui = ui;

        protected override void EnableTimer()
        {
            _timer?.Dispose();
            _timer = new Timer(_ => _ui.PostBackground(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    internal sealed class HostDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed sizes in this stub, unlike Android, where they are read from the device's display.
        /// </summary>
        public override Size PixelScreenSize => new Size(720, 1280);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 2;
    }

    internal sealed class HostSystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// This stub gives an empty dictionary, unlike Android, which fills in the Device.Styles
        /// entries.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties storage: kept for the life of the process.</summary>
    internal sealed class HostDeserializer : IDeserializer
    {
        private static IDictionary<string, object> s_saved = new Dictionary<string, object>();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (typeof(HostDeserializer))
                return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(s_saved));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (typeof(HostDeserializer))
                s_saved = new Dictionary<string, object>(properties);
            return Task.CompletedTask;
        }
    }

    internal sealed class HostIsolatedStorage : IIsolatedStorageFile
    {
        private readonly string _root;

        public HostIsolatedStorage(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        private string Full(string path) => Path.Combine(_root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}

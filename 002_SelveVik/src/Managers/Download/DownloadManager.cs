using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SelveVik.Managers.Download.Contracts;

namespace SelveVik.Managers.Download
{
    /// <summary>
    /// Downloads a file over HTTP into the temp folder and reports the outcome once through
    /// DownloadStatusChanged.
    /// </summary>
    public class DownloadManager : IDownloadManager
    {
        private static readonly HttpClient httpClient = new HttpClient();

        private readonly object gate = new object();
        private EventHandler<DownloadStatusEventArgs> downloadStatusChanged;
        private DownloadStatusEventArgs undeliveredStatus;

        /// <summary>
        /// Raised on the synchronization context DownloadFile was called on (the UI thread), or on
        /// a worker thread if there was none. A handler added after the download has already ended
        /// with no one listening gets that outcome at once, since callers may start the download
        /// before they subscribe.
        /// </summary>
        public event EventHandler<DownloadStatusEventArgs> DownloadStatusChanged
        {
            add
            {
                DownloadStatusEventArgs pending;
                lock (gate)
                {
                    downloadStatusChanged += value;
                    pending = undeliveredStatus;
                    undeliveredStatus = null;
                }

                if (pending != null)
                {
                    value?.Invoke(this, pending);
                }
            }
            remove
            {
                lock (gate)
                {
                    downloadStatusChanged -= value;
                }
            }
        }

        public void DownloadFile(string downloadPath, string url)
        {
            SynchronizationContext context = SynchronizationContext.Current;

            Task.Run(async () =>
            {
                Exception error = null;
                try
                {
                    await DownloadAsync(downloadPath, url);
                }
                catch (Exception e)
                {
                    error = e;
                }

                var status = new DownloadStatusEventArgs(downloadPath, error);
                if (context != null)
                {
                    context.Post(_ => RaiseDownloadStatusChanged(status), null);
                }
                else
                {
                    RaiseDownloadStatusChanged(status);
                }
            });
        }

        public string GetLocalDownloadPathFromUrl(string url)
        {
            string fileName = Path.GetFileName(new Uri(url).LocalPath);
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "download";
            }

            return Path.Combine(Path.GetTempPath(), "SelveVik", "Downloads", fileName);
        }

        /// <summary>
        /// The body goes to a ".part" file first and is renamed at the end, so downloadPath only
        /// ever holds a complete file.
        /// </summary>
        private static async Task DownloadAsync(string downloadPath, string url)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(downloadPath));
            string partPath = downloadPath + ".part";

            try
            {
                using (HttpResponseMessage response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    using (Stream body = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (FileStream file = File.Create(partPath))
                    {
                        await body.CopyToAsync(file).ConfigureAwait(false);
                    }
                }
            }
            catch
            {
                if (File.Exists(partPath))
                {
                    File.Delete(partPath);
                }
                throw;
            }

            if (File.Exists(downloadPath))
            {
                File.Delete(downloadPath);
            }
            File.Move(partPath, downloadPath);
        }

        private void RaiseDownloadStatusChanged(DownloadStatusEventArgs status)
        {
            EventHandler<DownloadStatusEventArgs> handlers;
            lock (gate)
            {
                handlers = downloadStatusChanged;
                if (handlers == null)
                {
                    undeliveredStatus = status;
                }
            }

            handlers?.Invoke(this, status);
        }
    }
}

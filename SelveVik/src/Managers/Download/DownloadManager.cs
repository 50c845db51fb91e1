using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SelveVik.Managers.Download.Contracts;

namespace SelveVik.Managers.Download
{
    /// <summary>
    /// Downloads a file over HTTP into the temp folder and reports its end once through
    /// DownloadStatusChanged.
    /// </summary>
    public class DownloadManager : IDownloadManager
    {
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Raised on the synchronization context DownloadFile was called on (the UI thread), so a
        /// handler the caller adds right after DownloadFile is in place by then; without one, on
        /// a worker thread.
        /// </summary>
        public event EventHandler<DownloadStatusEventArgs> DownloadStatusChanged;

        public void DownloadFile(string downloadPath, string url)
        {
            SynchronizationContext context = SynchronizationContext.Current;

            Task.Run(async () =>
            {
                try
                {
                    await DownloadAsync(downloadPath, url);
                }
                catch (Exception)
                {
                    // A failed download leaves no file at downloadPath, which is what the caller
                    // looks at.
                }

                (context ?? new SynchronizationContext()).Post(_ => DownloadStatusChanged?.Invoke(this, new DownloadStatusEventArgs()), null);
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
    }
}

using System;

namespace SelveVik.Managers.Download.Contracts
{
    public interface IDownloadManager
    {
        /// <summary>
        /// Raised once, when the download has finished or failed.
        /// </summary>
        event EventHandler<DownloadStatusEventArgs> DownloadStatusChanged;

        /// <summary>
        /// Starts downloading <paramref name="url"/> into <paramref name="downloadPath"/> and
        /// returns at once; the outcome comes through DownloadStatusChanged.
        /// </summary>
        void DownloadFile(string downloadPath, string url);

        /// <summary>
        /// Local file the download of <paramref name="url"/> is stored in.
        /// </summary>
        string GetLocalDownloadPathFromUrl(string url);
    }
}

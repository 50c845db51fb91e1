using System;

namespace SelveVik.Managers.Download.Contracts
{
    public class DownloadStatusEventArgs : EventArgs
    {
        public DownloadStatusEventArgs(string filePath, Exception error)
        {
            FilePath = filePath;
            Error = error;
        }

        public string FilePath { get; }

        /// <summary>
        /// Why the download failed; null when the file was downloaded completely.
        /// </summary>
        public Exception Error { get; }

        public bool IsCompleted => Error == null;
    }
}

using System;

namespace SelveVik.Managers.Download.Contracts
{
    /// <summary>
    /// The download has ended; whether it succeeded shows in the file being there.
    /// </summary>
    public class DownloadStatusEventArgs : EventArgs
    {
    }
}

/*
 * Shows the current version, the new version and its release date, and on the update command
 * downloads the package from the update URL and installs it. The download completes through a
 * status event, whose handler installs the file and publishes a BaseResultModel on MessagingCenter
 * under a fixed key. A code of 1 in that model marks success, and -1 marks failure with a message,
 * so a subscriber can finish the update flow.
 */
using SelveVik.ViewModels.Base;
using System.Threading.Tasks;
using Xamarin.Forms;
using SelveVik.Helpers;
using SelveVik.Resources.Resx;
using System;
using SelveVik.Managers.Download;
using SelveVik.Managers.Download.Contracts;
using SelveVik.Managers.Download.Install;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Settings.ResultModels;

namespace SelveVik.ViewModels.LoginPage
{
    public class UpdatePageViewModel : Base.BaseViewModel
    {
        private string currentVersion;
        private string newVersion;
        private string newVersionReleaseDate;
        private string updateURL;

        public UpdatePageViewModel(INavigation navigation, CheckApplicationVersionResultModel appVersionData)
        {
            Navigation = navigation;
            UpdateCommand = new Command(async () => await DownloadAndUpdate(), () => true);

            CurrentVersion = appVersionData.CurrentVersion;
            NewVersion = appVersionData.NewVersion;
            NewVersionReleaseDate = StringHelper.ConvertDateTimeToString(appVersionData.NewVersionReleaseDate);
            // The URL is kept only in a field because the page does not display it.
            updateURL = appVersionData.UpdateURL;
        }

        public Command UpdateCommand { get; }

        public string CurrentVersion
        {
            get { return currentVersion; }
            set { SetProperty(ref currentVersion, value); }
        }

        public string NewVersion
        {
            get { return newVersion; }
            set { SetProperty(ref newVersion, value); }
        }
        public string NewVersionReleaseDate
        {
            get { return newVersionReleaseDate; }
            set { SetProperty(ref newVersionReleaseDate, value); }
        }

        #region Methods
        private async Task DownloadAndUpdate()
        {
            try
            {
                ShowLoading(SharedResources.PleaseWait);
                IDownloadManager downloadManager = new DownloadManager();
                var downloadPath = downloadManager.GetLocalDownloadPathFromUrl(updateURL);
                await AppManager.Instance.GetPermissions();
                // Any file already at the target path is deleted first, so the download does not
                // meet an old package.
                await AppManager.Instance.DeleteFile(downloadPath);
                // The handler is attached before the download starts so no status change is
                // missed, and the lambda captures downloadPath for the install step.
                downloadManager.DownloadStatusChanged += async (sender, e) => await DownloadManager_DownloadStatusChanged(sender, e, downloadPath);
                // DownloadFile is not awaited: this method returns with the loader still visible,
                // and the status handler hides it.
                downloadManager.DownloadFile(downloadPath, updateURL);
            }
            catch (Exception e)
            {
                HideLoading();
                await ShowAlertAsync(e.Message + LoginResources.ErrorUpdateMsg, SharedResources.Error, SharedResources.Ok);
            }
        }

        /// <summary>
        /// The event arguments are not inspected, so any status event raised leads to an install
        /// attempt of the file at downloadPath.
        /// </summary>
        private async Task DownloadManager_DownloadStatusChanged(object sender, DownloadStatusEventArgs e, string downloadPath)
        {
            //Install update
            HideLoading();
            await AppManager.Instance.GetPermissions();
            bool installed = await AppManager.Instance.InstallDownloadedFile(downloadPath);
            // For example, a successful install sends Code 1 with a null message, and a failed one
            // sends Code -1 with the trimmed error text.
            MessagingCenter.Send(this, "MessagingCallback_UpdateResult_UpdatePage", new BaseResultModel { Code = installed ? 1 : -1, Message = installed ? null : LoginResources.ErrorUpdateMsg.Trim() });
        }
        #endregion
    }
}

/*
 * Edits the API connection and device options, which are read from stored settings into bindable
 * properties when the page opens. Save builds a SettingsService from the values as entered, tests
 * the connection, and persists all ten values and closes the page only when the test returns code
 * 1. Otherwise the page stays open and an alert shows the failure. The save command is enabled
 * only while ApiHost is non-empty.
 */
using SelveVik.Services.Services;
using SelveVik.Services.Models;
using SelveVik.ViewModels.Base;
using SelveVik.Resources.Resx;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.ViewModels.LoginPage
{
    public class SettingsPageViewModel : Base.BaseViewModel
    {
        private string apiHost;
        private string apiPort;
        private string printerNo;
        private string partNo;
        private string expiryDate;
        private string serialNo;
        private string preCollection;
        private string confirmQtyScan;
        private string receiveNotifications;
        private string useSSL;

        private SettingsService settingsService;

        public SettingsPageViewModel(INavigation navigation)
        {
            // Settings are loaded before AWMSData.Settings is read below, so the form shows the
            // stored values.
            AWMSData.LoadSettings();
            Navigation = navigation;
            // SaveCommand must exist before the properties are assigned below, because several
            // setters call SaveCommand.ChangeCanExecute and would otherwise throw a null
            // reference.
            SaveCommand = new Command(async () => await Save(), () => SaveAllowed);

            //get local settings
            var localSettings = AWMSData.Settings;
            ApiHost = localSettings.ApiHost;
            ApiPort = localSettings.ApiPort;
            PrinterNo = localSettings.PrinterNo;
            PartNo = localSettings.PartNo;
            ExpiryDate = localSettings.ExpiryDate;
            SerialNo = localSettings.SerialNo;
            PreCollection = localSettings.PreCollection;
            ConfirmQtyScan = localSettings.ConfirmQtyScan;
            ReceiveNotifications = localSettings.ReceiveNotifications;
            UseSSL = localSettings.UseSSL;
        }

        public Command SaveCommand { get; }

        public string ApiHost
        {
            get { return apiHost; }
            set
            {
                SetProperty(ref apiHost, value);
                SaveCommand.ChangeCanExecute();
            }
        }
        public string ApiPort
        {
            get { return apiPort; }
            set
            {
                SetProperty(ref apiPort, value);
                SaveCommand.ChangeCanExecute();
            }
        }
        public string PrinterNo
        {
            get { return printerNo; }
            set { SetProperty(ref printerNo, value); }
        }
        public string PartNo
        {
            get { return partNo; }
            set { SetProperty(ref partNo, value); }
        }
        public string ExpiryDate
        {
            get { return expiryDate; }
            set { SetProperty(ref expiryDate, value); }
        }
        public string SerialNo
        {
            get { return serialNo; }
            set { SetProperty(ref serialNo, value); }
        }
        public string PreCollection
        {
            get { return preCollection; }
            set
            {
                SetProperty(ref preCollection, value);
                SaveCommand.ChangeCanExecute();
            }
        }
        public string ConfirmQtyScan
        {
            get { return confirmQtyScan; }
            set
            {
                SetProperty(ref confirmQtyScan, value);
                SaveCommand.ChangeCanExecute();
            }
        }
        public string ReceiveNotifications
        {
            get { return receiveNotifications; }
            set
            {
                SetProperty(ref receiveNotifications, value);
                SaveCommand.ChangeCanExecute();
            }
        }

        public string UseSSL
        {
            get { return useSSL; }
            set
            {
                SetProperty(ref useSSL, value);
                SaveCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Only the host is checked: an empty port still allows saving, and an empty or null host
        /// disables it.
        /// </summary>
        public bool SaveAllowed => !string.IsNullOrEmpty(ApiHost);

        #region Methods
        public async Task Save()
        {
            // The busy check ignores a repeated save while a connection test is still running.
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);
                // The URL is built from the unsaved values entered on the page, so the test checks
                // exactly what would be stored.
                settingsService = new SettingsService(AWMSData.GetApiURL(ApiHost, ApiPort, UseSSL));

                //First, try to connect to the application
                var apiResult = await settingsService.TestApiConnection();
                // Settings are persisted only after a successful test, and a failed test never
                // overwrites the stored ones.
                if (apiResult.Code == 1)
                {
                    //Save local settings
                    AWMSData.SaveSettings(ApiHost, ApiPort, PrinterNo, PartNo, ExpiryDate, SerialNo, PreCollection, ConfirmQtyScan, ReceiveNotifications, UseSSL);
                    await Navigation.PopAsync(); //Go back        
                }
                else
                {
                    // The failure message is passed to the catch, which shows it and leaves the
                    // page open for correction.
                    throw new Exception(apiResult.Message);
                }
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, "Грешка", "Продължи");
            }
            finally
            {
                // The loader and busy flag are cleared on every path, including after the page has
                // been popped.
                HideLoading();
                IsBusy = false;
            }
        }
        #endregion
    }
}

/*
 * Holds the driver name and registration number for a package list header, validates them, and
 * sends them to the service before moving on to the receiver choice page. Both values start from
 * the header. Every edit to either one re-raises IsVisibleBtnNext, and ForwardCommand runs
 * OpenChooseReceiverPage. The page subscribes to the two focus delegates so that a validation
 * failure can move the cursor to the offending field.
 */
using CustomPackages.Resources;
using CustomPackages.Views.Packages;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Custom.VelvaLix.RequestModels;
using SelveVik.Services.Services.Custom.VelvaLix;
using SelveVik.ViewModels.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CustomPackages.ViewModels.LoadPackages
{
    public class VehicleDataPageViewModel : BaseViewModel
    {
        readonly VelvaLixService service;
        PackageListHeader header;

        public Action<bool> FocusDriverNameEntry;
        public Action<bool> FocusRegNoEntry;

        public VehicleDataPageViewModel(INavigation navigation, PackageListHeader header)
        {
            Navigation = navigation;

            service = new VelvaLixService(apiUrlAddress);

            this.header = header;

            // Prefilling from the header means the fields open with whatever vehicle data the
            // header already carries.
            DriverName = this.header.DriverName;
            RegNo = this.header.RegistrationNo;

            // CanExecute is always true. In the UI, submission is gated by the button's visibility
            // instead, and OpenChooseReceiverPage validates both values again.
            ForwardCommand = new Command(async () => await OpenChooseReceiverPage(), () => true);
        }
        public Command ForwardCommand { get; set; }
        string driverName;
        public string DriverName
        {
            get
            {
                return driverName;
            }
            set
            {
                SetProperty(ref driverName, value);

                // IsVisibleBtnNext has no backing field, so its change must be announced manually
                // whenever either input changes.
                OnPropertyChanged(nameof(IsVisibleBtnNext));
            }
        }
        string regNo;
        public string RegNo
        {
            get
            {
                return regNo;
            }
            set
            {
                SetProperty(ref regNo, value);
                
                OnPropertyChanged(nameof(IsVisibleBtnNext));
            }
        }
        public bool IsVisibleBtnNext
        {
            get 
            {
                // IsNullOrEmpty accepts whitespace, so for example a single space in each field is
                // enough to show the button.
                if (string.IsNullOrEmpty(DriverName) || string.IsNullOrEmpty(RegNo))
                {
                    return false;
                }

                return true;
            }
        }
        public async Task OpenChooseReceiverPage()
        {
            // Guards against re-entry, such as a second tap or the Done key being pressed while a
            // request is still running.
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;


                ShowLoading(SharedResources.PleaseWait);

                if (string.IsNullOrEmpty(DriverName))
                {
                    this.RaiseEventToCall_FocusDriverNameEntry(true);
                    // Validation failures are thrown so the catch block shows them as an alert,
                    // and the finally block still clears the busy state.
                    throw new Exception("Моля, въведете име на водач!");
                }

                if (string.IsNullOrEmpty(RegNo))
                {
                    this.RaiseEventToCall_FocusRegNoEntry(true);
                    throw new Exception("Моля, въведете регистрационен номер!");
                }

                // The header is updated before the request, so it keeps the new values even if the
                // request fails.
                header.DriverName = DriverName;
                header.RegistrationNo = RegNo;

                var packageResult = await service.PackageListOperation(
                       new PackageListOperationRequestModel()

                       {
                           Id = header.Id,
                           DriverName = DriverName,
                           RegistrationNo = header.RegistrationNo,
                           BusinessGroup_Id = localBusinessGroup.Id,
                           User_Id = localUser.Id
                       });

                // Any result code other than 1 counts as failure, and the service's message is
                // appended to the alert text.
                if (packageResult.Code != 1)
                {
                    throw new Exception($"{(PackagesResource.UnSuccessfullyAddVehicleData)}!  " + packageResult.Message);
                }

                // The same header instance is passed on, carrying the updated vehicle data.
                await Navigation.PushAsync(new ChooseReceiverPage(header), true);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, SharedResources.Error, SharedResources.Ok);
            }
            finally
            {
                // Runs after success, a validation error, or a service failure alike, so the
                // loading indicator and busy flag are cleared on every path.
                HideLoading();

                IsBusy = false;
            }
        }

        private void RaiseEventToCall_FocusDriverNameEntry(bool result)
        {
            // The null-conditional invoke does nothing if the page has not subscribed yet.
            FocusDriverNameEntry?.Invoke(result);
        }

        private void RaiseEventToCall_FocusRegNoEntry(bool result)
        {
            FocusRegNoEntry?.Invoke(result);
        }
    }
}

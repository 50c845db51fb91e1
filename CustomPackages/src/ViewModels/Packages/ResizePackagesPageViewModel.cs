/*
 * Lets a user look up a package by a scanned or typed code, shows its length, width and height as
 * editable text, and sends changed dimensions back to the service, optionally reprinting its
 * label. SearchCommand runs SearchOperations, which loads the box into currentBox and fills the
 * Height, Width and Length fields. EditCommand runs EditPackage, which reads those fields back
 * into currentBox through CheckAndSetCurrentBox, asks for confirmation and calls EditBox. Both
 * operations share the IsBusy flag, so a call made while the other is running returns at once. The
 * view is told where to put the cursor through the FocusEntry and FocusSearchBar actions.
 */
using CustomPackages.Resources;
using SelveVik.Helpers;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Custom.VelvaLix.RequestModels;
using SelveVik.Services.Models.Custom.VelvaLix.ResultModels;
using SelveVik.Services.Services.Custom.VelvaLix;
using SelveVik.ViewModels.Base;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using static SelveVik.Helpers.StringHelper;

namespace CustomPackages.ViewModels.Packages
{
    public class ResizePackagesPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Built once in the constructor from apiUrlAddress and used for both the lookup request
        /// and the edit request.
        /// </summary>
        readonly VelvaLixService service;
        /// <summary>
        /// The box the page works on: each successful search replaces it, CheckAndSetCurrentBox
        /// overwrites its dimensions one by one, and ClearCurrentPackage resets it to an empty
        /// instance.
        /// </summary>
        BoxVelvaLix currentBox;

        /// <summary>
        /// Assigned by the view and invoked with true after a box is found, so the dimension entry
        /// can take focus.
        /// </summary>
        public Action<bool> FocusEntry;
        /// <summary>
        /// Assigned by the view and invoked with true after a failed search or a successful edit,
        /// so the next code can be entered.
        /// </summary>
        public Action<bool> FocusSearchBar;

        string searchText;
        string height;
        string width;
        string length;
        bool isVisibleDimensions;
        bool isVisibleBtnEditPackage;

        public ResizePackagesPageViewModel(INavigation navigation)
        {
            Navigation = navigation;

            service = new VelvaLixService(apiUrlAddress);
            // Starting with an empty box keeps currentBox non-null before the first search.
            currentBox = new BoxVelvaLix();

            SearchCommand = new Command<string>(async searchQuery => await SearchOperations(searchQuery));
            // The can-execute delegate always returns true, so the command never disables the
            // button; overlapping runs are stopped by the IsBusy check inside EditPackage.
            EditCommand = new Command(async () => await EditPackage(), () => true);

            // The dimensions and the edit button stay hidden until a search succeeds.
            IsVisibleDimensions = false;
            IsVisibleBtnEditPackage = false;
        }

        public ICommand SearchCommand { get; set; }
        public Command EditCommand { get; set; }
        public string SearchText
        {
            get => searchText;
            set => SetProperty(ref searchText, value);
        }
        public string Height
        {
            get => height;
            set => SetProperty(ref height, value);
        }
        public string Width
        {
            get => width;
            set => SetProperty(ref width, value);
        }
        public string Length
        {
            get => length;
            set => SetProperty(ref length, value);
        }
        public bool IsVisibleDimensions
        {
            get => isVisibleDimensions;
            set => SetProperty(ref isVisibleDimensions, value);
        }
        public bool IsVisibleBtnEditPackage
        {
            get => isVisibleBtnEditPackage;
            set => SetProperty(ref isVisibleBtnEditPackage, value);
        }

        public async Task SearchOperations(string searchText)
        {
            // Returns without doing anything while another search or edit holds IsBusy.
            if (IsBusy) return;

            try
            {
                IsBusy = true;

                ShowLoading(SharedResources.PleaseWait);

                // Твърди скенери при грешно прочитане на баркода вмъкват ^ накрая и в началото или само накрая. Прочитаме самия код до ^
                if ((searchText.StartsWith("^") || searchText.EndsWith("^")) && searchText.Length > 1)
                {
                    // Strips leading and trailing carets only when the text is longer than one
                    // character, so a lone "^" is left as it is and then rejected by the "@" check below.
                    searchText = searchText.Trim('^').Trim();
                }

                //ако кода не започва с @ е невалиден. ^
                if (!searchText.StartsWith("@"))
                {
                    // Every failure from here on goes to the catch block, which clears the search
                    // text, refocuses the search bar and shows the message.
                    throw new Exception("Моля въведете код на пакет!");
                }

                GetBoxByCodeResultModel result = await service.GetBoxByCode(new GetBoxByCodeRequestModel
                {
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id,
                    BoxNo = searchText
                });

                // A result Code other than 1 is treated as a service error, and its Message is
                // shown to the user.
                if (result.Code != 1) throw new Exception(result.Message);

                // A response with no box, or with a box that has no BoxNo, counts as not found;
                // the previous box is cleared first so its dimensions are hidden.
                if (result.Box?.BoxNo == null)
                {
                    ClearCurrentPackage();
                    throw new Exception("Не е намерен пакет с номер: " + searchText + " !");
                }

                currentBox = result.Box;

                IsVisibleDimensions = true;
                IsVisibleBtnEditPackage = true;
                // Copies the loaded box's decimal dimensions into the three text fields the user
                // edits.
                UpdatePackagesDimensions();
                RaiseEventToCall_FocusEntry(true);
            }
            catch (Exception ex)
            {
                SearchText = string.Empty;
                RaiseEventToCall_FocusSearchBar(true);
                await ShowAlertAsync(ex.Message, "Грешка", SharedResources.Contunue);
            }
            finally
            {
                // Runs on success and on failure, so the loading indicator and the busy flag are
                // released on both paths.
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Validates and applies the edited dimensions, asks the user to confirm them and whether
        /// to reprint the label, and then sends the edit. If the first dialog is declined, the
        /// method ends without sending a request.
        /// </summary>
        public async Task EditPackage()
        {
            if (IsBusy) return;
            // IsBusy is set before the try so that the finally block, which clears it, covers
            // every path after this point.
            IsBusy = true;

            try
            {

                // Throws on the first dimension that does not parse, and the catch turns that into
                // an error alert; the dimensions that did parse have already been written into
                // currentBox.
                string message = CheckAndSetCurrentBox();

                bool result = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig
                {
                    Title = PackagesResource.Warning,
                    Message = message ?? "",
                    OkText = PackagesResource.Yes,
                    CancelText = PackagesResource.No
                });

                if (result)
                {
                    // The answer is passed as IsPrintLabel, so declining here only skips the
                    // reprint and the edit is still sent.
                    bool confirmPrintLabel = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig
                    {
                        Title = PackagesResource.Warning,
                        Message = string.Format($"Искате ли да принтирате повторно етикет за пакет {currentBox.BoxNo} ?"),
                        OkText = PackagesResource.Yes,
                        CancelText = PackagesResource.No
                    });

                    // The loading indicator is shown only after both dialogs have been answered.
                    ShowLoading(SharedResources.PleaseWait);


                    // Sends the dimensions now held in currentBox rather than the text fields,
                    // along with printerNumber cast to int.
                    BaseResultModel successEdit = await service.EditBox(new EditBoxRequestModel
                    {
                        BusinessGroup_Id = localBusinessGroup.Id,
                        User_Id = localUser.Id,
                        BoxNo = currentBox.BoxNo,
                        Width = currentBox.Width,
                        Height = currentBox.Height,
                        Length = currentBox.Length,
                        PrinterNo = (int)printerNumber,
                        IsPrintLabel = confirmPrintLabel
                    });


                    // A Code other than 1 is reported with the box number and the service message.
                    if (successEdit.Code != 1) throw new Exception(PackagesResource.UnSuccessfullyEditPackage + " " + currentBox.BoxNo + "! " + successEdit.Message);
                    
                    ShowToast(PackagesResource.SuccessfullyEditPackage + ": " + currentBox.BoxNo + "!", 2, ToastMessageType.Success, Acr.UserDialogs.ToastPosition.Bottom);
                    // After a successful edit the box is cleared and focus returns to the search
                    // bar, ready for the next package.
                    ClearCurrentPackage();
                    SearchText = string.Empty;
                    RaiseEventToCall_FocusSearchBar(true);
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, SharedResources.Error, SharedResources.Ok);
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Hides the dimensions and the edit button and drops the current box; the Height, Width
        /// and Length text keeps its last value.
        /// </summary>
        void ClearCurrentPackage()
        {
            IsVisibleDimensions = false;
            IsVisibleBtnEditPackage = false;

            currentBox = new BoxVelvaLix();
        }

        /// <summary>
        /// Any exception from the conversion is shown as an alert instead of reaching
        /// SearchOperations, which then still focuses the entry.
        /// </summary>
        void UpdatePackagesDimensions()
        {
            try
            {
                Height = currentBox.Height.ConvertDecimalToString();
                Width = currentBox.Width.ConvertDecimalToString();
                Length = currentBox.Length.ConvertDecimalToString();
            }
            catch (Exception ex)
            {
                ShowAlert(ex.Message ?? "", SharedResources.Error, SharedResources.Ok);
            }
        }

        /// <summary>
        /// Parses Length, Width and Height in that order, writes each one into currentBox and adds
        /// an old-to-new phrase to the confirmation message. Each check replaces '.' with ',' and
        /// parses under the device's current culture, so text such as "40.5" is checked as "40,5".
        /// The stored value comes from ConvertStringToDecimal. The first field that fails throws
        /// its own message and stops the method.
        /// </summary>
        string CheckAndSetCurrentBox()
        {
            string message = $"Сигурни ли сте, че искате да промените размерите на пакет {currentBox.BoxNo}. ";


            if (decimal.TryParse(Length.Replace('.', ','), out decimal temp))
            {
                temp = Length.ConvertStringToDecimal();
                message += $" Дължината от {currentBox.Length.ConvertDecimalToString()} на {temp},";
                currentBox.Length = temp;
            }
            else
            {
                throw new Exception("Въведете коректна дължина на пакета!");
            }


            if (decimal.TryParse(Width.Replace('.', ','), out temp))
            {
                temp = Width.ConvertStringToDecimal();
                message += $" ширината от {currentBox.Width.ConvertDecimalToString()} на {temp}";
                currentBox.Width = temp;
            }
            else
            {
                throw new Exception("Въведете коректна ширина на пакета!");
            }


            if (decimal.TryParse(Height.Replace('.', ','), out temp))
            {
                temp = Height.ConvertStringToDecimal();
                message += $" и височината от {currentBox.Height.ConvertDecimalToString()} на {temp} ?";
                currentBox.Height = temp;
            }
            else
            {
                throw new Exception("Въведете коректна височина на пакета!");
            }

            return message;
        }

        /// <summary>
        /// Because of the null check, nothing happens when the view has not assigned FocusEntry.
        /// </summary>
        void RaiseEventToCall_FocusEntry(bool result)
        {
            if (FocusEntry != null)
                FocusEntry(result);
        }

        void RaiseEventToCall_FocusSearchBar(bool result)
        {
            if (FocusSearchBar != null)
                FocusSearchBar(result);
        }
    }
}

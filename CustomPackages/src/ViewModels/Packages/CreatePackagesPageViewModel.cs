/*
 * Collects a package's length, width, height and count for one document and client, validates
 * them, asks the user to confirm, and sends a box-creation request through VelvaLixService.
 * CreatePackageCommand runs CreatePackage, which first calls ValidParamForCreateBox. That method
 * both checks the inputs and builds the confirmation text, so invalid input throws before any
 * dialog appears. IsBusy stops overlapping runs, and the catch turns every failure, including a
 * non-1 result code from the service, into an error alert.
 */
using CustomPackages.UserInterface.ListViews.Models;
using SelveVik.Helpers;
using SelveVik.Services.Models.Custom.VelvaLix.RequestModels;
using SelveVik.Services.Services.Custom.VelvaLix;
using SelveVik.ViewModels.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using SelveVik.Services.Models.Documents;

namespace CustomPackages.ViewModels.Packages
{
    public class CreatePackagesPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Built once in the constructor from apiUrlAddress and used for the single CreateBox call.
        /// </summary>
        private readonly VelvaLixService service;
        private Document documentHeader;
        private PurchaseClientInfoLVModel selectedClient;
        public Command CreatePackageCommand { get; set; }
        private string infoPageText;
        public string InfoPageText
        {
            get
            {
                return infoPageText;
            }
            set
            {
                SetProperty(ref infoPageText, value);
            }
        }

        /// <summary>
        /// Dimensions stay as typed strings; ValidParamForCreateBox parses them once to check them,
        /// and ConvertStringToDecimal converts them again when the request is built.
        /// </summary>
        private string height;
        public string Height
        {
            get
            {
                return height;
            }
            set
            {
                SetProperty(ref height, value);
            }
        }

        private string width;
        public string Width
        {
            get
            {
                return width;
            }
            set
            {
                SetProperty(ref width, value);
            }
        }

        private string length;
        public string Length
        {
            get
            {
                return length;
            }
            set
            {
                SetProperty(ref length, value);
            }
        }
        private int count;
        public int Count
        {
            get
            {
                return count;
            }
            set
            {
                SetProperty(ref count, value);
            }
        }

        public CreatePackagesPageViewModel(INavigation navigation, Document documentHeader, PurchaseClientInfoLVModel selectedClient)
        {
            Navigation = navigation;
            service = new VelvaLixService(apiUrlAddress);
            this.documentHeader = documentHeader;
            this.selectedClient = selectedClient;

            // CanExecute always returns true, so repeated taps are filtered only by the IsBusy
            // check inside CreatePackage.
            this.CreatePackageCommand = new Command(async () => await CreatePackage(),
                                  () =>
                                  {
                                      return true;
                                  });
            // Starts at 1, the lowest count ValidParamForCreateBox accepts.
            Count = 1;
            // The header reads selectedClient.Id and Name, so the constructor needs a non-null
            // client.
            InfoPageText = $"Създаване на пакет за: {this.selectedClient.Id} - {this.selectedClient.Name}";
        }

        public async Task CreatePackage()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // Throws on an invalid dimension or count; the exception skips the dialog and
                // lands in the catch below as an error alert.
                string question = ValidParamForCreateBox();

                bool result = await Acr.UserDialogs.UserDialogs.Instance
                            .ConfirmAsync(new Acr.UserDialogs.ConfirmConfig
                            {
                                Title = Resources.PackagesResource.Warning,
                                Message = question ?? "",
                                OkText = Resources.PackagesResource.Yes,
                                CancelText = Resources.PackagesResource.No
                            });

                if (result)
                {
                    // Loading is shown only after the user confirms; the finally block hides it on
                    // every path, including cancel.
                    ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);

                    var request = new CreateBoxRequestModel
                    {
                        DocumentForCheckHeaderId = documentHeader.Id,
                        Receiver = selectedClient.Id,
                        Width = Width.ConvertStringToDecimal(),
                        Height = Height.ConvertStringToDecimal(),
                        Length = Length.ConvertStringToDecimal(),
                        PrinterNo = (int)printerNumber,
                        Count = Count,

                        User_Id = localUser.Id,
                        BusinessGroup_Id = localBusinessGroup.Id
                    };

                    var createResult = await service.CreateBox(request);
                    // Any code other than 1 counts as failure; throwing here reuses the catch, so
                    // the page stays open and the server message is shown.
                    if (createResult.Code != 1) { throw new Exception($"{Resources.PackagesResource.UnSuccessfullyCreatePackage}! {createResult.Message}"); }

                    await ShowAlertAsync(string.Format(Resources.PackagesResource.SuccessfullyCreateBox, Count, createResult.Message) + ".", "", SelveVik.Resources.Resx.SharedResources.Contunue);
                    // The page closes only after the user dismisses the success alert.
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, SelveVik.Resources.Resx.SharedResources.Error, SelveVik.Resources.Resx.SharedResources.Ok);
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns the confirmation question built from the raw inputs, but only after each
        /// dimension parses as a decimal and Count is in range.
        /// </summary>
        private string ValidParamForCreateBox()
        {
            string result = $"Сигурни ли сте, че искате да създадете пакет за получател: {selectedClient.Id} - {selectedClient.Name} с дължина: {Length} см., ширина: {Width} см. и височина: {Height} см.?";

            decimal decimalValue;

            // Dots are swapped for commas before parsing, so "12.5" and "12,5" reach TryParse in
            // the same comma form; a null value stays null, TryParse returns false and the error
            // is thrown.
            if(!(decimal.TryParse(Length?.Replace('.',','), out decimalValue))) { throw new Exception("Въведете коректна дължина на пакета!"); }
            if (!(decimal.TryParse(Width?.Replace('.', ','), out decimalValue))) { throw new Exception("Въведете коректна ширина на пакета!"); }
            if (!(decimal.TryParse(Height?.Replace('.', ','), out decimalValue))) { throw new Exception("Въведете коректна височина на пакета!"); }
            // Inclusive range: 1 and 40 pass, while 0 or 41 throws.
            if (Count < 1 || Count > 40) { throw new Exception("Въведете между 1 и 40 пакета."); }

            return result;
        }
    }
}

/*
 * Runs the page for packing a document into boxes ("detailed packages") and holds the state its
 * bindings read. The page calls CreatePageCollection to load the available boxes and UpdatePage to
 * ask the service for the active package; UpdatePage then switches the visibility flags, stores
 * boxId and sends a new title through UpdatePageTitle. Choosing a box through
 * UpdateSelectedBoxData turns its dimensions into the Height, Width and Length text. The three
 * commands create a package, end the active one, or end it and create another. Ending parses that
 * text back into currentBox and sends it with boxId. IsBusy stops overlapping commands, and each
 * successful command shows a toast and pops the page.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using static SelveVik.AWMSData;
using SelveVik.Helpers;
using SelveVik.Models.Documents.Enums;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Boxes;
using SelveVik.Services.Models.Documents.Boxes.RequestModels;
using SelveVik.Services.Models.Documents.Boxes.ResultModels;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Services;
using SelveVik.ViewModels.Base;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage.SalePage.BoxesPage
{
    public class DetailedPackagesPageViewModel : BaseViewModel
    {
        private readonly DocumentService documentService;
        private Document documentHeader;
        private GetDocumentLinesResultModel documentLines;
        public EndingWithDifferencesTypes endingWithDifferencesType;
        /// <summary>
        /// Box whose dimensions are edited and sent with End; it is replaced by
        /// UpdateSelectedBoxData and reset to an empty Box when UpdatePage finds no active package.
        /// </summary>
        public Box currentBox;
        private string countOfBoxes;
        private string height, width, length;
        private string itemsCount;
        /// <summary>
        /// Id of the active package, set only by UpdatePage when one exists; End, the confirmation
        /// prompts and the success toasts all use it.
        /// </summary>
        public string boxId;
        private bool isVisibleStackLayoutCountOfBoxes;
        private bool isVisibleScrollViewDimensions;
        private bool isVisibleNotFoundPackage;
        private bool isVisibleBtnCreatePackage;
        private bool isVisibleBtnEndPackage;
        private bool isVisibleBtnEndAndCreatePackage;
        private int selectedIndexOfBox;
        /// <summary>
        /// Callback the page assigns to receive title text; RaiseEventToCallUpdatePageTitle skips
        /// it while it is unassigned.
        /// </summary>
        public Action<string> UpdatePageTitle;

        public DetailedPackagesPageViewModel(INavigation navigation, Document documentHeader, GetDocumentLinesResultModel documentLines, EndingWithDifferencesTypes endingWithDifferencesType)
        {
            Navigation = navigation;

            documentService = new DocumentService(apiUrlAddress);

            //Initializes the objects
            BoxesCollection = new ObservableCollection<Box>();
            currentBox = new Box();

            this.documentHeader = documentHeader;
            this.documentLines = documentLines;
            this.endingWithDifferencesType = endingWithDifferencesType;

            // Each wrapped method catches its own exceptions and shows them as an alert, so
            // nothing escapes from these async lambdas.
            CreatePackageCommand = new Command(async () => await CreatePackage());
            EndPackageCommand = new Command(async () => await EndPackage());
            EndAndCreatePackageCommand = new Command(async () => await EndAndCreatePackage());

            // The buttons and the dimension inputs stay hidden until UpdatePage learns whether a
            // package is active.
            IsVisibleScrollViewDimensions = false;
            IsVisibleBtnCreatePackage = false;
            IsVisibleBtnEndPackage = false;
            IsVisibleNotFoundPackage = false;
        }

        public Command EndPackageCommand { get; set; }

        public Command CreatePackageCommand { get; set; }

        public Command EndAndCreatePackageCommand { get; set; }

        public ObservableCollection<Box> BoxesCollection { get; set; }

        #region Get set

        public bool IsVisibleElement
        {
            get
            {
                // Evaluated on every read with no change notification, so bindings see
                // LocalData.BoxesTypeCheck only as it was when they first read it.
                return LocalData.BoxesTypeCheck == BoxesTypeCheck.PalletCheck ? true : false;
            }
        }

        public string ItemsCount
        {
            get => itemsCount;
            set => SetProperty(ref itemsCount, value);
        }

        public string CountOfBoxes
        {
            get => countOfBoxes;
            set => SetProperty(ref countOfBoxes, value);
        }

        public bool IsVisibleStackLayoutCountOfBoxes
        {
            get => isVisibleStackLayoutCountOfBoxes;
            set => SetProperty(ref isVisibleStackLayoutCountOfBoxes, value);
        }

        public bool IsVisibleScrollViewDimensions
        {
            get => isVisibleScrollViewDimensions;
            set => SetProperty(ref isVisibleScrollViewDimensions, value);
        }

        public bool IsVisibleNotFoundPackage
        {
            get => isVisibleNotFoundPackage;
            set => SetProperty(ref isVisibleNotFoundPackage, value);
        }

        public bool IsVisibleBtnCreatePackage
        {
            get => isVisibleBtnCreatePackage;
            set => SetProperty(ref isVisibleBtnCreatePackage, value);
        }

        public bool IsVisibleBtnEndPackage
        {
            get => isVisibleBtnEndPackage;
            set => SetProperty(ref isVisibleBtnEndPackage, value);
        }

        public bool IsVisibleBtnEndAndCreatePackage
        {
            get => isVisibleBtnEndAndCreatePackage;
            set => SetProperty(ref isVisibleBtnEndAndCreatePackage, value);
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

        public int SelectedIndexOfBox
        {
            get => selectedIndexOfBox;
            set => SetProperty(ref selectedIndexOfBox, value);
        }

        #endregion

        public async Task UpdateSelectedBoxData(Box selectedBox)
        {
            // Later SetCurrentBox calls write the typed dimensions into this same instance, not
            // into a copy.
            currentBox = selectedBox;
            // Try to bypass a very rare 
            // but anoying bug with null
            // dimensions. Dunno why this is a thing.
            await Task.Delay(1);
            UpdateBoxDimensions();
        }

        /// <summary>
        /// Създава страницата с податните
        /// </summary>
        public async Task CreatePageCollection()
        {
            try
            {
                BaseViewModel.ShowLoading(SharedResources.PleaseWait);

                //Извиква методът, за да вземе списъка с кашоните
                GetBoxesResultModel getBoxesResultModel = await documentService.GetBoxes(new Services.Models.BaseRequestModel());
                // A non-success code becomes an exception, so the catch below shows its message
                // and closes the page.
                if (getBoxesResultModel.Code != (int)ResultCode.Success)
                    throw new Exception(getBoxesResultModel.Message);

                // Clearing first lets repeated calls replace the list instead of adding the same
                // boxes twice.
                BoxesCollection.Clear(); // Clear old boxes from collection
                foreach (Box box in getBoxesResultModel.Boxes)
                {
                    BoxesCollection.Add(box);
                }

            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, SharedResources.Error, SharedResources.Ok);
                // The page is popped on any failure, so it never stays open without a box list.
                await Navigation.PopAsync();
            }
            finally
            {
                // Dismiss the loading dialog.
                BaseViewModel.HideLoading();
            }
        }

        #region Commands

        /// <summary>
        /// Създава нов кашон
        /// </summary>
        public async Task CreatePackage()
        {
            // A second tap while a request is running returns here at once; the finally block
            // clears the flag again.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                BaseViewModel.ShowLoading(SharedResources.PleaseWait);

                // Create throws on a failed code or a blank BoxId, so the toast and the pop below
                // run only with a real package id.
                CRUDDetailedPackageResultModel crudDetailedPackageResultModel = await Create();

                ShowToast(BoxesResources.SuccessfullyCreatePackage + ": " + crudDetailedPackageResultModel.BoxId + "!", 2, ToastMessageType.Success);
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, SharedResources.Error, SharedResources.Ok);
            }
            finally
            {
                BaseViewModel.HideLoading(); // Dismiss the loading dialog.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Приключва кашона
        /// </summary>
        public async Task EndPackage()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // The question is asked before the loading dialog is shown. Cancelling skips all
                // work, yet the finally block still runs HideLoading and clears IsBusy.
                var confirmResult = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = $"{SharedResources.Warning}",
                    Message = string.Format(BoxesResources.AreYouSureToEndPackage, boxId),
                    OkText = $"{SharedResources.Finished}",
                    CancelText = $"{SharedResources.Rejection}"
                });

                if (confirmResult)
                {
                    BaseViewModel.ShowLoading(SharedResources.PleaseWait);
                    // Must run before End so that the request carries the dimensions currently
                    // typed in the text fields.
                    SetCurrentBox();
                    await End();
                    // End throws on failure, so the success toast and the pop are reached only
                    // after the server accepts the end.
                    await ShowEndMessage();
                    await Navigation.PopAsync();
                }

            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, SharedResources.Error, SharedResources.Ok);
            }
            finally
            {
                BaseViewModel.HideLoading(); // Dismiss the loading dialog.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Приключва кашона и създава нов
        /// </summary>
        public async Task EndAndCreatePackage()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                var confirmResult = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = $"{SharedResources.Warning}",
                    Message = string.Format(BoxesResources.AreYouSureToEndAndCreateNewPackage, boxId),
                    OkText = $"{SharedResources.Finished}",
                    CancelText = $"{SharedResources.Rejection}"
                });

                if (confirmResult)
                {
                    BaseViewModel.ShowLoading(SharedResources.PleaseWait);
                    SetCurrentBox();
                    // Ending comes first and throws on failure, so no new package is created while
                    // the old one is still open.
                    await End();
                    // If this step fails, the alert shows but the earlier End has already
                    // succeeded and is not undone.
                    await Create();
                    await ShowEndAndCreatePackageMessage();
                    await Navigation.PopAsync();
                }

            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, SharedResources.Error, SharedResources.Ok);
            }
            finally
            {
                BaseViewModel.HideLoading(); // Dismiss the loading dialog.
                IsBusy = false;
            }
        }

        private async Task<CRUDDetailedPackageResultModel> Create()
        {
            // A create request sends no BoxId or Box, only the business group, the user and the
            // checked document.
            CRUDDetailedPackageResultModel crudResult = await documentService.CRUDDetailedPackage(new CRUDDetailedPackageRequestModel
            {
                CRUDTypes = Services.Models.CRUDTypes.Create,
                BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                User_Id = localUser.Id,
                DocumentForCheckId = documentHeader.Id
            });

            // A success code with an empty or whitespace BoxId still counts as failure, and the
            // exception uses the service's Message.
            if (crudResult.Code != (int)ResultCode.Success || string.IsNullOrWhiteSpace(crudResult.BoxId))
            {
                throw new Exception(crudResult.Message);
            }

            return crudResult;
        }

        private async Task End()
        {
            // Ends the package named by boxId, as last set by UpdatePage, and attaches currentBox
            // with its parsed dimensions.
            CRUDDetailedPackageResultModel crudResult = await documentService.CRUDDetailedPackage(new CRUDDetailedPackageRequestModel
            {
                CRUDTypes = Services.Models.CRUDTypes.End,
                BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                User_Id = localUser.Id,
                BoxId = boxId,
                DocumentForCheckId = documentHeader.Id,
                Box = currentBox
            });

            if (crudResult.Code != (int)ResultCode.Success)
            {
                throw new Exception(crudResult.Message);
            }
        }

        /// <summary>
        /// Virtual so that a derived view model can replace the message. The one-millisecond delay
        /// gives the async method something to await.
        /// </summary>
        public virtual async Task ShowEndMessage()
        {
            ShowToast(BoxesResources.SuccessfullyCompletedPackage + ": " + boxId + "!", 3, ToastMessageType.Success);
            await Task.Delay(1);
        }

        /// <summary>
        /// Fills boxId into the BoxesResources.SuccessfullyEndAndCreatePackage format string.
        /// </summary>
        public virtual async Task ShowEndAndCreatePackageMessage()
        {
            ShowToast(string.Format(BoxesResources.SuccessfullyEndAndCreatePackage, boxId), 3, ToastMessageType.Success);
            await Task.Delay(1);
        }


        /// <summary>
        /// Актуализира страницата
        /// </summary>
        public async Task UpdatePage()
        {
            try
            {
                BaseViewModel.ShowLoading(SharedResources.PleaseWait);

                // Asks for the package that is open for this user and document, if there is one.
                GetActiveDetailedPackageResultModel getActiveDetailedPackageResult = await documentService.GetActiveDetailedPackage(new GetActiveDetailedPackageRequestModel
                {
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id,
                    DocumentForCheckId = documentHeader.Id
                });

                if (getActiveDetailedPackageResult.Code != (int)ResultCode.Success)
                    throw new Exception(getActiveDetailedPackageResult.Message);

                // A null Package and a Package with a null Id both count as no active package,
                // which shows only the create button and the not-found label.
                if (getActiveDetailedPackageResult.Package?.Id == null)
                {
                    IsVisibleBtnCreatePackage = true;
                    IsVisibleNotFoundPackage = true;
                    IsVisibleScrollViewDimensions = false;
                    IsVisibleBtnEndPackage = false;
                    IsVisibleBtnEndAndCreatePackage = false;
                    // A fresh Box keeps the dimensions of a previously shown package from being
                    // carried into later requests.
                    currentBox = new Box();
                    RaiseEventToCallUpdatePageTitle(BoxesResources.DetailedPackagesPageTitle);
                }
                else
                {
                    IsVisibleBtnCreatePackage = false;
                    IsVisibleNotFoundPackage = false;
                    IsVisibleScrollViewDimensions = true;
                    IsVisibleBtnEndPackage = true;
                    IsVisibleBtnEndAndCreatePackage = true;

                    // Stores the active id that End and the prompts will use, and shows it in the
                    // title, for example "<title>: <id>".
                    boxId = getActiveDetailedPackageResult.Package.Id;
                    RaiseEventToCallUpdatePageTitle(BoxesResources.DetailedPackagePageTitle + ": " + boxId);
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, SharedResources.Error, SharedResources.Ok);
                // Like CreatePageCollection, a failed lookup shows an alert and leaves the page.
                await Navigation.PopAsync();
            }
            finally
            {
                BaseViewModel.HideLoading(); // Dismiss the loading dialog.
            }
        }

        #endregion

        #region PrivateMethods

        private void SetCurrentBox()
        {
            // Each text field goes through StringHelper into a nullable decimal, so the Box gets
            // whatever that conversion gives for empty or unparsable text.
            currentBox.Height = StringHelper.ConvertStringToDecimalNULL(Height);
            currentBox.Width = StringHelper.ConvertStringToDecimalNULL(Width);
            currentBox.Length = StringHelper.ConvertStringToDecimalNULL(Length);
        }

        /// <summary>
        /// Update the "Capts" labels with the current box dimensions.
        /// </summary>
        private void UpdateBoxDimensions()
        {
            // Does the reverse of SetCurrentBox, turning the box's nullable decimals into text.
            // Errors are shown as an alert rather than thrown to the caller.
            try
            {
                Height = StringHelper.ConvertNullableDecimalToString(currentBox.Height);
                Width = StringHelper.ConvertNullableDecimalToString(currentBox.Width);
                Length = StringHelper.ConvertNullableDecimalToString(currentBox.Length);
            }
            catch (Exception ex)
            {
                // Falls back to an empty string so the alert always has a non-null message.
                ShowAlert(ex.Message ?? "", SharedResources.Error, SharedResources.Ok);
            }
        }

        private void RaiseEventToCallUpdatePageTitle(string result)
        {
            // Without this check, invoking an unassigned delegate would throw
            // NullReferenceException.
            if (UpdatePageTitle != null)
                UpdatePageTitle(result);
        }
        #endregion

    }
}

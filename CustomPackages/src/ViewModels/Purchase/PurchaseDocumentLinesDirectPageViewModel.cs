/*
 * Drives a page that lists the lines of a purchase check document in pages, searches them by
 * scanned code, opens item detail pages, and ends the document, possibly with differences.
 * CreatePageCollection must run first: it loads the client statistics, the first page of lines,
 * the active package and the item pictures. UpdatePageCollection then appends later pages while
 * loadMorePages is true. Scans go through ScannerBarcodeOperations, then ItemOperations, then
 * OpenItemDetails, and all three share the IsBusy guard. The GetDocumentLines wrapper feeds every
 * line query, with a type and sale flag chosen per case.
 */
using Acr.UserDialogs;
using CustomPackages.Views.Purchase;
using static SelveVik.AWMSData;
using SelveVik.Models.Documents;
using SelveVik.Models.Documents.Enums;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Custom.VelvaLix.RequestModels;
using SelveVik.Services.Models.Custom.VelvaLix.ResultModels;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Boxes;
using SelveVik.Services.Models.Documents.Boxes.RequestModels;
using SelveVik.Services.Models.Documents.Boxes.ResultModels;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Models.Pictures.RequestModels;
using SelveVik.Services.Models.Pictures.ResultModels;
using SelveVik.Services.Services;
using SelveVik.Services.Services.Custom.VelvaLix;
using SelveVik.ViewModels.Base;
using SelveVik.Views;
using SelveVik.Views.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace CustomPackages.ViewModels.Purchase
{
    /// <summary>
    /// Page model for the direct purchase check screen. EndDocument is virtual, so a derived model
    /// can change how the document is closed while keeping the confirmation flow in
    /// EndingWithDifferences.
    /// </summary>
    public class PurchaseDocumentLinesDirectPageViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Header of the document being checked. Its Id drives every request, and UpdatePackage
        /// writes the active package into its BoxId.
        /// </summary>
        protected Document documentHeader;
        /// <summary>
        /// Latest line result. The pagination path appends further pages to its Lines, and the sale
        /// branch of OpenItemDetails replaces its Lines with a larger fetch.
        /// </summary>
        private GetDocumentLinesResultModel documentLines;
        /// <summary>
        /// Buffer for the page just fetched. It is cleared before each fetch so that
        /// CreateUpdateCollection binds only the new lines and never duplicates rows already shown.
        /// </summary>
        private List<DocumentLine> documentLinesSource;
        protected DocumentService documentService;
        protected PictureService pictureService;
        protected UserCounterService userCounterService;

        private readonly VelvaLixService velvaLixService;
        /// <summary>
        /// Clients returned by the package statistics call. Its count decides whether
        /// OpenClientsPageCommand can execute.
        /// </summary>
        private List<PurchaseClientInfo> foundClients;
        #endregion

        #region Services
        /// <summary>
        /// Second client of the same service type, used only by GetItemDistribution. The other
        /// calls go through velvaLixService.
        /// </summary>
        private readonly VelvaLixService service;
        #endregion

        #region Constructor
        public PurchaseDocumentLinesDirectPageViewModel(INavigation navigation,
            DocumentForCheckTypes documentForCheckType,
            DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType,
            string currentShelfCodeCollection,
            Document documentHeader)
        {
            Navigation = navigation;

            documentService = new DocumentService(apiUrlAddress);
            pictureService = new PictureService(apiUrlAddress);
            userCounterService = new UserCounterService(apiUrlAddress);

            foundClients = new List<PurchaseClientInfo>();

            DocumentLinesCollection = new ObservableCollection<DocumentLineModel>();
            documentLinesSource = new List<DocumentLine>();

            DocumentLines = new GetDocumentLinesResultModel();
            velvaLixService = new VelvaLixService(apiUrlAddress);

            this.documentForCheckType = documentForCheckType;
            this.documentForCheckSendReceiveType = documentForCheckSendReceiveType;
            this.documentHeader = documentHeader;
            CurrentShelfCodeCollection = currentShelfCodeCollection;
            service = new VelvaLixService(apiUrlAddress);

            // Enabled only when the document is not a client return. The EndingWithDifferencesType
            // setter re-evaluates this when the type changes.
            EndingWithDifferenceCommand = new Command(async () => await EndingWithDifferences(), () => IsEndingWithDifference);

            OpenReferenceCommand = new Command(async () => await OpenReference(), () => true);

            SearchCommand = new Command<string>(async (searchQuery) => await ScannerBarcodeOperations(searchQuery));

            // Enabled only once CreatePageCollection has found at least one client and called
            // ChangeCanExecute.
            OpenClientsPageCommand = new Command(async () => await OpenClientsPage(), () => Activebtn);

            // Must run after the commands are created. The EndingWithDifferencesType setter calls
            // EndingWithDifferenceCommand.ChangeCanExecute, which would fail on a null command.
            EndingWithdifferencesType();
        }
        #endregion

        #region Collections
        public ObservableCollection<DocumentLineModel> DocumentLinesCollection { get; set; }
        #endregion

        #region Commands
        public Command EndingWithDifferenceCommand { get; set; }
        public Command OpenReferenceCommand { get; set; }
        public Command OpenClientsPageCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        #endregion

        #region Properties
        /// <summary>
        /// Picks one of two fixed button labels: the first while unchecked lines remain, the second
        /// when the line list is empty.
        /// </summary>
        public string EndingWithDifferenceText { get { return documentLines.Lines.Count > 0 ? "Приключи с разлики" : "Приключи"; } }

        /// <summary>
        /// These two flags are complements: the list is shown while lines exist, and the finished
        /// grid is shown when none do.
        /// </summary>
        public bool IsVisibleSlListView { get { return (documentLines.Lines.Count > 0); } }

        public bool IsVisibleGridLinesFinished { get { return (documentLines.Lines.Count <= 0); } }

        public bool IsVisiblePackageLabel
        {
            get
            {
                // A label is shown only when a package id has been assigned and UsePackages allows
                // packages for this document. UpdatePackage raises the change notification after
                // setting BoxId.
                if (string.IsNullOrWhiteSpace(documentHeader.BoxId) || !UsePackages())
                    return false;
                return true;
            }
        }

        public string PackageText
        {
            get
            {
                if (string.IsNullOrWhiteSpace(documentHeader.BoxId) || !UsePackages())
                    return null;
                return BoxesResources.PackageMsg + ": " + documentHeader.BoxId;
            }
        }

        public EndingWithDifferencesTypes EndingWithDifferencesType
        {
            get { return endingWithDifferencesType; }
            set
            {
                // Refreshes the command's CanExecute after each assignment. This is why the
                // constructor must set the type only after the command exists.
                SetProperty(ref endingWithDifferencesType, value);
                EndingWithDifferenceCommand.ChangeCanExecute();
            }
        }

        public string SearchText { get { return searchText; } set { SetProperty(ref searchText, value); } }

        public GetDocumentLinesResultModel DocumentLines
        {
            get { return documentLines; }
            set
            {
                // The three text and visibility properties read documentLines.Lines, so they are
                // notified whenever a new result object is assigned. Appending to Lines in place
                // does not raise these notifications.
                SetProperty(ref documentLines, value);
                OnPropertyChanged(nameof(EndingWithDifferenceText));
                OnPropertyChanged(nameof(IsVisibleSlListView));
                OnPropertyChanged(nameof(IsVisibleGridLinesFinished));
            }
        }
        private bool IsEndingWithDifference => documentForCheckType != DocumentForCheckTypes.ClientReturn;
        private bool Activebtn { get { return foundClients.Count > 0; } }
        #endregion

        #region Methods

        /// <summary>
        /// Initial load. It fetches package statistics and clients, then the first page of lines,
        /// then the active package, then pictures. Any failure shows an alert and pops the page, so
        /// the screen is never left half loaded.
        /// </summary>
        public async Task CreatePageCollection()
        {
            try
            {
                var fcList = await velvaLixService.GetDocumentPackageStat(
                         new GetDocumentPackageStatRequestModel()
                         {
                             DocumentForCheckHeaderId = documentHeader.Id,
                             BusinessGroup_Id = localBusinessGroup.Id,
                             User_Id = localUser.Id,
                         });

                if (fcList.Code != (int)ResultCode.Success)
                {
                    throw new Exception(fcList.Message);
                }
                else
                {
                    foundClients = fcList.Clients;
                    OpenClientsPageCommand.ChangeCanExecute();
                }

                ShowLoading(SharedResources.PleaseWait);
                // Type 1 with isSale 1 and no search string asks for the plain first page. The
                // page parameter takes its default of 1.
                GetDocumentLinesResultModel documentLinesResult = await GetDocumentLines(1, 1, null, pageSize);
                if (documentLinesResult.Code != (int)ResultCode.Success)
                {
                    throw new Exception(documentLinesResult.Message);
                }
                DocumentLines = documentLinesResult;
                DocumentLinesCollection.Clear();
                documentLinesSource.Clear();
                // Must be set before CreateUpdateCollection, which compares currentPage with
                // TotalPages to decide loadMorePages.
                currentPage = 1; // reset the page
                CreateUpdateCollection(documentLinesResult);
                await UpdatePackage();
                // The loading indicator is hidden before the pictures load, so the list is usable
                // while they arrive. Pictures run last because LoadItemPictures looks rows up in
                // DocumentLinesCollection.
                HideLoading();
                await LoadItemPictures(documentLinesResult.Lines);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
                await Navigation.PopAsync(true);
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Fetches the package now active for this check document and stores its id in the header's
        /// BoxId. It throws on a non-success code, so CreatePageCollection treats a package failure
        /// like any other load error.
        /// </summary>
        private async Task UpdatePackage()
        {
            GetActiveDetailedPackageResultModel getPackageResult = await documentService.GetActiveDetailedPackage(new GetActiveDetailedPackageRequestModel()
            {
                BusinessGroup_Id = localBusinessGroup.Id,
                User_Id = localUser.Id,
                DocumentForCheckId = documentHeader.Id
            });
            if (getPackageResult.Code != (int)ResultCode.Success)
            {
                throw new Exception(getPackageResult.Message);
            }
            documentHeader.BoxId = getPackageResult.Package.Id;
            OnPropertyChanged(nameof(IsVisiblePackageLabel));
            OnPropertyChanged(nameof(PackageText));
        }
        /// <summary>
        /// Appends the next page. currentPage is bumped before the request and rolled back on
        /// failure, so a retry asks for the same page again. For example, after page 2 of 3 a
        /// failure leaves currentPage at 2.
        /// </summary>
        public async Task UpdatePageCollection()
        {
            try
            {
                if (!loadMorePages)
                    return; // nothing left to load
                ShowLoading(SharedResources.PleaseWait);
                // currentPage is still 0 only if no initial load has set it to 1. In that case the
                // visible list is cleared before page 1 is appended.
                if (currentPage == 0)
                {
                    DocumentLinesCollection.Clear(); // filter (reset)
                }
                currentPage++;
                documentLinesSource.Clear();
                GetDocumentLinesResultModel newDocumentLines = await GetDocumentLines(1, 1, null, pageSize, null, currentPage);
                if (newDocumentLines.Code != (int)ResultCode.Success)
                {
                    currentPage--;
                    throw new Exception(newDocumentLines.Message);
                }
                // The new lines are also added to DocumentLines.Lines, so that list grows as pages
                // load and is later passed to the item detail pages.
                DocumentLines.Lines.AddRange(newDocumentLines.Lines);
                CreateUpdateCollection(newDocumentLines);
                HideLoading();
                await LoadItemPictures(newDocumentLines.Lines);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, SharedResources.Error, SharedResources.Ok);
            }
            finally
            {
                HideLoading();
            }
        }


        /// <summary>
        /// Opens the references tabs with the same document context. HideLoading in finally runs
        /// whether navigation succeeds or fails.
        /// </summary>
        public async Task OpenReference()
        {
            try
            {
                await Navigation.PushAsync(new ReferencesTabbedPage(documentForCheckType, documentForCheckSendReceiveType, documentHeader, CurrentShelfCodeCollection), true);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
            }
        }
        /// <summary>
        /// Ends the document. If the server reports pending statistic lines, the decision goes to
        /// EndPurchaseDirectPage instead of the confirmation below, and this page is popped only
        /// when that page returns true.
        /// </summary>
        public async Task EndingWithDifferences()
        {
            try
            {
                // Passes 0 for both getAll and checkType, the method's defaults.
                GetPendingLinesForStatisticResultModel getPendingLinesForStatisticResult = await GetPendingLinesForStatistic(0, 0);
                if (getPendingLinesForStatisticResult.Lines.Count > 0)
                {
                    EndPurchaseDirectPage endDocumentPage = new EndPurchaseDirectPage(documentHeader, getPendingLinesForStatisticResult.Lines);
                    await Navigation.PushAsync(endDocumentPage);

                    // must wait and check the typed delivered quantity
                    if (!await endDocumentPage.ReturnPageResult()) return; // go check the document

                    await Navigation.PopAsync();// close the dialog
                    return;
                }

                // The prompt wording depends on whether any lines are still listed, choosing the
                // with-differences message when lines remain.
                var message = documentLines.Lines.Count > 0 ? string.Format(DocumentResources.AreYouSureToEndDocumentWithDifferences, documentHeader.DocumentNo) : string.Format(DocumentResources.AreYouSureToEndDocument, documentHeader.DocumentNo);
                //ask for confirmation
                var answer = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
                {
                    Title = SharedResources.Warning,
                    Message = message,
                    OkText = SharedResources.Finished,
                    CancelText = SharedResources.Rejection,
                });
                // if confirmed, end document
                if (answer)
                {
                    ShowLoading(SharedResources.PleaseWait);
                    BaseResultModel endingDocumentWithDiff = await EndDocument();
                    // A failed end keeps the user on this page. The exception turns into an alert,
                    // and the page is not popped.
                    if (endingDocumentWithDiff.Code != (int)ResultCode.Success)
                    {
                        throw new Exception(endingDocumentWithDiff.Message);
                    }
                    ShowToast(DocumentResources.SuccessfullyCompletedDocument + " " + documentHeader.DocumentNo + "!");
                    await Navigation.PopAsync(true); // go to list of check documents
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Thin wrapper that fills the statistics request from the header and the local user, and
        /// turns a non-success code into an exception for the caller's catch.
        /// </summary>
        private async Task<GetPendingLinesForStatisticResultModel> GetPendingLinesForStatistic(byte getAll = 0,
            byte checkType = 0)
        {
            var resultPendingLines = await velvaLixService.GetPendingLinesForStatistic(new GetPendingLinesForStatisticRequestModel
            {
                DocumentForCheckHeaderId = documentHeader.Id,
                GetAll = getAll,
                CheckType = checkType,
                BusinessGroup_Id = localBusinessGroup.Id,
                User_Id = localUser.Id
            });
            if (resultPendingLines.Code != (int)ResultCode.Success)
            {
                throw new Exception(resultPendingLines.Message);
            }

            return resultPendingLines;
        }

        /// <summary>
        /// Sends the end request with the type chosen in EndingWithdifferencesType. Note that it
        /// uses the header's DocumentId rather than its Id.
        /// </summary>
        protected virtual async Task<BaseResultModel> EndDocument()
        {
            return await documentService.EndingWithDifferences(new EndingWithDifferencesRequestModel()
            {
                BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                User_Id = localUser.Id,
                DocumentId = documentHeader.DocumentId,
                DocumentType = (int)endingWithDifferencesType
            });
        }
        #region Item Selected

        /// <summary>
        /// Opens the detail page for one line. The IsBusy guard drops re-entrant taps, which is why
        /// ItemOperations clears IsBusy before calling this method.
        /// </summary>
        public async Task OpenItemDetails(DocumentLineModel docLine)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                ShowLoading(SharedResources.PleaseWait);

                //ako e sale vzimi vsichko ot lokacii cherno, siv , stranno i ostarqli
                if (documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Sale)
                {
                    // For sale documents, lines are refetched with pageSizeForList and replace
                    // documentLines.Lines. The detail page then receives this larger list rather
                    // than the paged one.
                    GetDocumentLinesResultModel getDocumentLinesResult = await GetDocumentLines(1, 1, null, pageSizeForList);
                    if (getDocumentLinesResult.Code != (int)ResultCode.Success)
                        throw new Exception(getDocumentLinesResult.Message);
                    documentLines.Lines = getDocumentLinesResult.Lines;
                    // Matches by item id only. The first line with that item wins, and the tapped
                    // row's Priority is copied onto it.
                    DocumentLine currentDocumentLine = documentLines.Lines.FirstOrDefault(line => line.Item.Id == docLine.ItemId); // we dont want by serial no because it is sale
                    if (currentDocumentLine != null)
                    {
                        currentDocumentLine.Priority = docLine.Priority;
                        // Shelf locations are looked up only on the sale path. For a client return
                        // the search type is ReturnSale; for any other type it is All.
                        GetItemShelfLocationResultModel shelfLocationsResult = await documentService.GetItemShelfLocation(new GetItemShelfLocationRequestModel
                        {
                            BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                            User_Id = localUser.Id,
                            ItemId = currentDocumentLine.Item.Id,
                            DocumentForCheckHeaderId = documentHeader.Id,
                            PartNo = currentDocumentLine.PartNo,
                            ItemShelfLocationSearchType = documentForCheckType == DocumentForCheckTypes.ClientReturn ? ItemShelfLocationSearchTypes.ReturnSale : ItemShelfLocationSearchTypes.All
                        });
                        if (shelfLocationsResult.Code != (int)ResultCode.Success)
                            throw new Exception($"Грешка с взимане на рафтовете на артикул {docLine.ItemId}! " + shelfLocationsResult.Message);
                        await OpenItemDetailedPage(currentDocumentLine, shelfLocationsResult);
                    }
                    else
                        throw new Exception($"Не е намерен артикул {docLine.ItemId}, който да се зареди!");
                    return;
                }
                else
                {
                    // Non-sale path: type 2 with isSale 0 searches by the item id and part number,
                    // then picks the line matching both.
                    var getDocumentLinesResult = await GetDocumentLines(2, 0, docLine.ItemId, pageSize, docLine.PartNo);
                    if (getDocumentLinesResult.Code != (int)ResultCode.Success)
                        throw new Exception(getDocumentLinesResult.Message);
                    if (getDocumentLinesResult.Lines.Count == 0)
                        throw new Exception($"Не е намерен артикул с код/баркод № {docLine.ItemId}");

                    // First throws if no line matches both item id and part number. The catch
                    // turns that into an alert.
                    var item = BindDocumentLineModel(getDocumentLinesResult.Lines.First(i => i.Item.Id == docLine.ItemId && i.PartNo == docLine.PartNo), documentForCheckType);

                    // The bound model is converted back to a DocumentLine, and an empty shelf
                    // result is passed because no shelf lookup is made here.
                    await OpenItemDetailedPage(BindDocumentLine(item, documentService), new GetItemShelfLocationResultModel());
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }
        /// <summary>
        /// Attaches each returned picture to the matching raw line and to the displayed row,
        /// matching by item id. If GetItemPictures failed it returns an empty model, so nothing is
        /// attached.
        /// </summary>
        private async Task LoadItemPictures(List<DocumentLine> documentLines)
        {
            var itemPictures = await GetItemPictures(documentLines);
            foreach (PictureInfoModel item in itemPictures.Pictures)
            {
                documentLines.FirstOrDefault(x => x.Item.Id == item.ItemId).PictureInfo = item;
                DocumentLinesCollection.FirstOrDefault(x => x.ItemId == item.ItemId).PictureInfo = item;
            }
        }
        /// <summary>
        /// Asks for the distribution of quantity 1 of the item. When the call succeeds and some
        /// entry still needs quantity, the distribution variant of the detail page opens. In every
        /// other case, including a failed call that has already shown an alert, the plain detail
        /// page opens.
        /// </summary>
        private async Task OpenItemDetailedPage(DocumentLine currentDocumentLine, GetItemShelfLocationResultModel itemShelfLocations)
        {
            var distribution = await GetItemDistribution(currentDocumentLine.Item.Id, 1);

            if (distribution.Code == (int)ResultCode.Success)
            {
                if (distribution.List.Any(x => x.NeededQuantity > 0) && distribution.List.Count > 0)
                {
                    await Navigation.PushAsync(new PurchaseItemDetailedDirectPage(documentForCheckType, documentHeader, documentLines,
                        currentDocumentLine, itemShelfLocations, CurrentShelfCodeCollection, distribution), true);

                    return;
                }
            }
            await Navigation.PushAsync(new PurchaseItemDetailedPage(documentForCheckType, documentHeader, documentLines,
                currentDocumentLine, itemShelfLocations, CurrentShelfCodeCollection), true);
        }

        /// <summary>
        /// Returns the service result even on failure, after showing an alert. The caller checks
        /// Code itself instead of catching.
        /// </summary>
        private async Task<GetItemDistributionResultModel> GetItemDistribution(string itemId, decimal quantity)
        {
            GetItemDistributionResultModel result = new GetItemDistributionResultModel();

            try
            {
                result = await service.GetItemDistribution(new GetItemDistributionRequestModel()
                {
                    DocumentId = documentHeader.Id,
                    ItemId = itemId,
                    Quantity = quantity,
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id
                });

                if (result.Code != (int)ResultCode.Success)
                {
                    throw new Exception("Възникна грешка с вземането на артикули");
                }

            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message ?? "", "Грешка", "Ok");
            }

            return result;
        }

        #endregion

        #region Barcode
        /// <summary>
        /// Entry point for the search command. ReturnSearchType sees the raw text, including any
        /// leading caret. Only then is the caret stripped for the query, because ReturnSearchType
        /// trims only its own copy.
        /// </summary>
        public async Task ScannerBarcodeOperations(string searchText)
        {
            try
            {
                int typeSearch = ReturnSearchType(searchText);
                // A lone "^" is kept as it is. Only text longer than the marker is stripped and
                // trimmed.
                if (searchText.StartsWith("^") && searchText.Length > 1)
                {
                    searchText = searchText.TrimStart('^').Trim();
                }
                await ItemOperations(searchText, typeSearch);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Recomputes loadMorePages and binds the buffered lines. For example, with TotalPages 3
        /// the flag stays true after pages 1 and 2 and becomes false after page 3. With TotalItems
        /// 0 it is false at once.
        /// </summary>
        private void CreateUpdateCollection(GetDocumentLinesResultModel documentLines)
        {
            loadMorePages = (documentLines.TotalPages != currentPage) && (documentLines.TotalItems != 0);

            // documentLinesSource is cleared before every fetch, so this loop adds only the lines
            // of the current result to the visible collection.
            documentLinesSource.AddRange(documentLines.Lines);
            foreach (var item in documentLinesSource)
            {
                DocumentLinesCollection.Add(BindDocumentLineModel(item, documentForCheckType));
            }
        }

        /// <summary>
        /// Runs a search and routes the result: open a single match directly, fall back to items
        /// not in the document, or let the user choose from an action sheet. An empty search string
        /// does nothing except the cleanup in finally.
        /// </summary>
        private async Task ItemOperations(string searchText, int type)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);
                if (!string.IsNullOrEmpty(searchText))
                {
                    // filter
                    int isSale = documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Sale ? 1 : 0;
                    GetDocumentLinesResultModel getDocumentLinesResult = await GetDocumentLines(type, isSale, searchText, pageSize);
                    if (getDocumentLinesResult.Code != (int)ResultCode.Success)
                        throw new Exception(getDocumentLinesResult.Message);

                    // Since && binds tighter than ||, this fires on an empty result for a sale
                    // document, or for an input document when the type is not 1.
                    if (getDocumentLinesResult.Lines.Count == 0 && documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Sale ||
                        getDocumentLinesResult.Lines.Count == 0 && documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Input && type != 1)
                    {
                        if (documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Input)// ask if there is found item not in the document
                        {
                            // Input documents may still find an item outside the document. Only
                            // the first such line is used.
                            GetDocumentLinesResultModel resultItemNotInDocument = await GetItemNotInDocument(searchText);
                            DocumentLine documentLine = resultItemNotInDocument.Lines.FirstOrDefault();
                            if (documentLine == null)
                            {
                                throw new Exception($"Не е намерен артикул с код/баркод № {searchText}");
                            }
                            // Cleared before the call so OpenItemDetails passes its own IsBusy
                            // guard.
                            IsBusy = false;
                            await OpenItemDetails(BindDocumentLineModel(documentLine, documentForCheckType));
                            return;
                        }
                        throw new Exception($"Не е намерен артикул с код/баркод № {searchText}");
                    }

                    // Same grouping as above: exactly one line for a sale document, or for an
                    // input document searched with a type other than 1, opens that line directly.
                    if (getDocumentLinesResult.Lines.Count == 1 && documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Sale ||
                    getDocumentLinesResult.Lines.Count == 1 && documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Input && type != 1)
                    {
                        DocumentLine documentLine = getDocumentLinesResult.Lines.First();
                        IsBusy = false;
                        await OpenItemDetails(BindDocumentLineModel(documentLine, documentForCheckType));
                        return;
                    }
                    else
                    {
                        //choose item
                        ActionSheetConfig actionSheetConfig = new ActionSheetConfig();
                        List<ActionSheetOption> actionSheetOptions = new List<ActionSheetOption>();
                        foreach (DocumentLine documentLine in getDocumentLinesResult.Lines)
                        {
                            actionSheetOptions.Add(new ActionSheetOption(documentLine.Item.Id, () => OpenItemDetails(BindDocumentLineModel(documentLine, documentForCheckType))));
                        }
                        if (documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Input && type == 1)
                        {
                            // For input type 1 an extra option reruns the same search with type 3.
                            // That option appears even when the option list is otherwise empty.
                            actionSheetOptions.Add(new ActionSheetOption("Още артикули", () => ItemOperations(searchText, 3)));
                        }

                        actionSheetConfig.Options = actionSheetOptions;
                        actionSheetConfig.SetCancel("Отказ");
                        actionSheetConfig.SetTitle("Избери артикул");
                        // The sheet is shown without awaiting the choice. The finally block
                        // therefore resets IsBusy at once, which lets the chosen option's
                        // OpenItemDetails run.
                        UserDialogs.Instance.ActionSheet(actionSheetConfig);
                    }
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Продължи");
            }
            finally
            {
                // Clearing SearchText after every search, successful or not, readies the bound
                // field for the next scan.
                SearchText = null;
                HideLoading();
                IsBusy = false;
            }
        }
        /// <summary>
        /// Builds every line query from the header and the check type. An exception here becomes an
        /// alert and a fresh result object is returned, so callers must still check Code.
        /// </summary>
        private async Task<GetDocumentLinesResultModel> GetDocumentLines(int type, int isSale, string searchString, int pageSize, string partNo = null, int page = 1)
        {
            GetDocumentLinesResultModel result = new GetDocumentLinesResultModel();

            try
            {
                result = await documentService.GetDocumentLines(new GetDocumentLinesRequestModel
                {
                    BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                    User_Id = localUser.Id,
                    Document_Id = documentHeader.Id,
                    Type = type,
                    SearchString = searchString,
                    IsSale = isSale, // 1 - for sale , 0 for input
                    IsCombinedCheck = documentHeader.CombinedNo != "0" ? 1 : 0,
                    CheckType = documentForCheckType == DocumentForCheckTypes.ClientReturn ? 1 : 0,
                    ExpiryDate = DateTime.Now,
                    SerialNo = null,
                    PartNo = partNo,
                    Page = page,
                    PageSize = pageSize
                });
            }
            catch (Exception e)
            {
                await ShowAlertAsync($"Неуспешно вземане на редовете на документ {documentHeader.DocumentNo}! " + e.Message, "Грешка", "Ok");
            }

            return result;
        }

        /// <summary>
        /// Maps the check type to the end type sent by EndDocument. Types not listed leave the
        /// field at its current value.
        /// </summary>
        private void EndingWithdifferencesType()
        {
            switch (documentForCheckType)
            {
                case DocumentForCheckTypes.InputInvoice:
                    EndingWithDifferencesType = EndingWithDifferencesTypes.InputInvoice;
                    break;
                case DocumentForCheckTypes.PackageListing:
                    EndingWithDifferencesType = EndingWithDifferencesTypes.PackageListing;
                    break;
                case DocumentForCheckTypes.Shortage:
                    EndingWithDifferencesType = EndingWithDifferencesTypes.Shortage;
                    break;
                case DocumentForCheckTypes.InputOrder:
                    EndingWithDifferencesType = EndingWithDifferencesTypes.InputOrder;
                    break;
                case DocumentForCheckTypes.InputComplaint:
                    EndingWithDifferencesType = EndingWithDifferencesTypes.InputComplaint;
                    break;
                case DocumentForCheckTypes.SaleReturn:
                    EndingWithDifferencesType = EndingWithDifferencesTypes.ClientReturn;
                    break;
            }
        }

        /// <summary>
        /// Opens the client list with the clients found during the initial load. The IsBusy guard
        /// ignores repeated taps while navigation is in progress.
        /// </summary>
        private async Task OpenClientsPage()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);
                await Navigation.PushAsync(new PurchaseDirectClientsPage(documentHeader, foundClients));
                
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message ?? "", "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns type of search when sanning, sale = 0, input = 1, input with shelf code = 2
        /// </summary>
        /// <param name="searchText"></param>
        /// <returns></returns>
        private int ReturnSearchType(string searchText)
        {
            bool isOnlyBarcode = false;
            if (searchText.StartsWith("^") && searchText.Length > 1)
            {
                isOnlyBarcode = true;
                // Strips the marker from the local copy only, so the "#" check below looks at the
                // text after any caret.
                searchText = searchText.TrimStart('^').Trim();
            }
            int type = 0;
            if (documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Sale)
            {
                type = 0; // sale 
                if (searchText.StartsWith("#") && useShelfs)
                {
                    type = 2;//- input with shelf code
                }
            }
            else
            {
                if (isOnlyBarcode)
                {
                    type = 0;// barcode
                }
                else
                {
                    type = 1; // item
                }
            }
            return type;

        }

        /// <summary>
        /// Searches all items outside this document. The result code is not checked here, so
        /// ItemOperations relies on FirstOrDefault returning null for an empty list.
        /// </summary>
        private async Task<GetDocumentLinesResultModel> GetItemNotInDocument(string searchString, int page = 1)
        {
            var resultNotInDocument = await documentService.GetItemNotInDocument(new GetItemNotInDocumentRequestModel
            {
                BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                User_Id = localUser.Id,
                SearchString = searchString,
            });
            return resultNotInDocument;
        }

        #endregion

        #region Pictures

        /// <summary>
        /// Sends the item ids as one comma-separated string, for example "A1,B2". Any exception
        /// returns the empty model instead of failing the load.
        /// </summary>
        private async Task<GetPictureInfoResultModel> GetItemPictures(List<DocumentLine> items)
        {
            GetPictureInfoResultModel picturesInfo = new GetPictureInfoResultModel();

            try
            {
                List<string> itemsIds = items.Select(x => x.Item.Id).ToList();
                string joinedItemsIds = string.Join(",", itemsIds);
                picturesInfo = await pictureService.GetPictureInfo(new GetPictureInfoRequestModel
                {
                    BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                    User_Id = localUser.Id,
                    ItemIds = joinedItemsIds
                });

                return picturesInfo;
            }
            catch (Exception)
            {

                return picturesInfo;
            }
        }
        /// <summary>
        /// Packages apply only when box checking is per document, the check is not combined, the
        /// send/receive type is Sale, and the check type is input invoice, input order or package
        /// listing.
        /// </summary>
        public bool UsePackages()
        {
            return LocalData.BoxesTypeCheck == BoxesTypeCheck.Document
                && documentHeader.CombinedNo == "0" && documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Sale
                && (documentForCheckType == DocumentForCheckTypes.InputInvoice || documentForCheckType == DocumentForCheckTypes.InputOrder || documentForCheckType == DocumentForCheckTypes.PackageListing);
        }

        #endregion

        #endregion

        #region props
        private DocumentForCheckTypes documentForCheckType;
        private DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType;
        public string CurrentShelfCodeCollection
        {
            get => currentShelfCodeCollection;
            set
            {
                SetProperty(ref currentShelfCodeCollection, value);
            }
        }
        /// <summary>
        /// Backing field for EndingWithDifferencesType. Writing it directly skips the command
        /// refresh that the property setter performs.
        /// </summary>
        public EndingWithDifferencesTypes endingWithDifferencesType;
        private string currentShelfCodeCollection;
        public string searchText;
        /// <summary>
        /// Starts at 0, which UpdatePageCollection treats as a signal to clear the list.
        /// CreatePageCollection sets it to 1.
        /// </summary>
        private int currentPage;
        /// <summary>
        /// Starts true so the first UpdatePageCollection call can run. CreateUpdateCollection then
        /// keeps it in step with TotalPages.
        /// </summary>
        public bool loadMorePages = true;

        string shelfCartText;
        public string ShelfCartText { get => shelfCartText; set { SetProperty(ref shelfCartText, value); } }

        private string usersCount;
        public string UsersCount { get => usersCount; set { SetProperty(ref usersCount, value); } }

        #endregion
    }
}

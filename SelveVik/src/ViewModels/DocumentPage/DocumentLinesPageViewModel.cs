/*
 * View model for the page that lists a check document's remaining lines and handles scanning,
 * opening item details, printing, packages and finishing the document. Lines are loaded one page
 * at a time: CreatePageCollection loads page one and resets state, and UpdatePageCollection
 * appends later pages until loadMorePages turns false. Every line request goes through
 * GetDocumentLines, and the documentLines field is the shared result that detail pages, package
 * pages and the finish logic all read. Scanned text is classified by ReturnSearchType, then
 * ItemOperations either opens one match through OpenItemDetails or offers a choice. The Send or
 * Receive direction and the check type, fixed in the constructor, select most branches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using SelveVik.Managers.PageOperations;
using SelveVik.Models.Base;
using SelveVik.Models.Documents;
using SelveVik.Models.Documents.Enums;
using SelveVik.Resources.Resx;
using SelveVik.ViewModels.Base;
using SelveVik.Views;
using SelveVik.Views.Base;
using SelveVik.Views.Documents.BasePage;
using SelveVik.Views.Documents.Sale.Boxes;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Boxes;
using SelveVik.Services.Models.Documents.Boxes.RequestModels;
using SelveVik.Services.Models.Documents.Boxes.ResultModels;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Models.Pictures;
using SelveVik.Services.Models.Pictures.RequestModels;
using SelveVik.Services.Models.Pictures.ResultModels;
using SelveVik.Services.Services;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage
{
    /// <summary>
    /// Holds the document header and the loaded lines for one check session. It keeps the paging
    /// counters, the current collection cart and the end type used when the document is finished.
    /// </summary>
    public class DocumentLinesPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Read by UpdatePageCollection as a stop flag. CreateUpdateCollection recomputes it after
        /// every loaded page.
        /// </summary>
        public bool loadMorePages = true;
        protected Document documentHeader;
        /// <summary>
        /// The cumulative lines result. CreatePageCollection replaces it, UpdatePageCollection
        /// appends each later page to its Lines list, and OpenItemDetails replaces its Lines with a
        /// full reload on the Send side.
        /// </summary>
        private GetDocumentLinesResultModel documentLines;
        /// <summary>
        /// Scratch list that holds only the page currently being added to DocumentLinesCollection.
        /// It is cleared before each load so rows are not added twice.
        /// </summary>
        private List<DocumentLine> documentLinesSource;
        protected DocumentService documentService;
        protected PictureService pictureService;
        protected UserCounterService userCounterService;
        private DocumentForCheckTypes documentForCheckType;
        private DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType;
        private string currentShelfCodeCollection;
        /// <summary>
        /// Number of the last page loaded successfully. Zero means nothing is loaded yet.
        /// </summary>
        private int currentPage = 0;
        public string searchText;
        public EndingWithDifferencesTypes endingWithDifferencesType;
        private string shelfCartText;
        private string usersCount;

        /// <summary>
        /// The three services are built against the same base API address. Every request below also
        /// carries the business group and user ids.
        /// </summary>
        public DocumentLinesPageViewModel(INavigation navigation, DocumentForCheckTypes documentForCheckType, DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType, string currentShelfCodeCollection, Document documentHeader)
        {
            Navigation = navigation;

            documentService = new DocumentService(apiUrlAddress);
            pictureService = new PictureService(apiUrlAddress);
            userCounterService = new UserCounterService(apiUrlAddress);

            DocumentLinesCollection = new ObservableCollection<DocumentLineModel>();
            documentLinesSource = new List<DocumentLine>();
            // Gives the bound visibility and text properties a model to read before the first load
            // replaces it.
            DocumentLines = new GetDocumentLinesResultModel();

            this.documentForCheckType = documentForCheckType;
            this.documentForCheckSendReceiveType = documentForCheckSendReceiveType;
            this.documentHeader = documentHeader;

            CurrentShelfCodeCollection = currentShelfCodeCollection;

            // The commands must exist before EndingWithdifferencesType runs further down, because
            // the EndingWithDifferencesType setter calls ChangeCanExecute on this command.
            EndingWithDifferenceCommand = new Command(async () => await EndingWithDifferences(), () => IsEndingWithDifference);
            OpenDetailedPackagesCommand = new Command(async () => await OpenDetailedPackages(), () => true);
            OpenReferenceCommand = new Command(async () => await OpenReference(), () => true);
            AddDocumentForPrintCommand = new Command(async () => await AddDocumentForPrint(), () => true);
            ChangeCurrentShelfCartCommand = new Command(async () => await ChangeCurrentShelfCart(), () => true);
            SearchCommand = new Command<string>(async (searchQuery) => await ScannerBarcodeOperations(searchQuery));
            RemovePreCollectionCommand = new Command(async () => await RemovePreCollection(), () => true);

            // The cart label is shown only when a cart was passed in. ChangeCurrentShelfCart
            // rebuilds it later with the same prefix.
            if (CurrentShelfCodeCollection != null)
            {
                ShelfCartText = "Събирате в количка: " + CurrentShelfCodeCollection;
            }

            // Derives the end type from the check type. Check types with no case in the switch,
            // such as Collection, leave the default value.
            EndingWithdifferencesType();
        }

        public ObservableCollection<DocumentLineModel> DocumentLinesCollection { get; set; }
        public Command EndingWithDifferenceCommand { get; set; }
        public Command RemovePreCollectionCommand { get; set; }
        public Command OpenDetailedPackagesCommand { get; set; }
        public Command OpenReferenceCommand { get; set; }
        public Command AddDocumentForPrintCommand { get; set; }
        public Command ChangeCurrentShelfCartCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        /// <summary>
        /// Chooses between two button captions: one when lines remain on the document and another
        /// when none are left.
        /// </summary>
        public string EndingWithDifferenceText
        {
            get
            {
                if (documentLines.Lines.Count > 0)
                {
                    return "Приключи с разлики";
                }
                return "Приключи";
            }
        }
        /// <summary>
        /// The list and the finished grid are exact opposites, so exactly one of them is visible
        /// for any line count.
        /// </summary>
        public bool IsVisibleSlListView { get { return documentLines.Lines.Count > 0; } }
        public bool IsVisibleGridLinesFinished { get { return documentLines.Lines.Count <= 0; } }
        public bool IsVisiblePackageLabel
        {
            get
            {
                // Shows the label only when a package id exists and the document uses packages.
                // PackageText applies the same test, so the label and its text stay in step.
                if (string.IsNullOrWhiteSpace(documentHeader.BoxId) || !UsePackages())
                {
                    return false;
                }
                return true;
            }
        }
        public string PackageText
        {
            get
            {
                if (string.IsNullOrWhiteSpace(documentHeader.BoxId) || !UsePackages())
                {
                    return null;
                }
                return BoxesResources.PackageMsg + ": " + documentHeader.BoxId;
            }
        }
        public EndingWithDifferencesTypes EndingWithDifferencesType
        {
            get => endingWithDifferencesType;
            // Raises the property change and then refreshes the end command's can-execute state,
            // so the bound button re-queries it.
            set
            {
                SetProperty(ref endingWithDifferencesType, value);
                EndingWithDifferenceCommand.ChangeCanExecute();
            }
        }
        public string SearchText { get => searchText; set => SetProperty(ref searchText, value); }
        public GetDocumentLinesResultModel DocumentLines
        {
            get { return documentLines; }
            // Raises change notifications for the three properties computed from the lines,
            // because they have no setters of their own.
            set
            {
                SetProperty(ref documentLines, value);
                OnPropertyChanged("EndingWithDifferenceText");
                OnPropertyChanged("IsVisibleSlListView");
                OnPropertyChanged("IsVisibleGridLinesFinished");
            }
        }
        /// <summary>
        /// Always true, so the end command is always enabled.
        /// </summary>
        private bool IsEndingWithDifference
        {
            get
            {
                return true;
            }
        }

        public string CurrentShelfCodeCollection { get => currentShelfCodeCollection; set => SetProperty(ref currentShelfCodeCollection, value); }
        public string ShelfCartText { get => shelfCartText; set => SetProperty(ref shelfCartText, value); }
        public string UsersCount { get => usersCount; set => SetProperty(ref usersCount, value); }

        /// <summary>
        /// Loads the first page and rebuilds the list from scratch. Any failure here, including a
        /// failed package lookup, shows an alert and pops the page, so the page is never left
        /// without data.
        /// </summary>
        public async Task CreatePageCollection()
        {
            try
            {
                ShowLoading(SharedResources.PleaseWait);

                // Request type 1 with the sale flag set, no search text and no part number, for
                // page one.
                GetDocumentLinesResultModel documentLinesResult = await GetDocumentLines(1, 1, null, pageSize, null);
                if (documentLinesResult.Code != 1)
                {
                    throw new Exception(documentLinesResult.Message);
                }

                // The whole result becomes the new DocumentLines, so later pages are appended to
                // this result's Lines list.
                DocumentLines = documentLinesResult;
                DocumentLinesCollection.Clear();
                documentLinesSource.Clear();

                // Set before CreateUpdateCollection, because that method compares the page counter
                // with TotalPages to decide whether more pages exist.
                currentPage = 1;
                CreateUpdateCollection(documentLinesResult);

                await UpdatePackage();

                // Hides the spinner before pictures load, so the list is usable while pictures
                // arrive. The finally block hides it again for the error paths.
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
        /// Asks the service for the user's active package on this document and stores its id as the
        /// header's BoxId. A non-success code throws to the caller.
        /// </summary>
        private async Task UpdatePackage()
        {
            GetActiveDetailedPackageResultModel activeDetailedPackage = await documentService.GetActiveDetailedPackage(new GetActiveDetailedPackageRequestModel()
            {
                BusinessGroup_Id = localBusinessGroup.Id,
                User_Id = localUser.Id,
                DocumentForCheckId = documentHeader.Id,
            });
            if (activeDetailedPackage.Code != 1)
            {
                throw new Exception(activeDetailedPackage.Message);
            }

            documentHeader.BoxId = activeDetailedPackage.Package.Id;

            // The package label and text are computed from BoxId, so both are raised after it
            // changes.
            OnPropertyChanged("IsVisiblePackageLabel");
            OnPropertyChanged("PackageText");
        }

        /// <summary>
        /// Loads the next page and appends it, typically driven by list scrolling. For example,
        /// after the first load currentPage is 1 and TotalPages is 3, so the next two calls fetch
        /// pages 2 and 3; at 3 the counter equals TotalPages and loadMorePages turns false.
        /// </summary>
        public async Task UpdatePageCollection()
        {
            try
            {
                if (!loadMorePages)
                {
                    return;
                }

                ShowLoading(SharedResources.PleaseWait);

                // A counter still at zero means no first page was loaded, so any stale rows are
                // dropped before page one is fetched here.
                if (currentPage == 0)
                {
                    DocumentLinesCollection.Clear();
                }

                currentPage++;
                documentLinesSource.Clear();

                GetDocumentLinesResultModel documentLines = await GetDocumentLines(1, 1, null, pageSize, null, currentPage);
                if (documentLines.Code != 1)
                {
                    // Rolls the counter back on failure so the next call asks for the same page
                    // again.
                    currentPage--;
                    throw new Exception(documentLines.Message);
                }

                // Keeps the cumulative result in step with the visible list, because detail and
                // package pages receive this.documentLines.
                this.documentLines.Lines.AddRange(documentLines.Lines);

                CreateUpdateCollection(documentLines);

                HideLoading();

                await LoadItemPictures(documentLines.Lines);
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
        /// Opens the references tabs with the same check context and cart as this page.
        /// </summary>
        public async Task OpenReference()
        {
            try
            {
                await Navigation.PushAsync(new ReferencesTabbedPage(
                    documentForCheckType,
                    documentForCheckSendReceiveType,
                    documentHeader,
                    CurrentShelfCodeCollection),
                    true);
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
        /// Passes the header, the current lines and the end type to the detailed packages page. The
        /// page is built by the page factory from a numeric id and cast, so the cast gives null if
        /// the factory returns another type.
        /// </summary>
        public async Task OpenDetailedPackages()
        {
            try
            {
                var parameters = new object[] { documentHeader, documentLines, EndingWithDifferencesType };
                DetailedPackagesPage detailedPackagesPage = CreatePage.CreateContentPage(40160, parameters) as DetailedPackagesPage;
                await Navigation.PushAsync(detailedPackagesPage, true);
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
        /// Finishes the document, either by handing off to the boxes page or by confirming and
        /// calling EndDocument. On success a toast is shown and the page is popped.
        /// </summary>
        public async Task EndingWithDifferences()
        {
            try
            {
                // The boxes page is used only for a box mode that is neither DontCheckBoxes nor
                // CheckBoxes, on the Send side, for Sale, CreditPurchase or TransferSend
                // documents. In every other case the plain confirm path below runs.
                if (AWMSData.LocalData.BoxesTypeCheck != BoxesTypeCheck.DontCheckBoxes &&
                    documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Send &&
                    (documentForCheckType == DocumentForCheckTypes.Sale || documentForCheckType == DocumentForCheckTypes.CreditPurchase || documentForCheckType == DocumentForCheckTypes.TransferSend) &&
                    AWMSData.LocalData.BoxesTypeCheck != BoxesTypeCheck.CheckBoxes)
                {
                    await Navigation.PushAsync(new SetBoxesDataPage(documentHeader, documentLines, EndingWithDifferencesType));
                }
                else
                {
                    string mainTitle;
                    // Remaining lines switch the prompt to the ending-with-differences wording. An
                    // empty list uses the plain ending wording.
                    if (documentLines.Lines.Count > 0)
                    {
                        mainTitle = string.Format(DocumentResources.AreYouSureToEndDocumentWithDifferences, documentHeader.DocumentNo);
                    }
                    else
                    {
                        mainTitle = string.Format(DocumentResources.AreYouSureToEndDocument, documentHeader.DocumentNo);
                    }

                    if (await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                    {
                        Title = SharedResources.Warning,
                        Message = mainTitle,
                        OkText = SharedResources.Finished,
                        CancelText = SharedResources.Rejection
                    }))
                    {
                        ShowLoading(SharedResources.PleaseWait);

                        BaseResultModel result = await EndDocument();
                        if (result.Code != 1)
                        {
                            throw new Exception(result.Message);
                        }

                        ShowToast(DocumentResources.SuccessfullyCompletedDocument + " " + documentHeader.DocumentNo + "!", 2.0, ToastMessageType.Success);
                        await Navigation.PopAsync(true);
                    }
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
        /// Virtual so derived view models can finish documents another way. Collection checks
        /// always send the Collection end type. Every other check type sends the type the
        /// constructor derived from the check type.
        /// </summary>
        protected virtual async Task<BaseResultModel> EndDocument()
        {
            return await documentService.EndingWithDifferences(new EndingWithDifferencesRequestModel()
            {
                BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                User_Id = localUser.Id,
                DocumentId = documentHeader.DocumentId,
                DocumentType = (int)(documentForCheckType == DocumentForCheckTypes.Collection ? EndingWithDifferencesTypes.Collection : EndingWithDifferencesType)
            });
        }

        /// <summary>
        /// Opens the detail page for one row. IsBusy guards against a second tap while a request is
        /// running, so callers that already hold IsBusy must clear it before calling.
        /// </summary>
        public async Task OpenItemDetails(DocumentLineModel docLine)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                ShowLoading(SharedResources.PleaseWait);

                // On the Send side the full line list is reloaded with the list page size. The
                // chosen line is then taken from that fresh data, not from the tapped row.
                if (documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Send)
                {
                    GetDocumentLinesResultModel result = await GetDocumentLines(1, 1, null, pageSizeForList, null);
                    if (result.Code != 1)
                    {
                        throw new Exception(result.Message);
                    }

                    // Replaces the shared lines list, so pages opened from here see the reloaded
                    // lines.
                    documentLines.Lines = result.Lines;

                    var currentDocumentLine = documentLines.Lines.FirstOrDefault(line => line.Item.Id == docLine.ItemId);
                    if (currentDocumentLine != null)
                    {
                        // The row's Priority is copied onto the reloaded line, because the reload
                        // does not carry the value shown on the row.
                        currentDocumentLine.Priority = docLine.Priority;

                        // Collection checks ask for all shelf locations of the item. Other checks
                        // ask for the standard set, narrowed to this header and part number.
                        GetItemShelfLocationResultModel getItemShelfLocationResult = await documentService.GetItemShelfLocation(new GetItemShelfLocationRequestModel()
                        {
                            BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                            User_Id = localUser.Id,
                            ItemId = currentDocumentLine.Item.Id,
                            DocumentForCheckHeaderId = documentHeader.Id,
                            PartNo = currentDocumentLine.PartNo,
                            ItemShelfLocationSearchType = documentForCheckType == DocumentForCheckTypes.Collection ? ItemShelfLocationSearchTypes.AllItemShelfLocations : ItemShelfLocationSearchTypes.ItemShelfLocations
                        });

                        if (getItemShelfLocationResult.Code != 1)
                        {
                            throw new Exception("Грешка с взимане на рафтовете на артикул " + docLine.ItemId + "! " + getItemShelfLocationResult.Message);
                        }

                        await OpenItemDetailedPage(currentDocumentLine, getItemShelfLocationResult);
                    }
                    else
                    {
                        throw new Exception("Не е намерен артикул " + docLine.ItemId + ", който да се зареди!");
                    }
                }
                else
                {
                    // On the Receive side a type 2 search by item id and part number is run, with
                    // the sale flag off.
                    GetDocumentLinesResultModel itemResult = await GetDocumentLines(2, 0, docLine.ItemId, pageSize, docLine.PartNo);
                    if (itemResult.Code != 1)
                    {
                        throw new Exception(itemResult.Message);
                    }

                    if (itemResult.Lines.Count == 0)
                    {
                        throw new Exception("Не е намерен артикул с код/баркод № " + docLine.ItemId);
                    }

                    // First throws if no returned line matches both the item id and the part
                    // number. The catch block shows that error as an alert.
                    DocumentLineModel documentLine = BindDocumentLineModel(itemResult.Lines.First(i => i.Item.Id == docLine.ItemId && i.PartNo == docLine.PartNo), documentForCheckType);
                    // The Receive detail page gets an empty shelf-location result, because no
                    // shelf lookup is made on this side.
                    await OpenItemDetailedPage(BindDocumentLine(documentLine, documentService), new GetItemShelfLocationResultModel());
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
        /// Fetches pictures for one batch of lines and attaches each picture to the first line and
        /// the first visible row with the same item id. Callers run this after the rows are added
        /// to DocumentLinesCollection, so the rows can be found.
        /// </summary>
        private async Task LoadItemPictures(List<DocumentLine> documentLines)
        {
            GetPictureInfoResultModel pictureInfos = await GetItemPictures(documentLines);
            foreach (PictureInfoModel item in pictureInfos.Pictures)
            {
                documentLines.FirstOrDefault(x => x.Item.Id == item.ItemId).PictureInfo = item;
                DocumentLinesCollection.FirstOrDefault(x => x.ItemId == item.ItemId).PictureInfo = item;
            }
        }

        private async Task OpenItemDetailedPage(DocumentLine currentDocumentLine, GetItemShelfLocationResultModel itemShelfLocations)
        {
            // Send documents use a detail page built by the page factory from a parameter array.
            // Receive documents use the purchase detail page.
            if (documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Send)
            {
                var parameters = new object[] { documentForCheckType, documentHeader, documentLines, currentDocumentLine, itemShelfLocations, CurrentShelfCodeCollection };
                BaseItemDetailedPage view = CreatePage.CreateContentPage(40150, parameters) as BaseItemDetailedPage;
                await Navigation.PushAsync(view, true);
            }
            else
            {
                // For header document type 3 the line first loads its allocation of received goods
                // to customers, before the purchase detail page opens.
                if (documentHeader.DocumentType == 3)
                {
                    await currentDocumentLine.GetAllocateOfReceivedGoodsToCustomers(documentHeader.BusinessGroup_Id, localUser.Id, documentHeader.Id);
                }

                await Navigation.PushAsync(new PurchaseItemDetailedPage(
                    documentForCheckType,
                    documentHeader,
                    documentLines,
                    currentDocumentLine,
                    itemShelfLocations,
                    CurrentShelfCodeCollection),
                    true);
            }
        }

        /// <summary>
        /// Entry point for the search command. The type is computed from the raw text, before the
        /// leading caret is removed, because the caret itself changes the type on the Receive side.
        /// </summary>
        public async Task ScannerBarcodeOperations(string searchText)
        {
            try
            {
                int type = ReturnSearchType(searchText);
                // Removes the caret prefix only when something follows it, so a lone "^" is
                // searched as it is.
                if (searchText.StartsWith("^") && searchText.Length > 1)
                {
                    searchText = searchText.TrimStart('^').Trim();
                }

                await ItemOperations(searchText, type);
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
        /// Only acts for Collection checks when shelves are in use. Otherwise the command does
        /// nothing.
        /// </summary>
        public async Task ChangeCurrentShelfCart()
        {
            try
            {
                if (useShelfs && (documentForCheckType == DocumentForCheckTypes.Collection))
                {
                    BaseSetTempShelfCodePage newPage = new BaseSetTempShelfCodePage();
                    await Navigation.PushAsync(newPage);
                    // Waits for the cart page to return a code and then pops it. An empty result
                    // leaves the current cart unchanged and shows an alert.
                    string shelfCodeResult = await newPage.ReturnSetTempShelfCodePageResult();
                    await Navigation.PopAsync();
                    if (string.IsNullOrEmpty(shelfCodeResult))
                    {
                        throw new Exception("Не сте маркирали количка, в която ще се събира стоката!");
                    }

                    CurrentShelfCodeCollection = shelfCodeResult;
                    ShelfCartText = "Събирате в количка: " + CurrentShelfCodeCollection;
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
            }
        }

        /// <summary>
        /// Appends the latest page to the visible rows and decides whether paging continues. Paging
        /// stops when the counter reaches TotalPages or when the document has no items at all, for
        /// example TotalItems 0 with TotalPages 0 and currentPage 1.
        /// </summary>
        private void CreateUpdateCollection(GetDocumentLinesResultModel documentLines)
        {
            loadMorePages = (documentLines.TotalPages != currentPage) && documentLines.TotalItems != 0;

            documentLinesSource.AddRange(documentLines.Lines);
            // documentLinesSource holds only the current page at this point, because both loaders
            // clear it first, so each row is added once.
            foreach (DocumentLine line in documentLinesSource)
            {
                DocumentLinesCollection.Add(BindDocumentLineModel(line, documentForCheckType));
            }
        }

        /// <summary>
        /// Runs a scanned or typed search and routes by result count and direction. One match opens
        /// directly, several matches open a pick list, and no match throws or, on the Receive side,
        /// falls back to a lookup outside the document.
        /// </summary>
        private async Task ItemOperations(string searchText, int type)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                ShowLoading(SharedResources.PleaseWait);

                if (!string.IsNullOrEmpty(searchText))
                {
                    // The sale flag sent to the server follows the direction: 1 for Send, 0 for
                    // Receive.
                    int isSale = documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Send ? 1 : 0;
                    GetDocumentLinesResultModel result = await GetDocumentLines(type, isSale, searchText, pageSize);
                    if (result.Code != 1)
                    {
                        throw new Exception(result.Message);
                    }

                    // Zero hits count as "not found" on the Send side, and on the Receive side
                    // only when the search was not type 1. A type 1 Receive search always goes to
                    // the pick list below.
                    if ((result.Lines.Count == 0 && documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Send)
                        || (result.Lines.Count == 0 && documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Receive && type != 1))
                    {
                        if (documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Receive)
                        {
                            // A Receive scan that is not in the document is looked up among items
                            // outside the document. The first hit opens its detail page.
                            GetDocumentLinesResultModel notInDocumentResult = await GetItemNotInDocument(searchText, 1);
                            DocumentLine item = notInDocumentResult.Lines.FirstOrDefault();
                            if (item == null)
                            {
                                throw new Exception("Не е намерен артикул с код/баркод № " + searchText);
                            }
                            else
                            {
                                // IsBusy is cleared before the call, because OpenItemDetails
                                // returns at once while IsBusy is set.
                                IsBusy = false;
                                await OpenItemDetails(BindDocumentLineModel(item, documentForCheckType));
                            }
                        }
                        else
                        {
                            throw new Exception("Не е намерен артикул с код/баркод № " + searchText);
                        }
                    }
                    else if ((result.Lines.Count == 1 && documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Send)
                        || (result.Lines.Count == 1 && documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Receive && type != 1))
                    {
                        DocumentLine item = result.Lines.First();

                        IsBusy = false;
                        await OpenItemDetails(BindDocumentLineModel(item, documentForCheckType));
                    }
                    else
                    {
                        // Builds one option per returned line, labelled with the item id. The
                        // sheet is shown without being awaited, so the finally block clears IsBusy
                        // before any option's callback runs OpenItemDetails.
                        ActionSheetConfig actionSheetConfig = new ActionSheetConfig();
                        var options = new List<ActionSheetOption>();
                        foreach (DocumentLine documentLine in result.Lines)
                        {
                            options.Add(new ActionSheetOption(documentLine.Item.Id, async () => await OpenItemDetails(BindDocumentLineModel(documentLine, documentForCheckType))));
                        }

                        // A type 1 Receive search gets an extra option that repeats the search as
                        // type 3. Type 3 is not 1, so that repeat can open a single hit directly
                        // or fall back to the outside-document lookup.
                        if (documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Receive && type == 1)
                        {
                            options.Add(new ActionSheetOption("Още артикули", async () => await ItemOperations(searchText, 3)));
                        }

                        actionSheetConfig.Options = options;
                        actionSheetConfig.SetCancel("Отказ", null);
                        actionSheetConfig.SetTitle("Избери артикул");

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
                // The search box is cleared whatever the outcome, so the next scan starts empty.
                SearchText = null;
                HideLoading();

                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds the line request from the header and the check context. A thrown error is shown
        /// as an alert, and the method then returns the empty model created first instead of
        /// throwing, so callers only check the returned Code.
        /// </summary>
        private async Task<GetDocumentLinesResultModel> GetDocumentLines(int type, int isSale, string searchString, int pageSize, string partNo = null, int page = 1)
        {
            GetDocumentLinesResultModel result = new GetDocumentLinesResultModel();
            try
            {
                // IsCombinedCheck is 0 only when CombinedNo is exactly "0". CheckType is 1 only
                // for Collection checks. ExpiryDate is set to the current time on every call.
                GetDocumentLinesRequestModel getDocumentLinesRequestModel = new GetDocumentLinesRequestModel()
                {
                    BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                    User_Id = localUser.Id,
                    Document_Id = documentHeader.Id,
                    Type = type,
                    SearchString = searchString,
                    IsSale = isSale,
                    IsCombinedCheck = documentHeader.CombinedNo == "0" ? 0 : 1,
                    CheckType = documentForCheckType == DocumentForCheckTypes.Collection ? 1 : 0,
                    ExpiryDate = DateTime.Now,
                    SerialNo = null,
                    PartNo = partNo,
                    Page = page,
                    PageSize = pageSize
                };

                result = await documentService.GetDocumentLines(getDocumentLinesRequestModel);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync("Неуспешно вземане на редовете на документ " + documentHeader.DocumentNo + "! " + ex.Message, "Грешка", "Ok");
            }

            return result;
        }

        /// <summary>
        /// Maps each listed check type to the end type of the same name. It sets the property
        /// rather than the field, so the end command's can-execute state is refreshed.
        /// </summary>
        private void EndingWithdifferencesType()
        {
            switch (documentForCheckType)
            {
                case DocumentForCheckTypes.Sale:
                    this.EndingWithDifferencesType = EndingWithDifferencesTypes.Sale;
                    break;
                case DocumentForCheckTypes.CreditPurchase:
                    this.EndingWithDifferencesType = EndingWithDifferencesTypes.CreditPurchase;
                    break;
                case DocumentForCheckTypes.TransferSend:
                    this.EndingWithDifferencesType = EndingWithDifferencesTypes.TransferSend;
                    break;
                case DocumentForCheckTypes.Purchase:
                    this.EndingWithDifferencesType = EndingWithDifferencesTypes.Purchase;
                    break;
                case DocumentForCheckTypes.CreditSale:
                    this.EndingWithDifferencesType = EndingWithDifferencesTypes.CreditSale;
                    break;
                case DocumentForCheckTypes.TransferRecive:
                    this.EndingWithDifferencesType = EndingWithDifferencesTypes.TransferRecive;
                    break;
            }
        }

        /// <summary>
        /// Asks for confirmation, requires a printer in the settings, and then queues the whole
        /// document for printing. Cancelling the prompt sends nothing.
        /// </summary>
        private async Task AddDocumentForPrint()
        {
            try
            {
                bool answer = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = "Внимание!",
                    Message = "Сигурни ли сте, че желаете да принтирате документ " + documentHeader.DocumentNo + "?",
                    OkText = "Принтирай",
                    CancelText = "Отказ"
                });

                if (answer)
                {
                    ShowLoading(SharedResources.PleaseWait);

                    if (string.IsNullOrWhiteSpace(AWMSData.Settings.PrinterNo))
                    {
                        throw new Exception("Изберете принтер от меню настройки!");
                    }

                    // The header id fills both the check id and the line id, and the item, barcode
                    // and quantity are left empty, which targets the document as a whole.
                    // CheckType is the check type enum cast to a byte.
                    BaseResultModel printResult = await documentService.AddDocumentForPrint(new AddForPrintRequestModel()
                    {
                        BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                        User_Id = localUser.Id,
                        DocumentForCheckId = documentHeader.Id,
                        DocumentForCheckLineId = documentHeader.Id,
                        Barcode = null,
                        ItemId = null,
                        Quantity = 0,
                        CheckType = (byte)documentForCheckType,
                        LineDetailId = null,
                        DocumentType = 0,
                        PrinterNo = printerNumber
                    });
                    if (printResult.Code != 1)
                    {
                        throw new Exception(printResult.Message);
                    }

                    ShowToast("Успешно принтирахте документ " + documentHeader.DocumentNo + "!", 3.0, ToastMessageType.Success);
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync("Неуспешно принтиране на документ " + documentHeader.DocumentNo + "! " + ex.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Removes the pre-collection for this document number. It requires a printer in the
        /// settings first, and on success it navigates to the sale document list.
        /// </summary>
        private async Task RemovePreCollection()
        {
            try
            {
                ShowLoading(SharedResources.PleaseWait);

                if (string.IsNullOrWhiteSpace(AWMSData.Settings.PrinterNo))
                {
                    throw new Exception("Изберете принтер от меню настройки!");
                }

                BaseResultModel result = await documentService.RemovePreCollection(new RemovePreCollectedRequestModel()
                {
                    DocumentNo = documentHeader.DocumentNo,
                    IsCombined = (byte)(documentHeader.CombinedNo == "1" ? 1 : 0),
                    BusinessGroup_Id = AWMSData.Settings.BussinesGroupId
                });

                if (result.Code != 1)
                {
                    throw new Exception(result.Message);
                }

                await Navigation.PushAsync(new MainMenuPage(MainPagesTypes.SaleDocumentListPage));

                ShowToast("Успешно премахнахте предварително събиране!", 3.0, ToastMessageType.Success);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync("Неуспешно премахнахте предварително събиране! " + ex.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Classifies the search text without changing the caller's string, because the caret is
        /// stripped from a local copy. On the Send side "#A1" with shelves in use gives 2, and any
        /// other text gives 0. On the Receive side "^123" gives 0 and "123" gives 1.
        /// </summary>
        private int ReturnSearchType(string searchText)
        {
            bool withCaretInFront = false;
            if (searchText.StartsWith("^") && searchText.Length > 1)
            {
                withCaretInFront = true;
                searchText = searchText.TrimStart('^').Trim();
            }

            int type = 0;
            if (documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Send)
            {
                type = 0;
                if (searchText.StartsWith("#") && useShelfs)
                {
                    // Scan Shelfs
                    type = 2;
                }
            }
            else
            {
                if (withCaretInFront)
                {
                    type = 0;
                }
                else
                {
                    type = 1;
                }
            }

            return type;
        }

        /// <summary>
        /// Looks up an item by code or barcode outside the current document, using the header's
        /// business group and the current user.
        /// </summary>
        private async Task<GetDocumentLinesResultModel> GetItemNotInDocument(string searchString, int page = 1)
        {
            return await documentService.GetItemNotInDocument(new GetItemNotInDocumentRequestModel()
            {
                BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                User_Id = localUser.Id,
                SearchString = searchString
            });
        }

        /// <summary>
        /// Sends the item ids of the lines as one comma-joined string, for example "A1,B2". Any
        /// exception is swallowed and an empty result is returned, so missing pictures never stop
        /// the list from loading.
        /// </summary>
        private async Task<GetPictureInfoResultModel> GetItemPictures(List<DocumentLine> items)
        {
            GetPictureInfoResultModel picturesInfo = new GetPictureInfoResultModel();

            try
            {
                List<string> itemIds = items.Select(x => x.Item.Id).ToList<string>();
                string itemIdString = string.Join(",", itemIds);

                picturesInfo = await pictureService.GetPictureInfo(new GetPictureInfoRequestModel()
                {
                    ItemIds = itemIdString,
                    BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                    User_Id = localUser.Id
                });

                return picturesInfo;
            }
            catch (Exception)
            {
                return picturesInfo;
            }
        }

        /// <summary>
        /// Packages apply only in CheckBoxes mode, for a non-combined document, on the Send side,
        /// and for Sale, CreditPurchase or TransferSend checks.
        /// </summary>
        public bool UsePackages()
        {
            return AWMSData.LocalData.BoxesTypeCheck == BoxesTypeCheck.CheckBoxes &&
                documentHeader.CombinedNo == "0" &&
                documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Send &&
                (documentForCheckType == DocumentForCheckTypes.Sale || documentForCheckType == DocumentForCheckTypes.CreditPurchase || documentForCheckType == DocumentForCheckTypes.TransferSend);
        }

        /// <summary>
        /// Shows the given user count as text. The method awaits nothing.
        /// </summary>
        public async void GetUserCount(int count)
        {
            UsersCount = count.ToString();
        }
    }
}

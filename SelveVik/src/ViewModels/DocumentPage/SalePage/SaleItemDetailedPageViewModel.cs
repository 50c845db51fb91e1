/*
 * Drives the screen for checking one sale document line at a time: it shows the current line's
 * item, quantities, picture and shelf, and publishes marked quantities to the document service.
 * Scanner input enters through ScannerBarcodeOperations. When shelves are used, codes starting
 * with '#' go to shelf confirmation; other codes go to item lookup, which either marks quantity on
 * the current line or switches to another line. After each mark, switch or serial-number visit,
 * UpdateDocumentLinesAndShelf reloads the uncompleted lines and picks the current line and its
 * shelf, and UpdateContent pushes them into the bound properties. These steps share
 * currentDocumentLine, documentLines, itemShelfLocations and currentItemShelf, whose IsConfirmed
 * flag gates marking.
 */
using Acr.UserDialogs;
using SelveVik.Models.Documents;
using SelveVik.Models.Documents.Enums;
using SelveVik.Resources;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Models.Pictures.ResultModels;
using SelveVik.Services.Services;
using SelveVik.ViewModels.Base;
using SelveVik.ViewModels.DocumentPage.Base;
using SelveVik.Views.Documents.BasePage;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.Globalization;
using SelveVik.Managers.PageOperations;
using System.ComponentModel;
using SelveVik.Helpers;

namespace SelveVik.ViewModels.DocumentPage.SalePage
{
    public class SaleItemDetailedPageViewModel : BaseItemDetailedPageViewModel
    {
        #region Properties

        #region Backing values

        /// <summary>
        /// Line being checked. It is replaced by the arrows, by scanning another item or by the
        /// reload after marking, and it is read by the display properties and by the mark, shelf
        /// and picture requests.
        /// </summary>
        private DocumentLine currentDocumentLine;
        /// <summary>
        /// Shelf locations for the current item; the shelf visibility flags count its entries, and
        /// UpdateDocumentLinesAndShelf replaces it for each newly selected item.
        /// </summary>
        private GetItemShelfLocationResultModel itemShelfLocations;
        /// <summary>
        /// Shelf the item is to be taken from; while shelves are used, its IsConfirmed flag must be
        /// true before MarkQuantity publishes anything, and scanning the matching shelf code sets
        /// it.
        /// </summary>
        private Shelf currentItemShelf;
        
        /// <summary>
        /// Shelf code passed in for collection checks; it is sent as TmpShelf_Code when marking a
        /// collection and handed on to the serial-numbers page.
        /// </summary>
        protected readonly string currentShelfCodeCollection;

        private string itemId;
        private string description;
        private string description2;
        private string partNo;
        private string documentQuantityFormatted;
        private string collectedQuantityFormatted;
        private string shelfCode;
        private string shelfDescription;
        private string shelfQuantity;
        private string markQuantity;
        private string itemsCount;
        private string producerName;
        private string catalogNo;
        private bool isEnabledBtnArrowNext;
        private bool isEnabledBtnArrowPrevious;
        private bool confirmQtyScan;

        #endregion

        #region BaseProperties

        public string ItemId
        {
            get => itemId;
            set => SetProperty(ref itemId, value);
        }

        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        public string Description2
        {
            get => description2;
            // Setters of the optional labels also raise the matching IsVisible flag, since those
            // flags are computed from the text and have no setter of their own.
            set
            {
                SetProperty(ref description2, value);
                OnPropertyChanged(nameof(IsVisibleDescription2));
            }
        }

        public string PartNo
        {
            get => partNo;
            set
            {
                SetProperty(ref partNo, value);
                OnPropertyChanged(nameof(IsVisiblePartNo));
            }
        }

        public string ProducerName
        {
            get => producerName;
            set
            {
                SetProperty(ref producerName, value);
                OnPropertyChanged(nameof(IsVisibleProducerName));
            }
        }

        public string CatalogNo
        {
            get => catalogNo;
            set
            {
                SetProperty(ref catalogNo, value);
                OnPropertyChanged(nameof(IsVisibleCatalogNo));
            }
        }

        public string DocumentQuantityFormatted
        {
            get => documentQuantityFormatted;
            set => SetProperty(ref documentQuantityFormatted, value);
        }

        public string CollectedQuantityFormatted
        {
            get => collectedQuantityFormatted;
            set => SetProperty(ref collectedQuantityFormatted, value);

        }

        public string ShelfCode
        {
            get => shelfCode;
            // A shelf code change comes with a possibly replaced itemShelfLocations, so the shelf
            // visibility flags, the not-found message and whether the shelf list command may run
            // are all re-evaluated here.
            set
            {
                SetProperty(ref shelfCode, value);
                OnPropertyChanged(nameof(IsVisibleShelfControls));
                OnPropertyChanged(nameof(IsVisibleShelfNotFoundMsg));
                OnPropertyChanged(nameof(ShelfNotFoundMsg));
                OpenItemShelfsCommand.ChangeCanExecute();
            }
        }

        public string ShelfDescription
        {
            get => shelfDescription;
            set => SetProperty(ref shelfDescription, value);
        }

        public string ShelfQuantity
        {
            get => shelfQuantity;
            set => SetProperty(ref shelfQuantity, value);
        }

        public string MarkedQuantity
        {
            get => markQuantity;
            set
            {
                // Values containing '^' are ignored and the previous quantity stays; '^' is the
                // character ScannerBarcodeOperations strips from the start of scanned codes.
                if (value.Contains("^"))
                    return;

                SetProperty(ref markQuantity, value);
            }
        }

        public string ItemsCount
        {
            get => itemsCount;
            set => SetProperty(ref itemsCount, value);
        }

        public bool IsEnabledBtnArrowNext
        {
            get => isEnabledBtnArrowNext;
            set
            {
                SetProperty(ref isEnabledBtnArrowNext, value);
                // The command's CanExecute reads this flag, so it is refreshed after each change;
                // the null-conditional call lets the flag be set while the command is still
                // unassigned.
                BtnArrowNextCommand?.ChangeCanExecute();
            }
        }

        public bool IsEnabledBtnArrowPrevious
        {
            get => isEnabledBtnArrowPrevious;
            set
            {
                SetProperty(ref isEnabledBtnArrowPrevious, value);
                BtnArrowPreviousCommand?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Visibility flags are true for any non-empty text; CatalogNo also treats whitespace-only
        /// text as empty.
        /// </summary>
        public bool IsVisibleDescription2 => !string.IsNullOrEmpty(Description2);

        public bool IsVisiblePartNo => !string.IsNullOrEmpty(PartNo);

        public bool IsVisibleProducerName => !string.IsNullOrEmpty(ProducerName);

        public bool IsVisibleCatalogNo => !string.IsNullOrWhiteSpace(CatalogNo);

        #endregion

        #region Shelf Properties

        /// <summary>
        /// Opening the shelf list needs more than one location, since with one there is nothing to
        /// choose; zero locations show the not-found message instead of the shelf controls.
        /// </summary>
        public bool OpenItemShelfsAllowed => itemShelfLocations.ItemShelfsLocations.Count() > 1;

        public bool IsVisibleShelfControls => itemShelfLocations.ItemShelfsLocations.Count() > 0;

        public bool IsVisibleShelfs => useShelfs;

        public bool IsVisibleShelfNotFoundMsg => itemShelfLocations.ItemShelfsLocations.Count() < 1;
   
        /// <summary>
        /// Tracked items are marked through the serial-numbers page, so the quantity entry is
        /// hidden for them and the mark button label changes accordingly.
        /// </summary>
        public bool IsVisibleEntryMarkQty => !currentDocumentLine.Item.ItemTracking;

        /// <summary>
        /// Arrow buttons appear only when at least two lines are loaded.
        /// </summary>
        public bool IsVisiblePrevNextButtons => documentLines.Lines.Count() > 1;

        /// <summary>
        /// True only while shelf controls show, a shelf is chosen and that shelf has been confirmed
        /// by a scan.
        /// </summary>
        public bool IsConfirmedShelf => IsVisibleShelfControls && currentItemShelf != null && currentItemShelf.IsConfirmed;

        public string ShelfNotFoundMsg => FillingShelfNotFoundMsg();

        public string BtnMarkQtyMsg => currentDocumentLine.Item.ItemTracking ? "Серийни номера" : "Маркирай";

        #endregion

        /// <summary>
        /// Read from settings in the constructor. When true, scanning a different or unknown
        /// barcode first publishes the current untracked line's pending quantity. No change
        /// notification is raised.
        /// </summary>
        public bool ConfirmQtyScan
        {
            get => confirmQtyScan;
            set => confirmQtyScan = value;
        }

        /// <summary>
        /// The package label shows only when the header has a non-blank BoxId and UsePackages
        /// allows boxes for this document; PackageText is null otherwise.
        /// </summary>
        public bool IsVisiblePackageLabel =>
            !string.IsNullOrWhiteSpace(documentHeader.BoxId) && UsePackages() ? true : false;

        public string PackageText =>
            !string.IsNullOrWhiteSpace(documentHeader.BoxId) && UsePackages() ? BoxesResources.PackageMsg + ": " + documentHeader.BoxId : null;

        public ImageSource ImageSource
        {
            get
            {
                // Picture source prefers the URL, then the Base64 data, then the bundled
                // placeholder image; LoadImage fills PictureInfo and raises the change that makes
                // the view read this again.
                if (currentDocumentLine?.PictureInfo?.Url == null)
                {
                    if (currentDocumentLine.PictureInfo?.Base64String == null)
                    {
                        return ImageSource.FromFile("ImgNotFound55x55.png");
                    }

                    return ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(currentDocumentLine.PictureInfo.Base64String)));
                }
                
                return new UriImageSource(){Uri = new Uri(currentDocumentLine.PictureInfo.Url)};
            }
        }

        #endregion

        #region Methods

        #region SaleItemDetailedPageViewModel

        /// <summary>
        /// Stores the line and shelf data that are also passed to the base, wires commands whose
        /// CanExecute reads the arrow and shelf flags, and selects the starting shelf before
        /// UpdateContent fills the bound fields.
        /// </summary>
        public SaleItemDetailedPageViewModel(
            Xamarin.Forms.INavigation navigation,
            Services.Models.Documents.Enums.DocumentForCheckTypes documentForCheckType,
            Document documentHeader,
            GetDocumentLinesResultModel documentLines,
            DocumentLine currentDocumentLine,
            GetItemShelfLocationResultModel itemShelfLocations,
            string currentShelfCodeCollection) : base(navigation, documentForCheckType, documentHeader, documentLines, currentDocumentLine, itemShelfLocations, currentShelfCodeCollection)
        {
            Navigation = navigation;
            this.currentDocumentLine = currentDocumentLine;
            this.itemShelfLocations = itemShelfLocations;
            this.currentShelfCodeCollection = currentShelfCodeCollection;
            // OpenItemShelfsCommand can run only with more than one shelf location;
            // MarkQuantityCommand passes no barcode, so a mark made with the button is published
            // as not scanned.
            OpenItemShelfsCommand = new Command(async () => await OpenItemShelfs(), () => OpenItemShelfsAllowed);
            MarkQuantityCommand = new Command(async () => await MarkQuantity(), () => true);
            BtnArrowNextCommand = new Command(async () => await PreviousNextOperations("BtnArrowNext"), () => IsEnabledBtnArrowNext);
            BtnArrowPreviousCommand = new Command(async () => await PreviousNextOperations("BtnArrowPrevious"), () => IsEnabledBtnArrowPrevious);
            AddCheckForPrintCommand = new Command(async () => await AddCheckForPrint(this.currentDocumentLine.Item.Id, this.documentForCheckType), () => true);
            InsertBarcodeCommand = new Command(async () => await InsertBarcode(this.documentHeader.BusinessGroup_Id, this.currentDocumentLine.Item.Id), () => true);
            ConfirmQtyScan = Convert.ToBoolean(AWMSData.Settings.ConfirmQtyScan);
            ShelfMovementCommand = new Command(async () => await OpenShelfMovements(localBusinessGroup.Id, this.currentDocumentLine.Item.Id), () => true);

            // Sets arrow availability and the position/count text for the starting line.
            UpdatePrevNextBtnState();

            if (useShelfs)
            {
                // Shelves with a nonzero InRevision are skipped. The choice order is a shelf with
                // MainPriority 1, else one whose Priority matches the line's, else the first one
                // left. If none remain, currentItemShelf stays null and MarkQuantity refuses to
                // publish.
                var filteredItemShelfLocations = this.itemShelfLocations.ItemShelfsLocations.Where(x => x.InRevision == 0).ToList();

                if (filteredItemShelfLocations.Where(x => x.MainPriority == 1).Any())
                {
                    currentItemShelf = filteredItemShelfLocations.Where(x => x.MainPriority == 1).FirstOrDefault();
                }
                else if (filteredItemShelfLocations.Where(x => x.Priority == this.currentDocumentLine.Priority).Any())
                {
                    currentItemShelf = filteredItemShelfLocations.Where(x => x.Priority == this.currentDocumentLine.Priority).FirstOrDefault();
                }
                else
                {
                    currentItemShelf = filteredItemShelfLocations.FirstOrDefault();
                }
            }

            // UpdateContent runs after the shelf choice because it copies currentItemShelf into
            // the shelf fields.
            UpdateContent();

            // IsVisibleShelfs and the package flags have no setters, so their bindings are
            // refreshed once here.
            OnPropertyChanged(nameof(IsVisibleShelfs));

            OnPropertyChanged(nameof(IsVisiblePackageLabel));
            OnPropertyChanged(nameof(PackageText));
        }

        /// <summary>
        /// Warns when the item's OrderMultiple is above 1; for example, 6 shows the alert while 1
        /// or 0 shows nothing.
        /// </summary>
        public async Task CheckOrderMultiple()
        {
            if (currentDocumentLine.Item.OrderMultiple > 1)
            {
                await ShowAlertAsync("В кутията може да има повече от 1 бройка.", "Внимание!", "Продължи");
            }
        }

        #endregion

        #region ScannerBarcodeOperations

        public async Task ScannerBarcodeOperations(string barcode)
        {
        
            // Drops the scan while another operation holds IsBusy.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);

                // Leading '^' characters and surrounding whitespace are removed, so "^^#A12 "
                // becomes "#A12". When shelves are used, a leading '#' marks a shelf code; any
                // other code is looked up as an item.
                var modifiedBarcode = barcode.TrimStart('^').Trim();

                if (useShelfs && modifiedBarcode.StartsWith("#"))
                {
                    await ShelfOperations(modifiedBarcode);
                    return;
                }
                
                // IsBusy is cleared before item handling because MarkQuantity, which item handling
                // may call, returns at once while IsBusy is set.
                IsBusy = false;
                await  ItemOperations(modifiedBarcode);
            }
            catch (Exception ex)
            {
                // Errors from shelf or item handling end in a single alert; finally hides the
                // indicator and clears IsBusy on every path.
                await ShowAlertAsync(ex.Message, "Грешка", "Продължи");
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }
        #endregion

        #region Operations

        #region MarkQuantity

        /// <summary>
        /// Publishes MarkedQuantity for the current line, or opens the serial-numbers page for
        /// tracked items, then reloads the lines and the picture. barcodeFromScanner is sent with
        /// the request; when it is blank, the mark is sent as not scanned.
        /// </summary>
        public async Task MarkQuantity(string barcodeFromScanner = null)
        {
            bool markStarted = false;
            try
            {
                #region Shelf

                // With shelves, nothing is marked until a shelf is chosen and confirmed by
                // scanning its code.
                if (useShelfs)
                {
                    if (currentItemShelf == null || !currentItemShelf.IsConfirmed)
                    {
                        throw new Exception("Не сте потвърдили рафт, от който ще свалите артикула!");
                    }
                }

                #endregion

                if (currentDocumentLine.Item.ItemTracking)
                {
                    // The loading indicator is hidden before the serial-numbers page opens, and
                    // this branch does not take IsBusy.
                    HideLoading();
                    await OpenItemSerialNumbersPage();
                }
                else
                {
                    #region Publish QTY

                    // markStarted records that this call took IsBusy, so the finally block clears
                    // the flag and the indicator only then and never releases another operation's
                    // lock.
                    if (IsBusy)
                        return;
                    IsBusy = true;
                    markStarted = true;
                    ShowLoading(SharedResources.PleaseWait);
                    
                    // The text is checked and the value sent is parsed with Bulgarian formatting
                    // after turning '.' into ','. For example, "1.5" becomes "1,5", which is 1.5.
                    if (!decimal.TryParse(MarkedQuantity?.Replace('.', ','), NumberStyles.Number, new CultureInfo("bg-BG"), out var markedQty))
                    {
                        throw new Exception("Не сте въвели количество!");
                    }

                    // Zero is rejected; NumberStyles.Number accepts a leading sign, so a value
                    // such as "-2" passes both checks.
                    if (markedQty == 0)
                    {
                        throw new Exception("Количеството трябва да е различно от 0!");
                    }

                    // The same text is parsed again for the request value, so "2.5" is sent as
                    // 2.5.
                    var quantity = Convert.ToDecimal(MarkedQuantity.Replace('.', ','), new CultureInfo("bg-BG"));

                    // CheckType is 1 and TmpShelf_Code is set only for collection checks;
                    // ShelfCode is sent only when shelves are used.
                    var publishResult = await documentService.PublishCheckedQty(
                    new PublishCheckedQtyRequestModel()
                    {
                        BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                        User_Id = localUser.Id,
                        DocumentForCheckId = documentHeader.Id,
                        Scanned = (byte)(string.IsNullOrWhiteSpace(barcodeFromScanner) ? 0 : 1),
                        Barcode = barcodeFromScanner,
                        ShelfCode = useShelfs ? currentItemShelf?.ShelfCode : null,
                        ItemId = currentDocumentLine.Item.Id,
                        Quantity = quantity,
                        CheckType = (byte)((documentForCheckType == Services.Models.Documents.Enums.DocumentForCheckTypes.Collection) ? 1 : 0),
                        TmpShelf_Code = (documentForCheckType == Services.Models.Documents.Enums.DocumentForCheckTypes.Collection) ? currentShelfCodeCollection : null,
                        LineDetail_Id = null,
                        PrinterNo = printerNumber,
                        SerialNo = null,
                        PartNo = currentDocumentLine.PartNo,
                        BoxId = documentHeader.BoxId
                    });

                    // Any result code other than 1 is shown to the user as an error carrying the
                    // service message.
                    if (publishResult.Code != 1)
                    {
                        throw new Exception(publishResult.Message);
                    }

                    #endregion
                }

                // Passing false keeps the shelf confirmed after a mark, so the next mark on the
                // same shelf needs no new shelf scan.
                await UpdateDocumentLinesAndShelf(clearCurrentItemShelf: false);
                HideLoading();
                IsBusy = false;
                // The picture is loaded after the reload, which may have moved to another line.
                await LoadImage();
            }
            catch (Exception ex)
            {
                // Validation and service failures both end here in one alert, and the reload and
                // picture load are skipped for them.
                await ShowAlertAsync(ex.Message ?? "", "Грешка", "Ok");
            }
            finally
            {
                if (markStarted)
                {
                    HideLoading();
                    IsBusy = false;
                }
            }
        }

        #endregion

        #region ItemOperations

        /// <summary>
        /// Looks the barcode up among the uncompleted lines, with at most 50 matches, and handles
        /// none, one or several matches differently; an empty barcode does nothing.
        /// </summary>
        private async Task ItemOperations(string itemBarCode)
        {
            try
            {
                ShowLoading(SharedResources.PleaseWait);

                if (!string.IsNullOrEmpty(itemBarCode))
                {
                    var result = await GetDocumentLines(DocumentLinesForCheckTypes.SaleTypes.ByBarcodeAndInCompleteItemCodeQtyNotCompleted, itemBarCode, 50);

                    if (result.Code != 1)
                    {
                        throw new Exception(result.Message);
                    }

                    if (result.Lines.Count == 0)
                    {
                        // Before the not-found error, ConfirmQtyScan publishes the current
                        // untracked line's quantity, with the item Id sent as the barcode so the
                        // mark counts as scanned.
                        if (ConfirmQtyScan && !currentDocumentLine.Item.ItemTracking)
                        {
                            await MarkQuantity(currentDocumentLine.Item.Id);
                        }

                        throw new Exception($"В документа не е намерен артикул с баркод № {itemBarCode}");
                    }

                    // A single match is marked or opened directly.
                    if (result.Lines.Count == 1)
                    {
                        await MarkQuantityOrOpenNewItem(result.Lines.First(), itemBarCode);
                        return;
                    }

                    ActionSheetConfig config = new ActionSheetConfig();
                    List<ActionSheetOption> options = new List<ActionSheetOption>();

                    foreach (var line in result.Lines)
                    {
                        // With several matches, the user chooses one. The chosen action runs after
                        // this method has already returned and hidden the loading indicator, so it
                        // shows its own errors.
                        options.Add(new ActionSheetOption(line.Item.Id, async () =>
                        {
                            try
                            {
                                await MarkQuantityOrOpenNewItem(line, itemBarCode);
                            }
                            catch (Exception optionEx)
                            {
                                await ShowAlertAsync(optionEx.Message, "Грешка", "Продължи");
                            }
                        }));
                    };

                    config.Options = options;
                    config.SetCancel("Отказ");
                    config.SetTitle("Избери артикул");
                    // The action sheet is not awaited, so this method returns and hides the
                    // loading indicator while the choice is still open.
                    UserDialogs.Instance.ActionSheet(config);
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Продължи");
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// For the same item, the scan marks quantity with the barcode. For a different item,
        /// ConfirmQtyScan first publishes the current untracked line's quantity; then the new line
        /// becomes current and is reloaded with its shelf cleared, so its shelf must be scanned
        /// again.
        /// </summary>
        private async Task MarkQuantityOrOpenNewItem(DocumentLine newDocumentLine, string itemBarCode)
        {
            if (currentDocumentLine.Item.Id == newDocumentLine.Item.Id)
            {
                await MarkQuantity(itemBarCode);
            }
            else
            {
                if (ConfirmQtyScan && !currentDocumentLine.Item.ItemTracking)
                {
                    await MarkQuantity(currentDocumentLine.Item.Id);
                }

                currentDocumentLine = newDocumentLine;

                await UpdateDocumentLinesAndShelf(clearCurrentItemShelf: true);

                UpdateContent();

                await LoadImage();
            }
        }

        #endregion

        #region ShelfOperations

        /// <summary>
        /// Confirms the chosen shelf when the scanned code equals its ShelfCode exactly, including
        /// the '#' prefix. A mismatch or a second confirmation is reported as a warning, and with
        /// no chosen shelf the scan is ignored.
        /// </summary>
        private async Task ShelfOperations(string shelfBarCode)
        {
            try
            {
                if (currentItemShelf == null)
                    return;

                if (currentItemShelf.ShelfCode == shelfBarCode)
                {
                    if (currentItemShelf.IsConfirmed)
                    {
                        throw new Exception($"Рафт {shelfBarCode} вече е маркиран !");
                    }

                    currentItemShelf.IsConfirmed = true;
                    OnPropertyChanged(nameof(IsConfirmedShelf));

                    if (!currentDocumentLine.Item.ItemTracking)
                    {
                        // For untracked items, confirming the shelf sends the same focus message
                        // that UpdateContent sends when shelves are off, so the quantity can be
                        // entered next.
                        MessagingCenter.Send<object>(this, "MessagingCallback_EntryMarkQtySetFocus_SaleItemDetailedPage");
                    }                      
                }
                else
                {
                    throw new Exception($"Кодът на сканираният рафт {shelfBarCode} се различава от избрания рафт {currentItemShelf.ShelfCode}");
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Внимание", "Продължи");
            }
        }

        #endregion

        #region PreviousNextOperations

        /// <summary>
        /// Moves to the next or previous line in documentLines, locating the current one by Item
        /// Id; the parameter names the pressed arrow.
        /// </summary>
        private async Task PreviousNextOperations(string param)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);

                // Indices wrap with modulo: with 3 lines at index 0, next is 1 and previous is
                // (0-1+3)%3 = 2. If the item is not found, FindIndex gives -1, so next becomes
                // index 0.
                var currentIndex = documentLines.Lines.FindIndex(a => a.Item.Id == currentDocumentLine.Item.Id);

                var nextItem = documentLines.Lines[(currentIndex + 1) % documentLines.Lines.Count];
                var prevItem = documentLines.Lines[(currentIndex - 1 + documentLines.Lines.Count) % documentLines.Lines.Count];

                currentDocumentLine = param == "BtnArrowPrevious" ? prevItem : nextItem;

                // The list is reloaded with the shelf cleared, which may replace the selected line
                // if it has since been completed.
                await UpdateDocumentLinesAndShelf(clearCurrentItemShelf: true);
                UpdateContent();
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
                IsBusy = false;
                // The picture loads in finally, after IsBusy is cleared, so it runs after both
                // success and failure.
                await LoadImage();
            }
        }

        #endregion

        #region Open ItemSerialNumbers

        /// <summary>
        /// Fetches all registered serial numbers for the item, opens the serial-numbers page with
        /// these arguments in this order, and waits for its result before reloading.
        /// </summary>
        private async Task OpenItemSerialNumbersPage()
        {
            try
            {

                var result = await documentService.GetSerialNumbers(new GetSerialNumbersRequestModel()
                {
                    BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                    User_Id = localUser.Id,
                    DocumentForCheckId = documentHeader.Id,
                    ItemId = currentDocumentLine.Item.Id,
                    SerialNumbersSearchType = Services.Models.Documents.Enums.SerialNumbersSearchTypes.AllViewRegistered
                });

                if (result.Code != 1)
                {
                    throw new Exception(result.Message);
                }

                var args = new object[] { documentForCheckType, documentHeader, currentDocumentLine, result, currentItemShelf, currentShelfCodeCollection };
                // The page is built through CreatePage from the numeric page id and the argument
                // array; the as cast yields null for a page of another type.
                var newPage = CreatePage.CreateContentPage(40120, args) as BaseItemSerialNumbersPage;

                await Navigation.PushAsync(newPage);
                await newPage.ReturnBaseSerialNumbersPageResult();
                await UpdateDocumentLinesAndShelf(clearCurrentItemShelf: false);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Излез");
            }
            finally
            {
                // This reload also runs when the request or the page throws, so the lines are
                // refreshed on every exit.
                await UpdateDocumentLinesAndShelf(clearCurrentItemShelf: false);
                await LoadImage();
            }
        }

        #endregion

        #region Update DocumentLine and Shelf

        /// <summary>
        /// Reloads the uncompleted lines and re-selects the current line and shelf.
        /// clearCurrentItemShelf decides whether the shelf must be scanned again: false after
        /// marking on the same line, true after switching lines.
        /// </summary>
        private async Task UpdateDocumentLinesAndShelf(bool clearCurrentItemShelf)
        {
            // pageSizeForList bounds how many lines come back, and the position and arrow logic
            // only sees this page.
            var result = await GetDocumentLines(DocumentLinesForCheckTypes.SaleTypes.AllItemsFromDocumentQtyNotCompleted, null, pageSizeForList);

            if(result.Code != 1)
            {
                throw new Exception(result.Message);
            }

            // The page closes when nothing is left to check, or when shelves are off and the
            // current item no longer appears among the uncompleted lines.
            if (result.Lines.Count == 0 ||
                (!useShelfs &&
                !result.Lines.Where(l => l.Item.Id == currentDocumentLine.Item.Id).Any()))
            {
                await Navigation.PopAsync();
                return;
            }

            // The old position is taken from the previous list before documentLines is replaced;
            // it is used below when no line of a fitting priority remains.
            var currentDocumentLinePosition = documentLines.Lines.FindIndex(a => a.Item.Id == currentDocumentLine.Item.Id);
            documentLines = result;           

            // The choice order is same item and priority, else the first line with the same
            // priority, else the first with a higher priority. The last two reset shelf
            // confirmation because the item may differ.
            if (result.Lines.Where(l => l.Item.Id == currentDocumentLine.Item.Id && l.Priority == currentDocumentLine.Priority).Any())
            {
                currentDocumentLine = result.Lines.Where(l => l.Item.Id == currentDocumentLine.Item.Id && l.Priority == currentDocumentLine.Priority)?.FirstOrDefault();
            }
            else if (result.Lines.Where(l => l.Priority == currentDocumentLine.Priority).Any())
            {
                currentDocumentLine = result.Lines.Where(l => l.Priority == currentDocumentLine.Priority)?.FirstOrDefault();

                if (useShelfs)
                {
                    currentItemShelf.IsConfirmed = false;
                }
            }
            else
            {
                currentDocumentLine = result.Lines.Where(x => x.Priority > currentDocumentLine.Priority)?.FirstOrDefault();

                if (useShelfs)
                {
                    currentItemShelf.IsConfirmed = false;
                }
            }   

            if (currentDocumentLine != null)
            {
                UpdatePrevNextBtnState();


                if (useShelfs)
                {
                    // Collection checks search all shelf locations; other checks use the standard
                    // location search.
                    var itemShelfLocations = await documentService.GetItemShelfLocation(
                    new GetItemShelfLocationRequestModel()
                    {
                        BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                        User_Id = localUser.Id,
                        ItemId = currentDocumentLine.Item.Id,
                        DocumentForCheckHeaderId = documentHeader.Id,
                        PartNo = currentDocumentLine.PartNo,
                        ItemShelfLocationSearchType = (documentForCheckType == Services.Models.Documents.Enums.DocumentForCheckTypes.Collection) 
                                                          ? Services.Models.Documents.Enums.ItemShelfLocationSearchTypes.AllItemShelfLocations
                                                          : Services.Models.Documents.Enums.ItemShelfLocationSearchTypes.ItemShelfLocations
                    });

                    this.itemShelfLocations = itemShelfLocations;

                    if (itemShelfLocations.Code != 1)
                    {
                        throw new Exception("Грешка с взимане на рафтовете за артикул " + currentDocumentLine.Item.Id + "! " + itemShelfLocations.Message);
                    }

                    // The previously chosen shelf is matched by Id to refresh its quantity. If it
                    // is missing, an empty Shelf with a null ShelfCode takes its place, and
                    // UpdateContent then picks a shelf by priority from the new locations.
                    var currentItemShelfTemp = itemShelfLocations.ItemShelfsLocations?.FirstOrDefault(c => c.Id == currentItemShelf?.Id);

                    if (currentItemShelfTemp == null)
                    {
                        currentItemShelf = new Shelf();
                    }
                    else
                    {
                        currentItemShelf.Quantity = currentItemShelfTemp.Quantity;
                    }

                    if (clearCurrentItemShelf)
                    {
                        currentItemShelf.IsConfirmed = false;
                    }
                    else
                    {
                         currentItemShelf.IsConfirmed = true;
                    }              
                }
            }
            else
            {
                try
                {
                    // No line with the same or higher priority remains, so the old position is
                    // reused on the new list. Example: the last of 4 lines (position 3) is
                    // completed and 3 remain, so the position equals the count and steps back to
                    // index 2. The recursive call then selects that line and its shelf.
                    var nextItemValue = currentDocumentLinePosition;

                    if (documentLines.Lines.Count > 1 && documentLines.Lines.Count == currentDocumentLinePosition)
                    {
                        nextItemValue--;
                    }

                    currentDocumentLine = documentLines.Lines[nextItemValue % documentLines.Lines.Count];

                    UpdatePrevNextBtnState();

                    await UpdateDocumentLinesAndShelf(clearCurrentItemShelf: true);
                }
                catch (Exception ex)
                {
                    await ShowAlertAsync(ex.Message, "Грешка", "Ok");
                }              
            }

            // Runs on every path that did not close the page, after any recursive call has set the
            // new line.
            UpdateContent();
        }

        #endregion

        #region Open ItemShelfsPage 

        /// <summary>
        /// Opens the shelf list for the item, waits for the chosen shelf and closes the list. That
        /// shelf becomes current but unconfirmed, so it must be scanned before marking.
        /// </summary>
        private async Task OpenItemShelfs()
        {
            if (useShelfs)
            {
                try
                {          
                    var newPage = new BaseItemShelfsPage(itemShelfLocations);

                    await Navigation.PushAsync(newPage);
                    var itemShelfResult = await newPage.ReturnItemShelfPageResult();
                    await Navigation.PopAsync();

                    currentItemShelf = itemShelfLocations.ItemShelfsLocations?.Where(i => i.Id == itemShelfResult.Id)?.FirstOrDefault();
                    currentItemShelf.IsConfirmed = false;
                }
                catch (Exception ex)
                {
                    await ShowAlertAsync(ex.Message, "Грешка", "Излез");
                }
                finally
                {
                    // Shelf fields refresh in finally, so the display follows currentItemShelf
                    // even when the choice fails.
                    UpdateShelfContent();
                }
            }
        }

        #endregion

        #region Update Content

        /// <summary>
        /// Обновява всички информационни полета
        /// </summary>
        private void UpdateContent()
        {
            try
            {
                ItemId = currentDocumentLine.Item.Id;
                Description = currentDocumentLine.Item.Description;
                Description2 = currentDocumentLine.Item.Description2;
                // Optional labels get a text prefix when present and are null otherwise, which
                // hides them through their IsVisible flags.
                PartNo = !string.IsNullOrWhiteSpace(currentDocumentLine.PartNo) ? $"партида: {currentDocumentLine.PartNo}" : null;
                ProducerName = !string.IsNullOrWhiteSpace(currentDocumentLine.Item.ProducerName) ? $"производител: {currentDocumentLine.Item.ProducerName}" : null;
                CatalogNo = !string.IsNullOrWhiteSpace(currentDocumentLine.Item.CatalogNo) ? $"каталог №: {currentDocumentLine.Item.CatalogNo}" : null;
                DocumentQuantityFormatted = $"{currentDocumentLine.DocumentQuantity.ConvertDecimalToString()} бр";
                // Collection checks show CollectedQuantity; other check types show Quantity.
                var collectedQuantity = documentForCheckType == Services.Models.Documents.Enums.DocumentForCheckTypes.Collection ? currentDocumentLine.CollectedQuantity : currentDocumentLine.Quantity;
                CollectedQuantityFormatted = $"{collectedQuantity.ConvertDecimalToString()} бр";
                // The entry resets to 1 on each refresh, so a scan marks one piece unless the user
                // types another amount.
                MarkedQuantity = "1";

                if (useShelfs)
                {
                    // A shelf with no code, such as the empty Shelf set by
                    // UpdateDocumentLinesAndShelf, is replaced by the first non-revision shelf
                    // matching the line's priority, else the first non-revision shelf. Unlike the
                    // constructor, this choice ignores MainPriority.
                    if (currentItemShelf != null && currentItemShelf.ShelfCode == null)
                    {
                        var shelfs = itemShelfLocations.ItemShelfsLocations.Where(x => x.InRevision == 0).ToList();

                        if (shelfs.Where(x => x.Priority == currentDocumentLine.Priority).Any())
                        {
                            currentItemShelf = shelfs.Where(x => x.Priority == currentDocumentLine.Priority).FirstOrDefault();
                        }
                        else
                        {
                            currentItemShelf = shelfs.FirstOrDefault();
                        }
                    }

                    UpdateShelfContent();
                }
                else
                {
                    // Without shelves there is nothing to confirm, so the focus message is sent at
                    // once.
                    MessagingCenter.Send<object>(this, "MessagingCallback_EntryMarkQtySetFocus_SaleItemDetailedPage");
                }

                OnPropertyChanged(nameof(IsVisibleEntryMarkQty));
                OnPropertyChanged(nameof(BtnMarkQtyMsg));
            }
            catch (Exception ex)
            {
                ShowAlert(ex.Message ?? "", "Грешка", "Ok");
            }
        }

        /// <summary>
        /// Обновява артиулната снимка
        /// </summary>
        /// <returns>
        /// Асинхронна задача
        /// </returns>
        public async Task LoadImage()
        {
            if (currentDocumentLine != null)
            {
                // A picture is requested only when the line has neither URL nor Base64 data; the
                // first result is stored on the line, so later calls for that line skip the
                // request.
                if(currentDocumentLine.PictureInfo == null || (currentDocumentLine.PictureInfo.Url == null && currentDocumentLine.PictureInfo.Base64String == null))
                {
                    var getPictureInfoResult = await GetItemPicture(currentDocumentLine.Item.Id, documentHeader.BusinessGroup_Id);
                    currentDocumentLine.PictureInfo = getPictureInfoResult.Pictures.FirstOrDefault();
                }
            }

            // The change is raised even when nothing was fetched, since the current line may have
            // changed.
            OnPropertyChanged(nameof(ImageSource));
        }

        private void UpdateShelfContent()
        {
            // Null-conditional reads clear all three shelf fields when no shelf is chosen.
            ShelfCode = currentItemShelf?.ShelfCode;
            ShelfDescription = currentItemShelf?.Description;
            ShelfQuantity = currentItemShelf?.Quantity != null ? $"{currentItemShelf.Quantity.ConvertDecimalToString()} бр" : null;

            OnPropertyChanged(nameof(IsConfirmedShelf));
        }

        private void UpdatePrevNextBtnState()
        {
            OnPropertyChanged(nameof(IsVisiblePrevNextButtons));

            // Arrow state is derived from the current line's position, found by Item Id.
            var currentItemPosition = documentLines.Lines.FindIndex(a => a.Item.Id == currentDocumentLine.Item.Id);

            // With fewer than two lines both arrows are disabled, and ItemsCount keeps its
            // previous text.
            if (documentLines.Lines.Count < 2)
            {
                IsEnabledBtnArrowPrevious = false;
                IsEnabledBtnArrowNext = false;
                return;
            }

            // Example: the 2nd of 5 lines gives "2/5" with both arrows enabled; the 1st disables
            // previous and the 5th disables next.
            ItemsCount = $"{currentItemPosition + 1}/{documentLines.Lines.Count}";

            IsEnabledBtnArrowPrevious = currentItemPosition != 0;
            IsEnabledBtnArrowNext = currentItemPosition != documentLines.Lines.Count - 1;
        }

        #endregion

        #region Request

        private async Task<GetDocumentLinesResultModel> GetDocumentLines(DocumentLinesForCheckTypes.SaleTypes saleTypes, string searchString, int pageSize, int page = 1)
        {
            // Builds the line query for this document. IsCombinedCheck is 1 unless CombinedNo is
            // "0", CheckType is 1 only for collection checks, and page defaults to the first.
            var documentLineResult = await documentService.GetDocumentLines(
                    new GetDocumentLinesRequestModel()
                    {
                        BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                        User_Id = localUser.Id,
                        Document_Id = documentHeader.Id,
                        Type = (int)saleTypes,
                        SearchString = searchString,
                        IsSale = 1,
                        IsCombinedCheck = (documentHeader.CombinedNo != "0") ? 1 : 0,
                        CheckType = (documentForCheckType == Services.Models.Documents.Enums.DocumentForCheckTypes.Collection) ? 1 : 0,
                        ExpiryDate = DateTime.Now,
                        SerialNo = null,
                        PartNo = null,
                        Page = page,
                        PageSize = pageSize
                    });

            return documentLineResult;
        }

        #endregion

        private string FillingShelfNotFoundMsg()
        {
            // Builds the not-found text from the item Id, adding the part number clause only when
            // PartNo is not blank.
            StringBuilder sb = new StringBuilder();
            sb.Append($"Не са намерени рафтове съдържащи артикул {currentDocumentLine.Item.Id}");

            if (!string.IsNullOrWhiteSpace(currentDocumentLine.PartNo))
            {
                sb.Append($" с партида номер {currentDocumentLine.PartNo}");
            }

            return sb.ToString();
        }

        #region UsePackages

        public bool UsePackages()
        {
            // Boxes apply only when the local box check mode is CheckBoxes, the document is not
            // combined (CombinedNo is "0"), and the check type is Sale, CreditPurchase or
            // TransferSend.
            return (AWMSData.LocalData.BoxesTypeCheck == Services.Models.Documents.Boxes.BoxesTypeCheck.CheckBoxes) &&
                  (documentHeader.CombinedNo == "0") &&
                  ((documentForCheckType == Services.Models.Documents.Enums.DocumentForCheckTypes.Sale) ||
                  (documentForCheckType == Services.Models.Documents.Enums.DocumentForCheckTypes.CreditPurchase) ||
                  (documentForCheckType == Services.Models.Documents.Enums.DocumentForCheckTypes.TransferSend));
        }

        #endregion

        #endregion

        #endregion
    }
}

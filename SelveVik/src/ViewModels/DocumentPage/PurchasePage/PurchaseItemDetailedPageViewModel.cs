/*
 * View model for the detail page of one purchase document line: it shows the item, its shelf and
 * its quantities, and posts checked quantities through documentService. Scanned codes enter
 * through ScannerBarcodeOperations. With shelves in use, codes starting with '#' go to
 * ShelfOperations, which confirms a shelf into currentItemShelf; other codes go to ItemOperations,
 * which either marks quantity on the current line or switches to another line. After a post or a
 * switch, UpdateDocumentLinesAndShelf reloads the line from the server, refreshes or resets the
 * shelf and calls UpdateContent, which fills the bound properties; the page is popped when the
 * line is gone or fully checked. IsBusy keeps the scanner, mark and arrow paths from overlapping.
 */
using Acr.UserDialogs;
using SelveVik.Helpers;
using SelveVik.Managers.PageOperations;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Models.Pictures.ResultModels;
using SelveVik.ViewModels.DocumentPage.Base;
using SelveVik.Views.Documents.BasePage;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage.PurchasePage
{
    /// <summary>
    /// useShelfs, documentHeader, documentService, localUser and documentLines are inherited
    /// members that every server call and visibility rule here reads.
    /// </summary>
    public class PurchaseItemDetailedPageViewModel : BaseItemDetailedPageViewModel
    {
        /// <summary>
        /// Replaced after each reload by the server's line with the same Id. It can become null
        /// there, and in that case the page is popped before anything else reads it.
        /// </summary>
        private DocumentLine currentDocumentLine;
        /// <summary>
        /// The receiver allocation on display, or null when the line has none. UpdateContent
        /// re-finds it by DocumentForCheckSubDetailId after each reload. That id is also posted as
        /// LineDetail_Id.
        /// </summary>
        private AllocateOfReceivedGoods currentAllocateOfReceivedGoods;
        /// <summary>
        /// Starts as an empty Shelf whose Id is null, which shows the "no shelf" message.
        /// IsConfirmed becomes true only in ShelfOperations and is carried over when the shelf is
        /// re-fetched.
        /// </summary>
        private Shelf currentItemShelf = new Shelf();

        private string itemId;
        private string description;
        private string description2;
        private string partNo;
        private string producerName;
        private string catalogNo;
        private string itemLastShelfNo;
        private string documentQuantityFormatted;
        private string receiverNameFormatted;
        private string neededQuantityFormatted;
        private string collectedQuantityFormatted;

        private string shelfCode;
        private string shelfDescription;
        private string shelfQuantity;
        private string markQuantity;
        private string itemsCount;
        /// <summary>
        /// These two flags also act as the CanExecute of the arrow commands.
        /// </summary>
        private bool isEnabledBtnArrowNext;
        private bool isEnabledBtnArrowPrevious;

        /// <summary>
        /// Starts on the line's first allocation, if there is one. Commands are created before
        /// UpdateContent so that the arrow-flag setters can already refresh them.
        /// </summary>
        public PurchaseItemDetailedPageViewModel(INavigation navigation, DocumentForCheckTypes documentForCheckType, Document documentHeader, GetDocumentLinesResultModel documentLines, DocumentLine currentDocumentLine, GetItemShelfLocationResultModel itemShelfLocations, string currentShelfCodeCollection)
            : base(navigation, documentForCheckType, documentHeader, documentLines, currentDocumentLine, itemShelfLocations, currentShelfCodeCollection)
        {
            Navigation = navigation;
            this.currentDocumentLine = currentDocumentLine;
            currentAllocateOfReceivedGoods = this.currentDocumentLine.AllocateOfReceivedGoodsToCustomers.FirstOrDefault();

            // The lambdas read this.currentDocumentLine when they run, so they follow the line
            // after ItemOperations switches to another one.
            MarkQuantityCommand = new Command(async () => await MarkQuantity(), () => true);
            AddCheckForPrintCommand = new Command(async () => await AddCheckForPrint(this.currentDocumentLine.Item.Id, this.documentForCheckType), () => true);
            InsertBarcodeCommand = new Command(async () => await InsertBarcode(this.documentHeader.BusinessGroup_Id, this.currentDocumentLine.Item.Id), () => true);
            BtnArrowNextCommand = new Command(async () => await PreviousNextOperations("BtnArrowNext"), () => IsEnabledBtnArrowNext);
            BtnArrowPreviousCommand = new Command(async () => await PreviousNextOperations("BtnArrowPrevious"), () => IsEnabledBtnArrowPrevious);
            ShelfMovementCommand = new Command(async () => await OpenShelfMovements(localBusinessGroup.Id, this.currentDocumentLine.Item.Id), () => true);

            // A zero document quantity marks an item that is not on the document. The page warns
            // but still opens.
            if (this.currentDocumentLine.DocumentQuantity == 0)
            {
                ShowMessageForItemNotFoundInDocument();
            }

            UpdateContent();

            // These visibility properties may not be raised by UpdateContent when the values stay
            // null, so they are raised once here.
            OnPropertyChanged("IsVisibleShelfs");
            OnPropertyChanged("IsVisibleDescription2");
            OnPropertyChanged("IsVisiblePartNo");
        }

        #region Properties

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

        /// <summary>
        /// IsVisibleDescription2 is computed from this value, so it is raised after every set.
        /// </summary>
        public string Description2
        {
            get => description2;
            set
            {
                SetProperty(ref description2, value);

                OnPropertyChanged("IsVisibleDescription2");
            }
        }

        public string PartNo
        {
            get => partNo;
            set
            {
                SetProperty(ref partNo, value);

                OnPropertyChanged("IsVisiblePartNo");
            }
        }

        public string ProducerName
        {
            get => producerName;
            set
            {
                SetProperty(ref producerName, value);

                OnPropertyChanged("IsVisibleProducerName");
            }
        }

        public string CatalogNo
        {
            get => catalogNo;
            set
            {
                SetProperty(ref catalogNo, value);

                OnPropertyChanged("IsVisibleCatalogNo");
            }
        }

        public string ItemLastShelfNo
        {
            get => itemLastShelfNo;

            set => SetProperty(ref itemLastShelfNo, value);
        }

        public string DocumentQuantityFormatted
        {
            get => documentQuantityFormatted;
            set => SetProperty(ref documentQuantityFormatted, value);
        }

        public string ReceiverNameFormatted
        {
            get => receiverNameFormatted;
            set => SetProperty(ref receiverNameFormatted, value);
        }

        public string NeededQuantityFormatted
        {
            get => neededQuantityFormatted;
            set => SetProperty(ref neededQuantityFormatted, value);
        }

        public string CollectedQuantityFormatted
        {
            get => collectedQuantityFormatted;
            set => SetProperty(ref collectedQuantityFormatted, value);
        }

        /// <summary>
        /// The raised properties are computed from currentItemShelf, not from this string, so
        /// UpdateShelfContent must assign currentItemShelf before it sets ShelfCode.
        /// </summary>
        public string ShelfCode
        {
            get => shelfCode;
            set
            {
                SetProperty(ref shelfCode, value);

                OnPropertyChanged("IsVisibleShelfControls");
                OnPropertyChanged("IsVisibleShelfNotFoundMsg");
                OnPropertyChanged("IsVisibleItemLastShelfNo");
                OnPropertyChanged("ShelfNotFoundMsg");
            }
        }

        public string ShelfDescription
        {
            get => shelfDescription;
            set
            {
                SetProperty(ref shelfDescription, value);
            }
        }

        public string ShelfQuantity
        {
            get => shelfQuantity;
            set
            {
                SetProperty(ref shelfQuantity, value);
            }
        }

        /// <summary>
        /// A value containing '^' is dropped and the previous text stays, so a caret-prefixed code
        /// cannot become the quantity.
        /// </summary>
        public string MarkedQuantity
        {
            get => markQuantity;
            set
            {
                if (value.Contains("^"))
                    return;

                SetProperty(ref markQuantity, value);
            }
        }

        public string ItemsCount
        {
            get => itemsCount;
            set
            {
                SetProperty(ref itemsCount, value);
            }
        }

        /// <summary>
        /// ChangeCanExecute makes the arrow button follow the flag. The null-conditional covers a
        /// set made before the command exists.
        /// </summary>
        public bool IsEnabledBtnArrowNext
        {
            get => isEnabledBtnArrowNext;
            set
            {
                SetProperty(ref isEnabledBtnArrowNext, value);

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

        public bool IsVisibleDescription2 { get => !string.IsNullOrWhiteSpace(Description2); }

        public bool IsVisiblePartNo { get => !string.IsNullOrWhiteSpace(PartNo); }

        public bool IsVisibleProducerName { get => !string.IsNullOrWhiteSpace(ProducerName); }

        public bool IsVisibleCatalogNo { get => !string.IsNullOrWhiteSpace(CatalogNo); }

        /// <summary>
        /// True for the empty starting Shelf and for any shelf object that has no Id.
        /// </summary>
        public bool IsVisibleShelfNotFoundMsg { get => currentItemShelf.Id == null; }

        public bool IsVisibleItemLastShelfNo { get => currentItemShelf.Id == null && !string.IsNullOrWhiteSpace(currentDocumentLine.Item.ItemLastShelfNo); }

        public bool IsVisibleShelfControls { get => currentItemShelf.Id != null; }

        public bool IsVisibleBtnAllShelfs { get => false; }

        public bool IsVisibleShelfs { get => useShelfs; }

        /// <summary>
        /// With shelves and an allocation both present, neither grid shows; MarkQuantity rejects
        /// that combination as well.
        /// </summary>
        public bool IsVisibleGridQuantities { get => currentAllocateOfReceivedGoods == null; }

        public bool IsVisibleGridAllocateReceivedQuantities { get => currentAllocateOfReceivedGoods != null && !useShelfs; }

        /// <summary>
        /// Items with ItemTracking have no quantity entry; MarkQuantity sends them to the serial
        /// numbers page instead.
        /// </summary>
        public bool IsVisibleEntryMarkQty { get => !currentDocumentLine.Item.ItemTracking; }

        public bool IsConfirmedShelf { get => IsVisibleShelfControls && currentItemShelf != null && currentItemShelf.IsConfirmed; }



        public string ShelfNotFoundMsg
        {
            get
            {
                return "Не сте маркирали рафт";
            }
        }

        public string BtnMarkQtyMsg
        {
            get
            {
                if (currentDocumentLine.Item.ItemTracking)
                    return "Серийни номера";

                return "Маркирай";
            }
        }

        /// <summary>
        /// The arrows appear only when there are at least two allocations to cycle through.
        /// </summary>
        public bool IsVisiblePrevNextButtons
        {
            get => currentAllocateOfReceivedGoods != null && currentDocumentLine.AllocateOfReceivedGoodsToCustomers.Count > 1;
        }

        /// <summary>
        /// A picture Url is preferred, then Base64 content, then the bundled placeholder file.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                if (currentDocumentLine == null || currentDocumentLine.PictureInfo == null || currentDocumentLine.PictureInfo.Url == null)
                {
                    if (currentDocumentLine == null || currentDocumentLine.PictureInfo == null || currentDocumentLine.PictureInfo.Base64String == null)
                        return ImageSource.FromFile("ImgNotFound55x55.png");
                    else
                        return ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(currentDocumentLine.PictureInfo.Base64String)));
                }
                else
                {
                    return new UriImageSource { Uri = new Uri(currentDocumentLine.PictureInfo.Url) };
                }
            }
        }

        #endregion

        /// <summary>
        /// Warns when the item's OrderMultiple is above 1, meaning one box can hold more than one
        /// piece.
        /// </summary>
        public async Task CheckOrderMultiple()
        {
            if (currentDocumentLine.Item.OrderMultiple > 1)
            {
                await ShowAlertAsync("В кутията може да има повече от 1 бройка.", "Внимание!", "Продължи");
            }
        }

        /// <summary>
        /// Asks the server only when the line has neither a Url nor Base64 content, and keeps the
        /// first picture returned, or null if none came back. ImageSource is raised every time,
        /// including when no fetch was made.
        /// </summary>
        public async Task LoadImage()
        {
            if (currentDocumentLine != null)
            {
                if (currentDocumentLine.PictureInfo == null || (currentDocumentLine.PictureInfo.Url == null && currentDocumentLine.PictureInfo.Base64String == null))
                {
                    GetPictureInfoResultModel pictures = await GetItemPicture(currentDocumentLine.Item.Id, documentHeader.BusinessGroup_Id);

                    currentDocumentLine.PictureInfo = pictures.Pictures.FirstOrDefault();
                }
            }

            OnPropertyChanged("ImageSource");
        }

        #region Методи

        /// <summary>
        /// Returns 0 for "^" followed by at least one character and 1 otherwise. For example,
        /// "^123" gives 0, while "123" and a lone "^" give 1. The value goes to the server as the
        /// Type of the line search.
        /// </summary>
        private int ReturnSearchType(string searchText)
        {
            bool forceSearchByArticleOrBarcode = false;

            if (searchText.StartsWith("^") && searchText.Length > 1)
            {
                forceSearchByArticleOrBarcode = true;
            }

            int searchType = 0;
            if (forceSearchByArticleOrBarcode)
            {
                searchType = 0;
            }
            else
            {
                searchType = 1;
            }

            return searchType;
        }

        /// <summary>
        /// Entry point for scanned codes. A scan that arrives while another operation is busy is
        /// dropped.
        /// </summary>
        public async Task ScannerBarcodeOperations(string barcode)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                ShowLoading(SharedResources.PleaseWait);

                var type = ReturnSearchType(barcode);

                // After the type is decided, the caret and surrounding spaces are removed, so
                // "^#A1 " becomes "#A1" and takes the shelf path.
                var trimmedBarcode = barcode.TrimStart('^').Trim();

                if (useShelfs && trimmedBarcode.StartsWith("#"))
                {
                    await ShelfOperations(trimmedBarcode);

                    IsBusy = false;
                    return;
                }

                // IsBusy is cleared before ItemOperations because MarkQuantity, which that path
                // can reach, returns early while IsBusy is set.
                IsBusy = false;

                await ItemOperations(trimmedBarcode, type);

            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Продължи");
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds the line query from the header and current user. IsCombinedCheck is 0 only when
        /// CombinedNo is "0". Type and IsSale come from the callers: ItemOperations sends the scan
        /// type with IsSale 0, and UpdateDocumentLinesAndShelf sends 2/0 or 4/1.
        /// </summary>
        private async Task<GetDocumentLinesResultModel> GetDocumentLines(int type, int isSale, string searchString, int page = 1)
        {
            return await documentService.GetDocumentLines(new GetDocumentLinesRequestModel
            {
                DocumentForCheckType = (DocumentForCheckTypes)documentHeader.DocumentType,
                BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                User_Id = localUser.Id,
                Document_Id = documentHeader.Id,
                Type = type,
                SearchString = searchString,
                IsSale = isSale,
                IsCombinedCheck = documentHeader.CombinedNo == "0" ? 0 : 1,
                CheckType = 0,
                ExpiryDate = DateTime.Now,
                SerialNo = null,
                PartNo = null,
                Page = page,
                PageSize = pageSizeForList
            });
        }
        /// <summary>
        /// An empty code does nothing. No matching line raises an error, one line is handled at
        /// once, and several lines open an action sheet labelled with item Ids. Errors are shown
        /// here and do not reach ScannerBarcodeOperations.
        /// </summary>
        private async Task ItemOperations(string itemBarCode, int type)
        {
            try
            {
                if (!string.IsNullOrEmpty(itemBarCode))
                {
                    GetDocumentLinesResultModel lines = await GetDocumentLines(type, 0, itemBarCode);

                    // Code 1 is treated as success throughout this class; any other code turns the
                    // server message into an error.
                    if (lines.Code != 1)
                        throw new Exception(lines.Message);

                    if (lines.Lines.Count == 0)
                        throw new Exception("Не е намерен артикул с баркод № " + itemBarCode);
                    else if (lines.Lines.Count == 1)
                        await MarkQuantityOrOpenNewItem(lines.Lines.First(), itemBarCode);
                    else
                    {
                        ActionSheetConfig actionSheetConfig = new ActionSheetConfig();

                        List<ActionSheetOption> options = new List<ActionSheetOption>();

                        // Each option captures its own line, because the foreach variable is
                        // scoped per iteration. The action sheet is shown without waiting, so
                        // each option shows its own errors; this try block does not see them.
                        foreach (DocumentLine line in lines.Lines)
                        {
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
                        }

                        actionSheetConfig.Options = options;

                        actionSheetConfig.SetCancel("Отказ");
                        actionSheetConfig.SetTitle("Избери артикул");

                        UserDialogs.Instance.ActionSheet(actionSheetConfig);
                    }
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Продължи");
            }
        }

        /// <summary>
        /// Scanning the line already on screen, with the same Id and item Id, marks quantity and
        /// passes the code along, so the post has Scanned = 1. Any other line replaces the current
        /// one. The reload then clears the shelf and runs in scan mode: it warns when the item is
        /// not on the document and does not pop on a fully checked line.
        /// </summary>
        private async Task MarkQuantityOrOpenNewItem(DocumentLine newDocumentLine, string itemBarCode)
        {
            if (currentDocumentLine.Id == newDocumentLine.Id && currentDocumentLine.Item.Id == newDocumentLine.Item.Id)
            {
                await MarkQuantity(itemBarCode);
            }
            else
            {
                currentDocumentLine = newDocumentLine;

                await UpdateDocumentLinesAndShelf(true, true);
                await LoadImage();
            }
        }

        /// <summary>
        /// A shelf is accepted only if the server call succeeds, the shelf exists, it is not a
        /// cart, and it is not the same shelf already confirmed. Each failed check raises its own
        /// error, which is shown as an alert.
        /// </summary>
        private async Task ShelfOperations(string shelfBarCode)
        {
            try
            {

                GetShelfResultModel Shelf = await documentService.GetShelf(new GetShelfRequestModel
                {
                    BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                    User_Id = localUser.Id,
                    ShelfCode = shelfBarCode,
                    ItemId = currentDocumentLine.Item.Id,
                    Type = 0,
                });

                if (Shelf.Code != 1)
                    throw new Exception("Грешка с взимане на рафтовете! " + Shelf.Message);

                if (Shelf.Shelf == null || Shelf.Shelf.Id == null)
                    throw new Exception("Не е намерен рафт с номер " + shelfBarCode + " в обект " + documentHeader.BusinessGroup_Id + "!");

                if (Shelf.Shelf.IsCart)
                    throw new Exception("Рафт " + shelfBarCode + " е количка. Не може да доставяте артикули в него.!");

                if (currentItemShelf.IsConfirmed && currentItemShelf.ShelfCode == shelfBarCode)
                    throw new Exception("Рафт " + shelfBarCode + " вече е маркиран !");

                // The server's shelf object becomes the current shelf and is confirmed. For
                // untracked items the page is then told to move focus to the quantity entry.
                currentItemShelf = Shelf.Shelf;
                currentItemShelf.IsConfirmed = true;

                if (!currentDocumentLine.Item.ItemTracking)
                    MessagingCenter.Send<object>(this, "MessagingCallback_EntryMarkQtySetFocus_PurchaseItemDetailedPage");

                UpdateShelfContent();

			}
			catch (Exception ex)
			{
                await ShowAlertAsync(ex.Message, "Внимание", "Продължи");
            }
        }

        /// <summary>
        /// Moves to the neighbouring allocation with wrap-around. For example, with 3 allocations
        /// at index 0, next is 1 and previous is (0 - 1 + 3) % 3 = 2. The arrow flags disable the
        /// ends, so the UI normally does not wrap.
        /// </summary>
        private async Task PreviousNextOperations(string param)
        {
            try
            {
                if (IsBusy)
                    return;

                IsBusy = true;

                ShowLoading(SharedResources.PleaseWait);

                int selectedIndex = currentDocumentLine.AllocateOfReceivedGoodsToCustomers.FindIndex(a => a.DocumentForCheckSubDetailId == currentAllocateOfReceivedGoods.DocumentForCheckSubDetailId);

                AllocateOfReceivedGoods nextAllocateOfReceivedGoods = currentDocumentLine.AllocateOfReceivedGoodsToCustomers[(selectedIndex + 1) % currentDocumentLine.AllocateOfReceivedGoodsToCustomers.Count];
                AllocateOfReceivedGoods previousAllocateOfReceivedGoods = currentDocumentLine.AllocateOfReceivedGoodsToCustomers[(selectedIndex - 1 + currentDocumentLine.AllocateOfReceivedGoodsToCustomers.Count) % currentDocumentLine.AllocateOfReceivedGoodsToCustomers.Count];

                // Any value other than "BtnArrowPrevious" moves forward.
                currentAllocateOfReceivedGoods = param == "BtnArrowPrevious" ? previousAllocateOfReceivedGoods : nextAllocateOfReceivedGoods;

				await UpdateDocumentLinesAndShelf();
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
                // The picture is reloaded in finally, so it is refreshed even when the move fails.
                await LoadImage();
            }
		}

        /// <summary>
        /// Validation runs before IsBusy is taken. markStarted records whether this call took the
        /// busy flag and loading indicator, so finally releases only what this call set. A call
        /// that returns because another is busy does not clear that call's flag.
        /// </summary>
        public async Task MarkQuantity(string barcodeFromScanner = null)
        {
            bool markStarted = false;
            try
            {
                // Allocation to receivers and shelves cannot be used together, so posting is
                // refused.
                if (currentAllocateOfReceivedGoods != null && useShelfs)
                    throw new ArgumentException("Функциалността за предварително събиране не може да бъде използвана с рафтове!");

                if (useShelfs)
                {
                    if (currentItemShelf == null || !currentItemShelf.IsConfirmed)
                        throw new Exception("Не сте маркирали рафт, на който ще качите артикула!");
                }

                // Tracked items without an allocation go to the serial numbers page. The loading
                // indicator a caller such as ScannerBarcodeOperations may have shown is hidden
                // first.
                if (currentDocumentLine.Item.ItemTracking && currentAllocateOfReceivedGoods == null)
                {
                    HideLoading();

                    await OpenItemSerialNumbersPage();

                    return;
                }

                if (IsBusy)
                    return;

                IsBusy = true;
                markStarted = true;

                ShowLoading(SharedResources.PleaseWait);

                decimal parsed;
                // A null or unparsable entry gives the "no quantity" error. NumberStyles.Number
                // allows a leading sign, so "-1" passes, and only zero is rejected below.
                if (!decimal.TryParse(MarkedQuantity?.Replace('.', ','), NumberStyles.Number, new CultureInfo("bg-BG"), out parsed))
                    throw new Exception("Не сте въвели количество!");

                if (parsed == 0)
                    throw new Exception("Количеството трябва да е различно от 0!");


                // TryParse above and the value sent both parse with bg-BG after turning '.' into
                // ','. This way "2.5" and "2,5" both post as 2.5
                // whatever the device culture is.
                decimal quantity = Convert.ToDecimal(MarkedQuantity.Replace('.', ','), new CultureInfo("bg-BG"));

                // Scanned is 1 only when a scanned code was passed in. ShelfCode is sent only when
                // shelves are in use, and LineDetail_Id only when an allocation is on display.
                BaseResultModel publishCheckedQtyResult = await documentService.PublishCheckedQty(new PublishCheckedQtyRequestModel
                {
                    BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                    User_Id = localUser.Id,
                    DocumentForCheckId = documentHeader.Id,
                    Scanned = (byte)(string.IsNullOrWhiteSpace(barcodeFromScanner) ? 0 : 1),
                    Barcode = barcodeFromScanner,
                    ShelfCode = useShelfs ? currentItemShelf?.ShelfCode : null,
                    ItemId = currentDocumentLine.Item.Id,
                    Quantity = quantity,
                    CheckType = 0,
                    TmpShelf_Code = null,
                    LineDetail_Id = currentAllocateOfReceivedGoods != null ? currentAllocateOfReceivedGoods.DocumentForCheckSubDetailId : null,
                    PrinterNo = printerNumber,
                    SerialNo = null,
                    PartNo = currentDocumentLine.PartNo,

                });

                if (publishCheckedQtyResult.Code != 1)
                    throw new Exception(publishCheckedQtyResult.Message);

                // The reload can pop the page if this post made the line fully checked.
                await UpdateDocumentLinesAndShelf();

            }
            catch (Exception ex)
            {
                // The null-coalescing keeps the alert text non-null.
                await ShowAlertAsync((ex.Message) ?? "", "Грешка", "Ok");
            }
            finally
            {
                if (markStarted)
                {
                    HideLoading();
                    IsBusy = false;
                }
                await LoadImage();
            }
        }

        /// <summary>
        /// Loads the serial numbers for this item on the document, opens the serial numbers page
        /// and waits for its result. The reload in finally runs even after an error. It refreshes
        /// the counts and pops this page if the line is now complete.
        /// </summary>
        private async Task OpenItemSerialNumbersPage()
        {
            try
            {
                GetSerialNumbersResultModel documentSerialNumbersList = await documentService.GetSerialNumbers(new GetSerialNumbersRequestModel
                {
                    BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                    User_Id = localUser.Id,
                    DocumentForCheckId = documentHeader.Id,
                    ItemId = currentDocumentLine.Item.Id,
                    SerialNumbersSearchType = SerialNumbersSearchTypes.ByItemId
                });

                if (documentSerialNumbersList.Code != 1)
                    throw new Exception(documentSerialNumbersList.Message);

                BaseItemSerialNumbersPage newPage = CreatePage.CreateContentPage(40120, documentForCheckType, documentHeader, currentDocumentLine, documentSerialNumbersList, currentItemShelf, null) as BaseItemSerialNumbersPage;

                await Navigation.PushAsync(newPage);

                await newPage.ReturnBaseSerialNumbersPageResult();
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Излез");
            }
            finally
            {
                await UpdateDocumentLinesAndShelf();
                await LoadImage();
            }
        }

        /// <summary>
        /// clearCurrentItemShelf drops the shelf instead of re-fetching it. itemScanned enables the
        /// "not in document" warning and stops the page from popping on a fully checked line.
        /// </summary>
        private async Task UpdateDocumentLinesAndShelf(bool clearCurrentItemShelf = false, bool itemScanned = false)
        {

            // A line with no Id and zero document quantity is an item not found on the document,
            // and it is queried with a different Type and IsSale.
            if (currentDocumentLine.Id == null && currentDocumentLine.DocumentQuantity == 0)
            {
                documentLines = await GetDocumentLines(2, 0, currentDocumentLine.Item.Id);
            }
            else
            {
                documentLines = await GetDocumentLines(4, 1, currentDocumentLine.Item.Id);
            }

            if (documentLines.Code != 1)
                throw new Exception(documentLines.Message);


            // The line is matched by Id in the fresh results; when no line matches, it becomes
            // null.
            currentDocumentLine = documentLines.Lines.Where(l => l.Id == currentDocumentLine.Id).FirstOrDefault();



            if (itemScanned && currentDocumentLine != null && currentDocumentLine.DocumentQuantity == 0)
            {
                ShowMessageForItemNotFoundInDocument();
            }

            // For example, after marking, DocumentQuantity 10 and Quantity 10 pop the page. Right
            // after a scan the same line stays open.
            if (currentDocumentLine == null || (!itemScanned && currentDocumentLine.DocumentQuantity == currentDocumentLine.Quantity))
            {
                await Navigation.PopAsync(true);
                return;
            }

            if (currentDocumentLine != null)
            {
                // The shelf is re-fetched by its code to refresh its data. The new object replaces
                // the old one, so IsConfirmed is copied over by hand.
                if (useShelfs && !clearCurrentItemShelf)
                {
                    GetShelfResultModel Shelf = await documentService.GetShelf(new GetShelfRequestModel
                    {
                        BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                        User_Id = localUser.Id,
                        ShelfCode = currentItemShelf.ShelfCode,
                        ItemId = currentDocumentLine.Item.Id,
                        Type = 0,
                    });

                    if (Shelf.Code != 1)
                        throw new Exception("Грешка с взимане на рафтовете! " + Shelf.Message);

                    var isConfirmedShelf = currentItemShelf.IsConfirmed;

                    currentItemShelf = Shelf.Shelf;
                    currentItemShelf.IsConfirmed = isConfirmedShelf;
                }
                else
                {
                    // An unconfirmed empty shelf means that, with shelves in use, a shelf must be
                    // scanned again after switching items.
                    currentItemShelf = new Shelf();
                }

                UpdateContent();
            }
            else
            {
                await Navigation.PopAsync(true);
            }
        }

        /// <summary>
        /// Fills every bound property from currentDocumentLine. Exceptions become a synchronous
        /// alert rather than propagating to the caller.
        /// </summary>
        private void UpdateContent()
        {
            try
            {
                ItemId = currentDocumentLine.Item.Id;
                Description = currentDocumentLine.Item.Description;
                Description2 = currentDocumentLine.Item.Description2;
                PartNo = !string.IsNullOrWhiteSpace(currentDocumentLine.PartNo) ? "партида: " + currentDocumentLine.PartNo : null;
                ProducerName = !string.IsNullOrWhiteSpace(currentDocumentLine.Item.ProducerName) ? "производител: " + currentDocumentLine.Item.ProducerName : null;
                CatalogNo = !string.IsNullOrWhiteSpace(currentDocumentLine.Item.CatalogNo) ? "каталог №: " + currentDocumentLine.Item.CatalogNo : null;

				// The quantity entry is prefilled either with the full document quantity or with
				// 1, depending on a local setting.
				if (AWMSData.LocalData.FillQtyFromDocCheck)
				{
					MarkedQuantity = StringHelper.ConvertDecimalToString(currentDocumentLine.DocumentQuantity);
				}
				else
				{
					MarkedQuantity = "1";
				}

				// The allocation on display is re-found by id in the reloaded line. If it is gone,
				// the first allocation is used, when the line has any.
				currentAllocateOfReceivedGoods = currentDocumentLine.AllocateOfReceivedGoodsToCustomers.Where(a => a.DocumentForCheckSubDetailId == currentAllocateOfReceivedGoods?.DocumentForCheckSubDetailId).FirstOrDefault();

				if (currentDocumentLine.AllocateOfReceivedGoodsToCustomers.Count > 0 && currentAllocateOfReceivedGoods == null)
				{
					currentAllocateOfReceivedGoods = currentDocumentLine.AllocateOfReceivedGoodsToCustomers.FirstOrDefault();
				}

				if (!useShelfs && currentAllocateOfReceivedGoods != null)
				{
					ReceiverNameFormatted = "Получател: " + currentAllocateOfReceivedGoods.ReceiverName;
					NeededQuantityFormatted = StringHelper.ConvertDecimalToString(currentAllocateOfReceivedGoods.NeededQuantity) + " бр";
					CollectedQuantityFormatted = StringHelper.ConvertDecimalToString(currentAllocateOfReceivedGoods.CollectedQuantity) + " бр";
					// Here the document quantity shown is needed plus collected: 3 needed and 2
					// collected show 5.
					DocumentQuantityFormatted = StringHelper.ConvertDecimalToString(currentAllocateOfReceivedGoods.NeededQuantity + currentAllocateOfReceivedGoods.CollectedQuantity) + " бр";

					UpdatePrevNextBtnState();
				}
				else
				{
					DocumentQuantityFormatted = StringHelper.ConvertDecimalToString(currentDocumentLine.DocumentQuantity) + " бр";
					CollectedQuantityFormatted = StringHelper.ConvertDecimalToString(currentDocumentLine.Quantity) + " бр";

					if (useShelfs)
					{
						UpdateShelfContent();
					}
					else
					{
						// Without shelves, the page is told to focus the quantity entry. With
						// shelves, focus is moved only after a shelf is confirmed in
						// ShelfOperations.
						MessagingCenter.Send<object>(this, "MessagingCallback_EntryMarkQtySetFocus_PurchaseItemDetailedPage");
					}
					OnPropertyChanged("IsVisibleEntryMarkQty");
					OnPropertyChanged("BtnMarkQtyMsg");
				}

				OnPropertyChanged("IsVisibleGridQuantities");
				OnPropertyChanged("IsVisibleGridAllocateReceivedQuantities");
			}
			catch (Exception ex)
            {
                ShowAlert((ex.Message) ?? "", "Грешка", "Ok");
            }
        }

        /// <summary>
        /// Copies the shelf into the bound strings; ShelfQuantity stays null when the shelf has no
        /// quantity. The last-shelf text is always rebuilt but shows only when no shelf is set.
        /// </summary>
        private void UpdateShelfContent()
        {
            ShelfCode = currentItemShelf?.ShelfCode;
            ShelfDescription = currentItemShelf?.Description;
            ShelfQuantity = currentItemShelf?.Quantity != null ? StringHelper.ConvertDecimalToString(currentItemShelf.Quantity) + $" {SharedResources.PC}" : null;

            ItemLastShelfNo = $"{SharedResources.Last_Shelf_No} " + currentDocumentLine.Item.ItemLastShelfNo;

            OnPropertyChanged("IsConfirmedShelf");
        }

        /// <summary>
        /// For example, with 3 allocations and the current one at index 2, ItemsCount becomes
        /// "3/3", previous is enabled and next is disabled. With fewer than two allocations both
        /// arrows are disabled and ItemsCount is left as it was, and the arrows are hidden anyway.
        /// </summary>
        private void UpdatePrevNextBtnState()
        {
            OnPropertyChanged("IsVisiblePrevNextButtons");

            int currentItem = currentDocumentLine.AllocateOfReceivedGoodsToCustomers.FindIndex(a => a.DocumentForCheckSubDetailId == currentAllocateOfReceivedGoods.DocumentForCheckSubDetailId);

            if (currentDocumentLine.AllocateOfReceivedGoodsToCustomers.Count < 2)
            {
                IsEnabledBtnArrowPrevious = false;
                IsEnabledBtnArrowNext = false;
            }
            else
            {
                ItemsCount = $"{currentItem + 1}/{currentDocumentLine.AllocateOfReceivedGoodsToCustomers.Count}";
                IsEnabledBtnArrowPrevious = (currentItem == 0) ? false : true;
                IsEnabledBtnArrowNext = currentItem == currentDocumentLine.AllocateOfReceivedGoodsToCustomers.Count - 1 ? false : true;
            }
        }

        /// <summary>
        /// Shown without awaiting, so the caller goes on while the alert is open.
        /// </summary>
        private void ShowMessageForItemNotFoundInDocument()
        {
            ShowAlert("Артикул с №" + currentDocumentLine.Item.Id + " не присъства в документа.", "Внимание!", "Продължи");
        }
        #endregion
    }
}

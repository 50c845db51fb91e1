/*
 * Drives the screen for one item inside a revision: it shows the item's descriptions, its stock
 * and marked quantities, its picture and, when shelves are used, the shelf confirmed by a scan.
 * Scanned codes enter through ScannerBarcodeOperations. Codes starting with "#" go to the shelf
 * lookup when shelves are used, and all others to an item search within the revision. A match for
 * the shown item marks a quantity, while a different item replaces the shown one. MarkQuantity
 * checks the shelf, parses the entered quantity, asks for a serial number for tracked items, posts
 * a revision line and closes the page. The fields currentItemForRevision and currentItemShelf are
 * the shared state, and UpdateContent and UpdateShelfContent copy them into the bound properties.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Linq;
using System.Globalization;
using SelveVik.Services;
using SelveVik.Services.Models.Revisions;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Helpers;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Revisions.ResultModels;
using SelveVik.Services.Models.Revisions.RequestModels;
using SelveVik.Services.Models.Revisions.Enums;
using SelveVik.Resources.Resx;
using SelveVik.ViewModels.Base;
using SelveVik.ViewModels.DocumentPage.Base;
using SelveVik.Views.Documents.BasePage;

namespace SelveVik.ViewModels.DocumentPage.PurchasePage
{
    /// <summary>
    /// ViewModel for RevisionItemDetailedPage.
    /// Section: Ревизии - Преглед на артикул.       
    /// </summary>
    public class RevisionItemDetailedPageViewModel : BaseItemDetailedPageViewModel
    {
        /// <summary>
        /// Backing fields for the bound properties; quantities are kept as display strings, already
        /// formatted for the view.
        /// </summary>
        private string itemId;
        private string description;
        private string description2;
        private string qtyInStockAndFreeQtyFormatted;
        private string markedQtyFormatted;
        private string shelfCode;
        private string shelfDescription;
        private string shelfQuantity;
        private string markQuantity;
        private string itemsCount;
        private bool isEnabledBtnArrowNext;
        private bool isEnabledBtnArrowPrevious;
        /// <summary>
        /// Starts as an empty Shelf whose Id is null, so the shelf controls stay hidden and the
        /// not-found message shows until a shelf scan replaces it with a confirmed shelf.
        /// </summary>
        private Shelf currentItemShelf;
        /// <summary>
        /// Read once from local settings in the constructor; it only feeds IsVisibleQty.
        /// </summary>
        private readonly bool showQtyInRevisionDetailsPage;

        public RevisionItemDetailedPageViewModel(INavigation navigation,
                                                 RevisionHeader revisionHeader,
                                                 ItemForRevision currentItemForRevision,
                                                 RevisionTypes revisionType) : base(navigation, revisionHeader, currentItemForRevision, revisionType)
        {
            // Must be set before UpdateContent runs, because UpdateShelfContent and the shelf
            // visibility flags dereference it.
            currentItemShelf = new Shelf();

            // Runs MarkQuantity with its defaults, so a tap marks the entered quantity and the
            // page pops on success.
            MarkQuantityCommand = new Command(async () => await MarkQuantity(), () => true);
            // The lambda reads this.currentItemForRevision when it executes, so after a scan
            // switches items it uses the newly shown item's id.
            InsertBarcodeCommand = new Command(async () => await InsertBarcode(this.revisionHeader.BusinessGroupId, this.currentItemForRevision.ItemId),
                                              () => true);

            showQtyInRevisionDetailsPage = AWMSData.LocalData.ShowQtyInRevisionDetailsPage;

            // Reads the itemId field at execution time, which is the ItemId currently displayed
            // after UpdateContent.
            AddCheckForPrintCommand = new Command(async () => await AddCheckForPrint(itemId, documentForCheckType), () => true);

            // Fills every bound property from the passed item; IsVisibleShelfs is then raised by
            // hand because it reads useShelfs and has no setter of its own.
            UpdateContent();
            OnPropertyChanged(nameof(IsVisibleShelfs));
        }

        #region PBs

        #region Controls

        /// <summary>
        /// ItemId; Artikuł
        /// </summary>
        public string ItemId
        {
            get => itemId;
            set => SetProperty(ref itemId, value);
        }

        /// <summary>
        /// Description:        Описание
        /// </summary>
        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        /// <summary>
        /// Description 2:      Описание 2
        /// </summary>
        public string Description2
        {
            get => description2;
            set
            {
                SetProperty(ref description2, value);
                // IsVisibleDescription2 is derived from the backing field, so it must be
                // re-announced whenever the text changes.
                OnPropertyChanged(nameof(IsVisibleDescription2));
            }
        }

        /// <summary>
        /// QtyInStock/FreeQty; Нал.к-во/Свободно
        /// </summary>
        public string QtyInStockAndFreeQtyFormatted
        {
            get => qtyInStockAndFreeQtyFormatted;
            set => SetProperty(ref qtyInStockAndFreeQtyFormatted, value);
        }

        /// <summary>
        /// MarkedQty; Марк.к-во
        /// </summary>
        public string MarkedQtyFormatted
        {
            get => markedQtyFormatted;
            set => SetProperty(ref markedQtyFormatted, value);
        }

        /// <summary>
        /// Shelf; Рафт
        /// </summary>
        public string ShelfCode
        {
            get => shelfCode;
            set
            {
                // The three notified properties depend on currentItemShelf, not on shelfCode, so
                // UpdateShelfContent assigns currentItemShelf before it sets this property.
                SetProperty(ref shelfCode, value);
                OnPropertyChanged(nameof(IsVisibleShelfControls));
                OnPropertyChanged(nameof(IsVisibleShelfNotFoundMsg));
                OnPropertyChanged(nameof(ShelfNotFoundMsg));
            }
        }

        /// <summary>
        /// ShelfDescription; Коментар
        /// </summary>
        public string ShelfDescription
        {
            get => shelfDescription;
            set => SetProperty(ref shelfDescription, value);
        }

        /// <summary>
        /// ShelfQuantity; К-во в рафта
        /// </summary>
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
                // A value containing "^" is dropped silently and the previous quantity stays; "^"
                // is the same prefix ScannerBarcodeOperations treats as a quantity-in-barcode
                // scan.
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
                // Refreshes the command's CanExecute so the arrow button follows the flag; the
                // null check covers a command that has not been created.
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
        /// Desсription 2's visibility
        /// </summary>
        public bool IsVisibleDescription2 => !String.IsNullOrEmpty(description2);

        /// <summary>
        /// Visibility config for Qty 
        /// </summary>
        public bool IsVisibleQty => showQtyInRevisionDetailsPage;

        /// <summary>
        /// Check if BL has item shelf
        /// </summary>
        public bool IsVisibleShelfControls => currentItemShelf.Id != null;

        /// <summary>
        /// Check if don't have item shelf => ShelfBC is not exsist
        /// </summary>
        public bool IsVisibleShelfNotFoundMsg => currentItemShelf.Id == null;

        /// <summary>
        /// IsVisibleBtn
        /// </summary>
        public bool IsVisibleBtnAllShelfs => false;

        /// <summary>
        /// Check if FC use shelfs
        /// </summary>
        public bool IsVisibleShelfs => useShelfs;

        /// <summary>
        /// Visibility of the mark quantity entry
        /// </summary>
        public bool IsVisibleEntryMarkQty => !currentItemForRevision.ItemTracking;

        /// <summary>
        /// Visibility of PrevNextButtons component
        /// </summary>
        public bool IsVisiblePrevNextButtons => documentLines.Lines.Count() > 1;

        /// <summary>
        /// Check if Shelf is Confirmed
        /// </summary>
        public bool IsConfirmedShelf => IsVisibleShelfControls && currentItemShelf != null && currentItemShelf.IsConfirmed;

        #endregion

        /// <summary>
        /// Message when shelf not found 
        /// </summary>
        public string ShelfNotFoundMsg => "Не сте маркирали рафт";

        /// <summary>
        /// Check if item Picture 
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                // Picks the URL first, then the base64 data, and falls back to the bundled
                // placeholder; a new source is built on each read, and LoadImage raises the
                // change.
                if (currentItemForRevision?.PictureInfo?.Url != null)
                {
                    return new UriImageSource()
                    {
                        Uri = new Uri(currentItemForRevision.PictureInfo.Url),
                    };
                }
                else if (currentItemForRevision?.PictureInfo?.Base64String != null)
                {
                    // Decoding happens inside the stream factory, so the base64 text is turned
                    // into bytes only when the image control asks for the stream.
                    return ImageSource.FromStream(() =>
                    {
                        var imageBytes = Convert.FromBase64String(currentItemForRevision.PictureInfo.Base64String);
                        var stream = new System.IO.MemoryStream(imageBytes);

                        return stream;
                    });
                }

                // Used when the item has no picture info, or when both the URL and the base64 text
                // are null.
                return ImageSource.FromFile("ImgNotFound55x55.png");
            }
        }

        #endregion PBs
        #region Methods

        public async Task LoadImage()
        {
            // Fetches only when the item has no usable picture. The first returned picture is
            // stored, or null when none came back; a null result falls through to the placeholder.
            if (currentItemForRevision != null && (currentItemForRevision.PictureInfo == null ||
                                                  (currentItemForRevision.PictureInfo.Url == null && currentItemForRevision.PictureInfo.Base64String == null)))
            {
                var result = await GetItemPicture(currentItemForRevision.ItemId, revisionHeader.BusinessGroupId);
                currentItemForRevision.PictureInfo = result.Pictures.FirstOrDefault();
            }

            // Raised even when nothing was fetched, so the view re-reads the picture after
            // switching items.
            OnPropertyChanged(nameof(ImageSource));
        }

        /// <summary>
        /// Check Order Multiple
        /// </summary>
        public async Task CheckOrderMultiple()
        {
            // An order multiple of 2 or more shows a warning that the box may hold more than one
            // piece; 1 or less shows nothing.
            if (currentItemForRevision.OrderMultiple > 1)
                await ShowAlertAsync("В кутията може да има повече от 1 бройка.", "Внимание!",
                                     "Продължи");
        }

        /// <summary>
        /// Scanner barcode opeartion
        /// </summary>
        /// <param name="barcode"></param>
        public async Task ScannerBarcodeOperations(string barcode)
        {
            try
            {
                RevisionSearchItemTypes type = RevisionSearchItemTypes.Barcode;

                // "^12345" becomes "12345" with the QtyInBarcode search type, and "^^ 123 "
                // becomes "123". A lone "^" fails the length check and is searched as a plain
                // barcode.
                if (barcode.StartsWith("^") && barcode.Length > 1)
                {
                    barcode = barcode.TrimStart('^').Trim();
                    type = RevisionSearchItemTypes.QtyInBarcode;
                }

                //Check if it's shelfBC by prefix and use shelf is allowed
                if (useShelfs && barcode.StartsWith("#"))
                    await ShelfOperations(barcode);
                else
                    await ItemOperations(barcode, type);
            }
            catch (Exception ex)
            {
                // Errors from either branch end here as an alert and are not rethrown to the
                // scanner caller.
                await ShowAlertAsync(ex.Message, "Грешка", "Продължи");
            }
        }

        private async Task ItemOperations(string itemBarCode, RevisionSearchItemTypes revisionSearchItemType)
        {
            try
            {
                // The loading overlay is hidden in finally. For several matches this happens as
                // soon as the action sheet opens, since the sheet is not awaited.
                BaseViewModel.ShowLoading(SharedResources.PleaseWait);

                if (!String.IsNullOrEmpty(itemBarCode))
                {
                    // Searches the revision's items by the scanned code, limited to
                    // pageSizeForList results on the first page.
                    var revisionLines = await GetRevisionLines(revisionSearchItemType, itemBarCode, pageSizeForList);

                    // A Code of 1 is success throughout this class; any other code raises the
                    // service message as the alert text.
                    if (revisionLines.Code != 1)
                        throw new Exception(revisionLines.Message);

                    // No match is an error and exactly one match is handled at once; several
                    // matches open a sheet listing their item ids.
                    if (revisionLines.ItemsForRevision.Count == 0)
                        throw new Exception($"В ревизията не е намерен артикул с баркод № {itemBarCode}");
                    else if (revisionLines.ItemsForRevision.Count == 1)
                    {
                        await MarkQuantityOrOpenNewItem(revisionLines.ItemsForRevision.First(), itemBarCode);
                    }
                    else
                    {
                        ActionSheetConfig config = new ActionSheetConfig();

                        List<ActionSheetOption> options = new List<ActionSheetOption>();

                        foreach (var item in revisionLines.ItemsForRevision)
                            options.Add(new ActionSheetOption(item.ItemId, async () =>
                            {
                                try
                                {
                                    // Each option handles its own errors, because it runs after
                                    // this method has returned and is outside the outer try.
                                    await MarkQuantityOrOpenNewItem(item, itemBarCode);
                                }
                                catch (Exception ex)
                                {
                                    await ShowAlertAsync(ex.Message, "Грешка", "Продължи");
                                }
                            }));

                        config.Options = options;
                        config.SetCancel("Отказ", null);
                        config.SetTitle("Избери артикул");

                        // Not awaited; the chosen option's callback runs later, when the user
                        // picks an item.
                        UserDialogs.Instance.ActionSheet(config);
                    }
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Продължи");
            }
            finally
            {
                BaseViewModel.HideLoading();
            }
        }

        private async Task MarkQuantityOrOpenNewItem(ItemForRevision newItem, string itemBarCode)
        {
            // Scanning the item already shown marks the entered quantity; any other item becomes
            // the current one and the screen is reloaded for it.
            if (currentItemForRevision.ItemId == newItem.ItemId)
                await MarkQuantity(itemBarCode);
            else
            {
                currentItemForRevision = newItem;
                // Re-queries the new item by id and clears the shelf, so a shelf confirmed for the
                // previous item is not carried over.
                await UpdateDocumentLinesAndShelf();
                await LoadImage();
                UpdateContent();
            }
        }

        private async Task ShelfOperations(string shelfBarCode)
        {
            try
            {
                // Looks the scanned shelf code up for the current item in the revision's business
                // group.
                var result = await documentService.GetShelf(new Services.Models.Documents.RequestModels.GetShelfRequestModel()
                {
                    BusinessGroup_Id = revisionHeader.BusinessGroupId,
                    User_Id = localUser.Id,
                    ShelfCode = shelfBarCode,
                    ItemId = currentItemForRevision.ItemId,
                    Type = 0,

                });

                if (result.Code != 1)
                    throw new Exception($"Грешка с взимане на рафтовете! {result.Message}");

                // A missing shelf, or one without an Id, means the code is unknown in this
                // business group.
                if (result.Shelf == null || result.Shelf.Id == null)
                    throw new Exception($"Не е намерен рафт с номер {shelfBarCode} в обект {revisionHeader.BusinessGroupId}!");

                // Rescanning the shelf that is already confirmed is rejected; scanning a different
                // code replaces the confirmed shelf.
                if (currentItemShelf.IsConfirmed && currentItemShelf.ShelfCode == shelfBarCode)
                    throw new Exception($"Рафт {shelfBarCode} вече е маркиран !");

                currentItemShelf = result.Shelf;
                // Confirmation is kept only in memory; MarkQuantity refuses to post until it is
                // set when shelves are used.
                currentItemShelf.IsConfirmed = true;

                // For untracked items, sends a message under this key so the quantity entry gets
                // focus; tracked items skip it because their entry is hidden.
                if (!currentItemForRevision.ItemTracking)
                    MessagingCenter.Send<object>(this, "MessagingCallback_EntryMarkQtySetFocus_RevisionItemDetailedPage");

                UpdateShelfContent();
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Внимание", "Продължи");
            }
        }

        /// <summary>
        /// MarkQuantity
        /// </summary>
        public async Task MarkQuantity(string barcodeFromScanner = null, bool closePage = false)
        {
            bool markStarted = false;
            try
            {
                // Checked before the busy guard, so a missing shelf alerts even while busy;
                // markStarted stays false, so finally does not undo another call's loading state.
                if (useShelfs && (currentItemShelf == null || !currentItemShelf.IsConfirmed))
                    throw new Exception("Не сте потвърдили рафт!");

                // A second call during a running mark returns without posting, though finally
                // still reloads the image.
                if (IsBusy)
                    return;

                IsBusy = true;
                markStarted = true;

                BaseViewModel.ShowLoading(SharedResources.PleaseWait);

                // Null, empty or non-numeric text fails here; "0" or "0,0" parses to zero and is
                // rejected next. A signed value such as "-2" passes both checks.
                if (Decimal.TryParse(MarkedQuantity?.Replace('.', ','), NumberStyles.Number, new CultureInfo("bg-BG"), out decimal tempQty) == false)
                    throw new Exception("Не сте въвели количество!");
                else if (tempQty == Decimal.Zero)
                    throw new Exception("Количеството трябва да е различно от 0!");

                // The quantity is parsed with commas in place of dots under the bg-BG culture,
                // both above and here, so "2.5" and "2,5" both read as 2.5 whatever the device
                // culture is.
                var qty = Convert.ToDecimal(MarkedQuantity.Replace('.', ','), new CultureInfo("bg-BG"));
                // Stays empty for untracked items and is sent in both serial fields of the
                // request.
                var serialNo = "";

                if (currentItemForRevision.ItemTracking)
                {
                    // The overlay is hidden while the serial scan page is pushed and its result
                    // awaited, then shown again once the page is popped.
                    BaseViewModel.HideLoading();

                    BaseScanBarcodePage newPage = new BaseScanBarcodePage("Сканиране на сериен номер",
                                                                        "Моля, добавете сериен номер.",
                                                                        "Моля, сканирайте сериен номер.", false);

                    await Navigation.PushAsync(newPage);

                    serialNo = await newPage.ReturnPageResult();

                    await Navigation.PopAsync();

                    // Each serial number counts as exactly one piece, whatever quantity was typed.
                    qty = Decimal.One;

                    BaseViewModel.ShowLoading(SharedResources.PleaseWait);
                    if (String.IsNullOrEmpty(serialNo))
                        throw new Exception("Не сте маркирали сериен номер!");
                }

                // The shelf code is sent only when shelves are used, and is null otherwise.
                var result = await revisionService.AddRevisionLine(new AddRevisionLineRequestModel()
                {
                    BusinessGroup_Id = revisionHeader.BusinessGroupId,
                    User_Id = localUser.Id,
                    RevisionId = revisionHeader.Id,
                    ShelfCode = useShelfs ? currentItemShelf?.ShelfCode : null,
                    ItemId = currentItemForRevision.ItemId,
                    Quantity = qty,
                    SerialNo = serialNo,
                    SerNo = serialNo
                });

                if (result.Code != 1)
                    throw new Exception(result.Message);

                // Success closes this page; on any failure the page stays open with an alert.
                await Navigation.PopAsync(true);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message ?? "", "Грешка", "Ok");
            }
            finally
            {
                // Only the call that set IsBusy clears it and hides the overlay.
                if (markStarted)
                {
                    BaseViewModel.HideLoading();
                    IsBusy = false;
                }

                // Runs on every exit path, including after the page has been popped.
                await LoadImage();
            }
        }

        private async Task UpdateDocumentLinesAndShelf()
        {
            // Searches by item id to get fresh figures for the item; an empty result makes First
            // throw, which reaches the caller's alert.
            var revisionLines = await GetRevisionLines(RevisionSearchItemTypes.SearchParam,
                                                        currentItemForRevision.ItemId,
                                                        pageSizeForList);

            if (revisionLines.Code != 1)
                throw new Exception(revisionLines.Message);

            #region PBsUpdate
            currentItemForRevision = revisionLines.ItemsForRevision.First();

            // A new empty shelf has a null Id, so the not-found message returns and a new shelf
            // scan is needed before marking.
            if (useShelfs)
                currentItemShelf = new Shelf();

            // Refreshes the properties from the reloaded item; MarkQuantityOrOpenNewItem calls
            // UpdateContent again after loading the image.
            UpdateContent();

            #endregion
        }

        private async Task<GetItemsForRevisionResultModel> GetRevisionLines(RevisionSearchItemTypes revisionSearchItemType, string searchString, int pageSize, int page = 1)
        {
            // The request is built from the revision header and the local user; page defaults to
            // 1.
            return await revisionService.GetItemsForRevision(new GetItemsForRevisionRequestModel()
            {
                SearchParam = searchString,
                RevisionId = revisionHeader.Id,
                RevisionSearchItemType = revisionSearchItemType,
                BusinessGroup_Id = revisionHeader.BusinessGroupId,
                User_Id = localUser.Id,
                Page = page,
                PageSize = pageSize,
            });
        }

        #region PartMethods

        /// <summary>
        /// Update content
        /// </summary>
        private void UpdateContent()
        {
            try
            {
                // Description2 is always cleared here, which hides its row, and the entry is reset
                // to a default quantity of "1".
                ItemId = currentItemForRevision.ItemId;
                Description = currentItemForRevision.Description;
                Description2 = null;
                // Stock and free quantity go through ConvertDecimalToString and are joined with "
                // / "; the marked quantity gets a " бр." suffix.
                QtyInStockAndFreeQtyFormatted = $"{currentItemForRevision.QtyInStock.ConvertDecimalToString()} / {currentItemForRevision.FreeQty.ConvertDecimalToString()}";
                MarkedQtyFormatted = $"{currentItemForRevision.Quantity.ConvertDecimalToString()} бр.";
                MarkedQuantity = "1";

                if (useShelfs)
                    UpdateShelfContent();

                OnPropertyChanged(nameof(IsVisibleQty));
                OnPropertyChanged(nameof(IsVisibleEntryMarkQty));
            }
            catch (Exception ex)
            {
                // Uses the synchronous alert because this method is void and is also called from
                // the constructor.
                ShowAlert(ex.Message ?? "", "Грешка", "Ok");
            }
        }

        /// <summary>
        /// Update content
        /// </summary>
        private void UpdateShelfContent()
        {
            // ShelfCode is assigned first because its setter announces the visibility flags; a
            // null shelf quantity leaves ShelfQuantity null rather than a " бр" label.
            ShelfCode = currentItemShelf?.ShelfCode;
            ShelfDescription = currentItemShelf?.Description;
            ShelfQuantity =  currentItemShelf?.Quantity is null ? null : $"{currentItemShelf.Quantity.ConvertDecimalToString()} бр";

            // IsConfirmedShelf reads currentItemShelf directly, so it is re-announced after each
            // shelf change.
            OnPropertyChanged(nameof(IsConfirmedShelf));
        }
        #endregion PartMethods

        #endregion Methods
    }
}

/*
 * Resolves a source box, an article in that box and a target box from typed or scanned codes, then
 * moves the chosen quantity through the VelvaLix service. Each box or article found by a search is
 * kept in a private field, and TransferItem checks those fields again before it sends anything.
 * Scanning the target box leads straight into the transfer, and a successful transfer clears all
 * fields so the next move starts at the source box. Every operation checks the shared IsBusy flag,
 * and focus moves through four delegates that the view sets.
 */
using Acr.UserDialogs;
using CustomPackages.Resources;
using SelveVik.Helpers;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Custom.VelvaLix.RequestModels;
using SelveVik.Services.Models.Custom.VelvaLix.ResultModels;
using SelveVik.Services.Services.Custom.VelvaLix;
using SelveVik.ViewModels.Base;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace CustomPackages.ViewModels.Packages
{
    /// <summary>
    /// Moves a quantity of one article from one box to another box, and both boxes must have the
    /// same receiver type and id.
    /// </summary>
    public class ChangeArticlePackageViewModel : BaseViewModel
    {
        /// <summary>
        /// Created in the constructor from the base class's apiUrlAddress; every lookup and the
        /// transfer go through this one instance.
        /// </summary>
        private readonly VelvaLixService service;

        /// <summary>
        /// Source box from the last successful scan. It is replaced only when a lookup returns a
        /// box with a BoxNo, and ClearPageData resets it to an empty object.
        /// </summary>
        private BoxVelvaLix fromBox;
        /// <summary>
        /// Target box, kept the same way as fromBox. Its ReceiverType and ReceiverId must match the
        /// source box before a transfer is sent.
        /// </summary>
        private BoxVelvaLix toBox;
        /// <summary>
        /// Result of the last successful article lookup in the source box. Its Quantity is the
        /// stock that TransferItem checks against, and a failed lookup leaves any earlier result in
        /// place.
        /// </summary>
        private GetArticleFromBoxResultModel selectedItem;
        /// <summary>
        /// 0 means the item was typed as an article code, 1 means it was scanned as a barcode,
        /// detected by a leading '^'.
        /// </summary>
        private byte scanType = 0;

        /// <summary>
        /// The view sets these to move keyboard focus. The bool is passed through unchanged, and a
        /// delegate left null means focus does not change.
        /// </summary>
        public Action<bool> FocusFromBoxEntry;
        public Action<bool> FocusToBoxEntry;
        public Action<bool> FocusItemEntry;
        public Action<bool> FocusQtyEntry;

        public ICommand FromBoxCommand { get; set; }
        public ICommand ToBoxCommand { get; set; }
        public ICommand ItemCommand { get; set; }
        /// <summary>
        /// Runs the transfer directly, with no new box or article scan, using whatever the fields
        /// hold.
        /// </summary>
        public Command EditCommand { get; set; }

        #region variable


        /// <summary>
        /// Entry texts are bound raw and may carry the scanner '^' prefix until a search strips it.
        /// The No and Id properties show what the lookups returned.
        /// </summary>
        private string fromBoxValue;
        private string qty;
        private string qtyInPackage;
        private string fromBoxNo;
        private string toBoxNo;
        private string toBoxValue;
        private string itemValue;
        private string itemId;

        public string FromBoxValue
        {
            get =>  fromBoxValue; 
            set => SetProperty(ref fromBoxValue , value); 
        }
        /// <summary>
        /// Kept as text and parsed only in TransferItem, so an invalid value is reported only when
        /// a transfer is attempted.
        /// </summary>
        public string Qty { 
            get => qty; 
            set => SetProperty(ref qty , value); 
        }
        /// <summary>
        /// Display text of the article's stock in the source box. The stock check itself uses
        /// selectedItem.Quantity.
        /// </summary>
        public string QtyInPackage
        {
            get => qtyInPackage;
            set => SetProperty(ref qtyInPackage, value);
        }
        public string FromBoxNo
        {
            get => fromBoxNo;
            set => SetProperty(ref fromBoxNo, value);
        }
        public string ToBoxNo
        {
            get => toBoxNo;
            set => SetProperty(ref toBoxNo, value);
        }
        public string ToBoxValue
        {
            get => toBoxValue;
            set => SetProperty(ref toBoxValue, value);
        }
        public string ItemValue
        {
            get => itemValue;
            set => SetProperty(ref itemValue, value);
        }
        public string ItemId
        {
            get => itemId;
            set => SetProperty(ref itemId, value);
        }
        /// <summary>
        /// Both boxes start as empty objects, so this stays false until both scans succeed; it is
        /// raised by hand after each operation.
        /// </summary>
        public bool IsVisibleBtnTransfer
        {
            get => !string.IsNullOrEmpty(toBox.BoxNo) && !string.IsNullOrEmpty(fromBox.BoxNo);
        }
        #endregion variable


        public ChangeArticlePackageViewModel(INavigation navigation)
        {
            Navigation = navigation;
            service = new VelvaLixService(apiUrlAddress);

            // Empty boxes instead of null let IsVisibleBtnTransfer read BoxNo before any scan.
            fromBox = new BoxVelvaLix();
            toBox = new BoxVelvaLix();

            // Every command's can-execute returns true, so only the IsBusy checks inside the
            // operations stop overlapping calls.
            FromBoxCommand = new Command(
             async () =>
             {
                 await FromBoxSearchOperations();
             },
             () => true
             );
            ToBoxCommand = new Command(
             async () =>
             {
                 await ToBoxSearchOperations();
             },
             () => true
             );
            ItemCommand = new Command(
             async () =>
             {
                 await ItemSearchOperations();
             },
             () => true
             );
            EditCommand = new Command(
             async () =>
             {
                 await TransferItem();
             },
             () => true
             );
        }

        public async Task FromBoxSearchOperations()
        {
            // A call made while another operation holds IsBusy returns at once, with no alert and
            // no focus change.
            if (IsBusy) { return; }

            try
            {
                this.IsBusy = true;

                ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);

                // Example: "^@123 " becomes "@123". A lone "^" is left as it is and then fails the
                // '@' check.
                if (FromBoxValue.StartsWith("^") && FromBoxValue.Length > 1)
                {
                    FromBoxValue = FromBoxValue.TrimStart('^').Trim();
                }

                // Box codes must start with '@' once the scanner prefix is removed.
                if (string.IsNullOrEmpty(FromBoxValue) || !FromBoxValue.StartsWith("@"))
                {
                    throw new Exception("Моля въведете код на пакет!");
                }

                var boxResult = await GetBoxByCode(FromBoxValue);

                // Code 1 is the only success value; for any other code the service's message is
                // shown.
                if (boxResult.Code != 1)
                {
                    throw new Exception(boxResult.Message);
                }

                // A success code with no box or no box number still counts as not found.
                if (boxResult.Box == null || boxResult.Box.BoxNo == null)
                {
                    throw new Exception($"Не е намерен пакет с номер: {FromBoxValue} !");
                }

                // The source box is replaced only after every check passes, so a failed scan keeps
                // the box found before.
                this.fromBox = boxResult.Box;
                FromBoxNo = fromBox.BoxNo;

                // The article is the next step, so focus moves to the item entry.
                RaiseEventToCall_FocusItemEntry(true);
            }
            catch (Exception ex)
            {
                // On any failure focus returns to the source box entry, and the entry keeps its
                // stripped text.
                RaiseEventToCall_FocusFromBoxEntry(true);
                await ShowAlertAsync(ex.Message, "Грешка", SelveVik.Resources.Resx.SharedResources.Contunue);
            }
            finally
            {
                HideLoading();
                this.IsBusy = false;

                // IsVisibleBtnTransfer is computed from the box fields and has no setter, so it
                // must be raised here for the binding to update.
                OnPropertyChanged("IsVisibleBtnTransfer");
            }
        }
        public async Task ToBoxSearchOperations()
        {
            if (IsBusy) { return; }

            try
            {
                this.IsBusy = true;

                ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);

                // Same prefix and '@' rules as the source box.
                if (ToBoxValue.StartsWith("^") && ToBoxValue.Length > 1)
                {
                    ToBoxValue = ToBoxValue.TrimStart('^').Trim();
                }

                if (string.IsNullOrEmpty(ToBoxValue) || !ToBoxValue.StartsWith("@"))
                {
                    throw new Exception("Моля въведете код на пакет!");
                }

                var boxResult = await GetBoxByCode(ToBoxValue);

                if (boxResult.Code != 1)
                {
                    throw new Exception(boxResult.Message);
                }

                if (boxResult.Box == null || boxResult.Box.BoxNo == null)
                {
                    throw new Exception($"Не е намерен пакет с номер: {ToBoxValue} !");
                }

                // Stored before the transfer runs, so TransferItem sees the new target box.
                this.toBox = boxResult.Box;
                ToBoxNo = toBox.BoxNo;

                // IsBusy is cleared early so the transfer below can pass its own busy check; the
                // box scan then chains straight into the transfer.
                this.IsBusy = false;

                // When the item or source box is still missing, the transfer only shows an alert
                // and moves focus to the missing field.
                await TransferItem();
            }
            catch (Exception ex)
            {
                // TransferItem catches its own errors, so this catch handles only failures of the
                // target box lookup, and focus then goes back to the target box entry.
                RaiseEventToCall_FocusToBoxEntry(true);
                await ShowAlertAsync(ex.Message, "Грешка", SelveVik.Resources.Resx.SharedResources.Contunue);
            }
            finally
            {
                HideLoading();
                this.IsBusy = false;

                OnPropertyChanged("IsVisibleBtnTransfer");
            }
        }
        public async Task ItemSearchOperations()
        {
            if (IsBusy) { return; }

            try
            {
                this.IsBusy = true;

                ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);

                // The raw input is kept so a failed lookup puts back what the user entered, '^'
                // included.
                string originItem = ItemValue;
                // The scan type is read before the '^' is stripped. For example, "^4800" gives 1
                // and is sent as "4800", and "A12" gives 0.
                scanType = (byte)(ItemValue.StartsWith("^") ? 1 : 0);

                if (ItemValue.StartsWith("^") && ItemValue.Length > 1)
                {
                    ItemValue = ItemValue.TrimStart('^').Trim();
                }

                if (string.IsNullOrEmpty(ItemValue))
                {
                    // The focus calls come before the throw because the catch here does not move
                    // focus.
                    ItemValue = originItem;
                    RaiseEventToCall_FocusItemEntry(true);
                    throw new Exception("Моля въведете код/баркод на артикул!");
                }

                // The article is looked up inside the source box, so that box must already be
                // found.
                if (string.IsNullOrEmpty(fromBox?.BoxNo))
                {
                    ItemValue = originItem;
                    RaiseEventToCall_FocusFromBoxEntry(true);
                    throw new Exception("Моля, изберете пакет, от който ще вземете артикула.");
                }

                // The request sends the stripped ItemValue, not the raw input.
                var itemResult = await service.GetArticleFromBox(new GetArticleFromBoxRequestModel
                {
                    BoxNo = fromBox.BoxNo,
                    ItemId = ItemValue,
                    ScanType = scanType, //0 - по артикулен код, 1- по баркод
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id
                });

                // After a failed service code the entry keeps its stripped text. Because this
                // method's catch does not move focus, focus stays where it was.
                if (itemResult.Code != 1)
                {
                    throw new Exception(itemResult.Message);
                }

                // Example: if "^4800" is not found, the entry shows "^4800" again and the barcode
                // message quotes that raw text.
                if (string.IsNullOrEmpty(itemResult.ItemId))
                {
                    ItemValue = originItem;
                    RaiseEventToCall_FocusItemEntry(true);
                    if (scanType == 1)
                    {
                        throw new Exception($"Не е намерен артикул с баркод: {ItemValue} !");
                    }
                    else
                    {
                        throw new Exception($"Не е намерен артикул с номер: {ItemValue} !");
                    }
                }

                // Only a successful lookup replaces selectedItem.
                selectedItem = itemResult;
                ItemId = selectedItem.ItemId;
                // The entry is replaced by the resolved article id, so a scanned barcode is shown
                // as the article code.
                ItemValue = selectedItem.ItemId;

                QtyInPackage = SelveVik.Helpers.StringHelper.ConvertDecimalToString(selectedItem.Quantity, 2);
                // Defaults to one unit; only when the box holds more than one does focus go to the
                // quantity field, otherwise straight to the target box.
                Qty = "1";

                // Example: a Quantity of 3 sends focus to the quantity entry. A Quantity of 1 or
                // less goes to the target box entry with Qty left at 1.
                if (itemResult.Quantity > 1)
                {
                    RaiseEventToCall_FocusQtyEntry(true);
                    return;
                }

                RaiseEventToCall_FocusToBoxEntry(true);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", SelveVik.Resources.Resx.SharedResources.Contunue);
            }
            finally
            {
                HideLoading();
                this.IsBusy = false;

                OnPropertyChanged("IsVisibleBtnTransfer");
            }
        }
        public async Task TransferItem()
        {
            // When ToBoxSearchOperations calls this method, it has just cleared IsBusy, so this
            // check passes.
            if (IsBusy) { return; }

            try
            {
                this.IsBusy = true;

                // The checks run in a fixed order: source box, target box, article, quantity,
                // matching receivers, then stock. The first one that fails decides the alert and
                // the focused entry.
                if (string.IsNullOrEmpty(fromBox?.BoxNo))
                {
                    RaiseEventToCall_FocusFromBoxEntry(true);
                    throw new Exception("Не сте избрали от кой пакет искате да взимате артикули.");
                }

                if (string.IsNullOrEmpty(toBox?.BoxNo))
                {
                    RaiseEventToCall_FocusToBoxEntry(true);
                    throw new Exception("Не сте избрали в кой пакет искате да преместите артикула.");
                }

                if (string.IsNullOrEmpty(selectedItem?.ItemId))
                {
                    RaiseEventToCall_FocusItemEntry(true);
                    throw new Exception("Не сте избрали артикул.");
                }

                decimal wantedQty;
                // The first parse only validates, with '.' replaced by ','; the value actually
                // used comes from StringHelper's own conversion of the unchanged text.
                if (decimal.TryParse(Qty.Replace('.', ','), out wantedQty))
                {
                    wantedQty = StringHelper.ConvertStringToDecimal(Qty);
                }
                else
                {
                    throw new Exception("Моля, въведете валидно количество!");
                }

                // Both receiver fields must match. For example, the same ReceiverType with a
                // different ReceiverId is rejected, and this check does not move focus.
                if (fromBox.ReceiverType != toBox.ReceiverType || fromBox.ReceiverId != toBox.ReceiverId)
                {
                    throw new Exception($"Двата пакета {fromBox.BoxNo} и {toBox.BoxNo} не са за един и същи клиент!");
                }

                // Only quantities of at least 1 are checked against the stock in the box, so a
                // value such as 0.5 passes regardless of what is available.
                if (wantedQty >= 1 && wantedQty > selectedItem.Quantity)
                {
                    RaiseEventToCall_FocusQtyEntry(true);
                    throw new Exception("Исканото количество е по-голямо от наличното.");
                }

                // If the user declines, every scanned value stays in place, so the transfer can be
                // tried again.
                var option = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = PackagesResource.Warning,
                    Message = string.Format($"Искате ли да прехвърлите артикул " + selectedItem.ItemId + " от пакет " + fromBox.BoxNo + " в пакет " + toBox.BoxNo + " ?"),
                    OkText = PackagesResource.Yes,
                    CancelText = PackagesResource.No
                });
                if (option)
                {
                    // The loading indicator is shown only after the user confirms.
                    ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);

                    // The box numbers are sent as FromBox_Id and ToBox_Id.
                    var transferResult = await service.TransferArticleBetweenBoxes(new TransferArticleBetweenBoxesRequestModel()
                    {
                        FromBox_Id = fromBox.BoxNo,
                        ToBox_Id = toBox.BoxNo,
                        Item_Id = selectedItem.ItemId,
                        Quantity = wantedQty,
                        BusinessGroup_Id = localBusinessGroup.Id,
                        User_Id = localUser.Id,
                    });
                    // A failed code clears nothing, so the user can change the quantity and retry
                    // with the same scans.
                    if (transferResult.Code != 1)
                    {
                        throw new Exception(string.Format(PackagesResource.UnSuccessfullyChangeArticlePackage, selectedItem.ItemId, fromBox.BoxNo, toBox.BoxNo) + "." + "  " + transferResult.Message);
                    }

                    //Актуализация на екрана
                    ShowToast(string.Format(PackagesResource.SuccessfullyChangeArticlePackage, selectedItem.ItemId, fromBox.BoxNo, toBox.BoxNo), 2, ToastMessageType.Success, ToastPosition.Top);
                    // After a successful transfer, all three scans are reset and focus returns to
                    // the source box for the next move.
                    ClearPageData();
                    RaiseEventToCall_FocusFromBoxEntry(true);
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, SelveVik.Resources.Resx.SharedResources.Error, SelveVik.Resources.Resx.SharedResources.Ok);
            }
            finally
            {
                // This method does not raise IsVisibleBtnTransfer itself. When it is reached
                // through ToBoxSearchOperations, that caller's finally raises it.
                HideLoading();
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Empty objects are used instead of null so the BoxNo checks and IsVisibleBtnTransfer
        /// do not dereference null.
        /// </summary>
        private void ClearPageData()
        {
            fromBox = new BoxVelvaLix();
            FromBoxValue = string.Empty;
            FromBoxNo = string.Empty;
            toBox = new BoxVelvaLix();
            ToBoxValue = string.Empty;
            ToBoxNo = string.Empty;
            // A new empty result makes selectedItem?.ItemId empty, so TransferItem asks for an
            // article again.
            selectedItem = new GetArticleFromBoxResultModel();
            ItemId = string.Empty;
            ItemValue = string.Empty;
            Qty = string.Empty;
            QtyInPackage = string.Empty;
        }

        /// <summary>
        /// Every box lookup carries the current business group and user ids from the base view
        /// model.
        /// </summary>
        private async Task<GetBoxByCodeResultModel> GetBoxByCode(string searchString)
        {
            return await service.GetBoxByCode(new GetBoxByCodeRequestModel()
            {
                BoxNo = searchString,
                BusinessGroup_Id = localBusinessGroup.Id,
                User_Id = localUser.Id,
            });
        }
        #region Events FocusEntry
        /// <summary>
        /// Each raiser checks its delegate for null, so a view that sets no handler gets no focus
        /// change.
        /// </summary>
        private void RaiseEventToCall_FocusFromBoxEntry(bool result)
        {
            if (FocusFromBoxEntry != null)
            {
                FocusFromBoxEntry(result);
            }
        }
        private void RaiseEventToCall_FocusToBoxEntry(bool result)
        {
            if (FocusToBoxEntry != null)
            {
                FocusToBoxEntry(result);
            }
        }
        private void RaiseEventToCall_FocusQtyEntry(bool result)
        {
            if (FocusQtyEntry != null)
            {
                FocusQtyEntry(result);
            }
        }
        private void RaiseEventToCall_FocusItemEntry(bool result)
        {
            if (FocusItemEntry != null)
            {
                FocusItemEntry(result);
            }
        }
        #endregion
    }
}

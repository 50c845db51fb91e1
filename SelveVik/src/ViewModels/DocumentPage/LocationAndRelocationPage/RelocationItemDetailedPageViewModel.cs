/*
 * Shows one item's stock, shelf placements and serial numbers, and moves a quantity or a single
 * serial number from one shelf to another through the location service. An item reaches the screen
 * through the constructor or through a search in ScannerBarcodeOperations and ItemOperations.
 * UpdateDetailsPage then rebuilds both bound collections and the header fields from it. A move
 * starts in ShelfOperations from a tapped shelf, or in PutOnShelf with no source shelf set there.
 * Both ask ShowToShelfPopUp for the target shelf and Relocation for the quantity or serial number,
 * and a zero result code opens the confirmation page. The shelf fields, Quantity and SerialNo
 * carry the move between these steps, and the IsBusy flag makes each guarded step return at once
 * while another one is running.
 */
using Acr.UserDialogs;
using static SelveVik.AWMSData;
using FFImageLoading;
using SelveVik.Helpers;
using SelveVik.Models.Documents;
using SelveVik.Models.Documents.Locations;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Models.Locations;
using SelveVik.Services.Models.Locations.Enums;
using SelveVik.Services.Models.Locations.RequestModels;
using SelveVik.Services.Models.Locations.ResultModels;
using SelveVik.Services.Models.Pictures;
using SelveVik.Services.Models.Pictures.ResultModels;
using SelveVik.Services.Services;
using SelveVik.ViewModels.Base;
using SelveVik.ViewModels.DocumentPage.Base;
using SelveVik.Views.Documents;
using SelveVik.Views.Documents.BasePage;
using SelveVik.Views.Documents.LocationAndRelocation.Relocation;
using SelveVik.Views.LocationAndRelocation.Location;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage.LocationAndRelocationPage
{
    public class RelocationItemDetailedPageViewModel : BaseItemDetailedPageViewModel
    {
        #region Fields

        /// <summary>
        /// The item the page shows. UpdateDetailsPage replaces it, and the commands, the visibility
        /// properties and Relocation read it each time they run.
        /// </summary>
        private ItemLocation currentItemLocation;
        /// <summary>
        /// Search mode that GetItemLocations sends with each lookup. It is set before each lookup,
        /// and UpdateDetailsPage skips its re-query only when this still holds SearchByBarCode from
        /// a scan.
        /// </summary>
        private ItemLocationSearchTypes itemLocationSearchType;
        private readonly LoctionService locationService;
        public string searchText;
        /// <summary>
        /// Priority-sorted copy of the item's shelf list. It is refilled on every
        /// CreateDocumentLinesCollection call, together with ItemShelfsCollection.
        /// </summary>
        private List<Shelf> itemShelfLocationsSource;
        private List<SerialNumber> itemSerialNumberSource;
        string itemId;
        string description;
        string producerName;
        string qtyInStockFormatted;
        string freeQtyFormatted;
        string unlocatedQty;
        /// <summary>
        /// Serial numbers for the item, refreshed by UpdateItemSerialNumbersCollection just before
        /// Relocation checks a scanned serial. If that refresh fails, the previous value stays.
        /// </summary>
        GetRelocationItemSerialNoForShelfResultModel itemSerials;
        PictureInfoModel pictureInfo;

        //Релокация

        string fromShelfId;
        string toShelfId;
        decimal quantity;
        string toShelfCode;
        string fromShelfCode;
        /// <summary>
        /// Set by UpdateContent. It is true only when stock is positive and larger than the total
        /// already placed on shelves.
        /// </summary>
        bool showPutOnShelfBtn;
        bool relocationCompleted;
        double listViewHeight;
        /// <summary>
        /// Empty means the move is quantity based. Relocation fills it only after a scanned serial
        /// number passes every check, and the request quantity then becomes 1.
        /// </summary>
        string serialNo = "";

        #endregion Fields

        #region Constructors

        public RelocationItemDetailedPageViewModel(INavigation navigation, ItemLocation currentItemLocation) : base(navigation)
        {
            this.currentItemLocation = currentItemLocation;
            locationService = new LoctionService(apiUrlAddress);
            // The lambda reads this.currentItemLocation when the command runs, not when it is
            // built, so after UpdateDetailsPage swaps the item the command acts on the new one.
            InsertBarcodeCommand = new Command(async () => await InsertBarcode(localBusinessGroup.Id, this.currentItemLocation.ItemId), () => true);
            itemShelfLocationsSource = new List<Shelf>();
            ItemShelfsCollection = new System.Collections.ObjectModel.ObservableCollection<ItemShelfModel>();
            itemSerialNumberSource = new List<SerialNumber>();
            ItemSerialNumbersCollection = new System.Collections.ObjectModel.ObservableCollection<SerialNumber>();
            itemSerials = new GetRelocationItemSerialNoForShelfResultModel();
            ListViewHeight = 0;
            AddCheckForPrintCommand = new Command(async () => await AddCheckForPrint(this.currentItemLocation.ItemId, documentForCheckType), () => true);
            BtnPutOnShelfCommand = new Command(async () => await PutOnShelf(), () => true);
            // The collections must already exist here, because both builders clear them first.
            // UpdateContent then fills the header fields and the button flag from the same item.
            CreateDocumentLinesCollection(currentItemLocation.ItemShelfsLocations);
            CreateItemSerialNumbersCollection(currentItemLocation.ItemSerialNumbers);
            UpdateContent();
        }

        #endregion Constructors

        #region Commands

        public Command BtnPutOnShelfCommand { get; set; }

        #endregion Commands

        #region MyRegion

        public System.Collections.ObjectModel.ObservableCollection<ItemShelfModel> ItemShelfsCollection { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<SerialNumber> ItemSerialNumbersCollection { get; set; }

        /// <summary>
        /// Sorts by ascending Priority and maps each Shelf into an ItemShelfModel. Both targets are
        /// cleared first, so a repeat call replaces the list instead of appending to it. A null
        /// list makes OrderBy throw.
        /// </summary>
        private void CreateDocumentLinesCollection(List<Shelf> itemShelfLocations)
        {
            ItemShelfsCollection.Clear();
            itemShelfLocationsSource.Clear();
            itemShelfLocations = itemShelfLocations.OrderBy(i => i.Priority).ToList();
            itemShelfLocationsSource.AddRange(itemShelfLocations);
            foreach (var l in itemShelfLocationsSource)
            {
                ItemShelfsCollection.Add(new ItemShelfModel
                {
                    Id = l.Id,
                    ShelfCode = l.ShelfCode,
                    Description = l.Description,
                    Priority = l.Priority,
                    Quantity = l.Quantity
                });
            }
        }

        /// <summary>
        /// Uses the same replace-not-append pattern for serial numbers. It copies only Id and
        /// SerialNo into new SerialNumber objects, so the bound items are separate from the item's
        /// own list.
        /// </summary>
        private void CreateItemSerialNumbersCollection(List<SerialNumber> serialNumbers)
        {
            ItemSerialNumbersCollection.Clear();
            itemSerialNumberSource.Clear();
            itemSerialNumberSource.AddRange(serialNumbers);
            foreach (var l in itemSerialNumberSource)
            {
                ItemSerialNumbersCollection.Add(new SerialNumber
                {
                    Id = l.Id,
                    SerialNo = l.SerialNo,
                });
            }
        }

        public string ItemId
        {
            get { return itemId; }
            set
            {
                SetProperty(ref itemId, value);
            }
        }

        public string FromShelfId
        {
            get { return fromShelfId; }
            set
            {
                SetProperty(ref fromShelfId, value);
            }
        }

        public string ToShelfId
        {
            get { return toShelfId; }
            set
            {
                SetProperty(ref toShelfId, value);
            }
        }

        public decimal Quantity
        {
            get { return quantity; }
            set
            {
                SetProperty(ref quantity, value);
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                SetProperty(ref description, value);
            }
        }

        public string ProducerName
        {
            get { return producerName; }
            set
            {
                SetProperty(ref producerName, value);
            }
        }

        public string QtyInStockFormatted
        {
            get { return qtyInStockFormatted; }
            set
            {
                SetProperty(ref qtyInStockFormatted, value);
            }
        }

        public string FreeQtyFormatted
        {
            get { return freeQtyFormatted; }
            set
            {
                SetProperty(ref freeQtyFormatted, value);
            }
        }

        public string UnlocatedQty
        {
            get { return unlocatedQty; }
            set
            {
                SetProperty(ref unlocatedQty, value);
            }
        }

        public bool IsVisibleDescription => !string.IsNullOrEmpty(description);

        public bool IsVisibleProducerName => !string.IsNullOrEmpty(producerName);

        /// <summary>
        /// With useShelfs on, only the shelf list can show; with it off, only the serial list can
        /// (next property). Each also needs a non-empty list.
        /// </summary>
        public bool IsVisibleShelfs => useShelfs && currentItemLocation.ItemShelfsLocations.Any();

        public bool IsVisibleSerialNumbers => !useShelfs && currentItemLocation.ItemSerialNumbers.Any();

        /// <summary>
        /// The first half covers empty lists for both values of useShelfs, and the second half
        /// covers non-empty lists. Together they cover every case, so the result equals
        /// showPutOnShelfBtn.
        /// </summary>
        public bool IsVisibleButtonPutOnShelf => (((useShelfs && currentItemLocation.ItemShelfsLocations.Count() == 0)
                                                    || (!useShelfs && !currentItemLocation.ItemSerialNumbers.Any()))
                                                    && showPutOnShelfBtn) || (((useShelfs && currentItemLocation.ItemShelfsLocations.Count() > 0)
                                                    || (!useShelfs && currentItemLocation.ItemSerialNumbers.Any()))
                                                    && showPutOnShelfBtn);

        /// <summary>
        /// True when either stock or free quantity is exactly zero. Negative values do not set it.
        /// </summary>
        public bool IsVisibleNoQtyText => currentItemLocation.QtyInStock == 0 || currentItemLocation.FreeQuantity == 0;

        public bool IsHeight => false;

        public string ToShelfCode
        {
            get { return toShelfCode; }
            set
            {
                SetProperty(ref toShelfCode, value);
            }
        }

        public string FromShelfCode
        {
            get { return fromShelfCode; }
            set
            {
                SetProperty(ref fromShelfCode, value);
            }
        }

        public string SerialNo
        {
            get { return serialNo; }
            set
            {
                serialNo = value;
            }
        }

        public double ListViewHeight
        {
            get { return listViewHeight; }
            set
            {
                SetProperty(ref listViewHeight, value);
            }
        }

        public PictureInfoModel PictureInfo
        {
            get { return pictureInfo; }
            set
            {
                pictureInfo = value;
            }
        }

        /// <summary>
        /// Picks the picture source in this order: the URL, then the Base64 bytes decoded into a
        /// stream on demand, then the bundled placeholder file. A new source is built on every
        /// read, so the view picks up a change only after OnPropertyChanged(nameof(ImageSource)).
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                if (currentItemLocation != null && currentItemLocation.PictureInfo != null && currentItemLocation.PictureInfo.Url != null)
                    return new UriImageSource { Uri = new Uri(currentItemLocation.PictureInfo.Url) };
                else if (currentItemLocation.PictureInfo != null && currentItemLocation.PictureInfo.Base64String != null)
                    return ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(currentItemLocation.PictureInfo.Base64String)));
                else
                    return ImageSource.FromFile("ImgNotFound55x55.png");
            }
        }

        /// <summary>
        /// Fetches a picture only when the item has neither a URL nor Base64 data, and keeps the
        /// first one returned. If the service returns none, the value is null and the placeholder
        /// shows. The ImageSource change is raised every time, so the view re-reads it.
        /// </summary>
        public async Task LoadImage()
        {
            if (currentItemLocation != null)
            {
                if (currentItemLocation.PictureInfo == null || (currentItemLocation.PictureInfo.Url == null && currentItemLocation.PictureInfo.Base64String == null))
                {
                    GetPictureInfoResultModel result = await GetItemPicture(currentItemLocation.ItemId, localBusinessGroup.Id);
                    currentItemLocation.PictureInfo = result.Pictures.FirstOrDefault();
                }
            }
            OnPropertyChanged(nameof(ImageSource));
        }

        public Command AddCheckForPrintCommand { get; set; }

        #endregion MyRegion

        #region Methods

        /// <summary>
        /// Input that starts with "^" and is longer than one character is treated as a barcode. For
        /// "^ 12345 ", the caret and the spaces around it are stripped to "12345" and the mode
        /// becomes SearchByBarCode. A lone "^" stays a string search for "^". Any error, a null
        /// input included, ends in an alert.
        /// </summary>
        public async Task ScannerBarcodeOperations(string searchText)
        {
            try
            {
                itemLocationSearchType = ItemLocationSearchTypes.SearchByString;
                if (searchText.StartsWith("^") && searchText.Length > 1)
                {
                    searchText = searchText.TrimStart('^').Trim();
                    itemLocationSearchType = ItemLocationSearchTypes.SearchByBarCode;
                }

                await ItemOperations(searchText);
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
        /// Empty input does nothing. A result code other than 1, or an empty list, raises an alert.
        /// Exactly one match goes straight to UpdateDetailsPage. Several matches open an action
        /// sheet of item ids, and the chosen option calls UpdateDetailsPage for that match.
        /// </summary>
        private async Task ItemOperations(string searchText)
        {
            try
            {
                ShowLoading(SharedResources.PleaseWait);
                if (!string.IsNullOrEmpty(searchText))
                {
                    var itemLocationsResult = await GetItemLocations(searchText);
                    if (itemLocationsResult.Code != 1)
                        throw new Exception(itemLocationsResult.Message);
                    if (!itemLocationsResult.ItemLocations.Any())
                        throw new Exception($"В базата не е намерен артикул с код/баркод № " + searchText);
                    if (itemLocationsResult.ItemLocations.Count == 1)
                    {
                        var itemView = itemLocationsResult.ItemLocations.First();
                        // Cleared so the IsBusy guard at the top of UpdateDetailsPage does not
                        // return early.
                        IsBusy = false;
                        await UpdateDetailsPage(itemView);

                        return;
                    }

                    var config = new ActionSheetConfig();
                    var list = new List<ActionSheetOption>();
                    foreach (var documentLine in itemLocationsResult.ItemLocations)
                    {
                        list.Add(new ActionSheetOption(documentLine.ItemId, async () => await UpdateDetailsPage(documentLine)));
                    }

                    config.Options = list;

                    config.SetCancel("Отказ", null);
                    config.SetTitle("Избери артикул");
                    // The sheet is not awaited. The finally block hides the loading indicator
                    // before the user picks, and the selection runs later through the option
                    // callback.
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
        /// The IsBusy guard drops a second call while one is loading. After any lookup, both
        /// collections and the header are rebuilt from the item, and the finally block always
        /// resets the loading indicator and the busy flag.
        /// </summary>
        public async Task UpdateDetailsPage(ItemLocation itemLocation)
        {
            try
            {
                if (IsBusy)
                    return;

                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);
                if (itemLocationSearchType != ItemLocationSearchTypes.SearchByBarCode)//данните се извличат за първи път
                {
                    // The re-query by ItemId replaces the passed location with the first result,
                    // so the page shows freshly looked-up values. Barcode results are used exactly
                    // as passed.
                    itemLocationSearchType = ItemLocationSearchTypes.SearchByString;
                    var itemLocationsResult = await GetItemLocations(itemLocation.ItemId);
                    if (itemLocationsResult.Code != 1)
                        throw new Exception($"Грешка с взимане  на артикул {itemLocation.ItemId}! " + itemLocationsResult.Message);
                    if (!itemLocationsResult.ItemLocations.Any())
                        throw new Exception($"В базата не е намерен артикул с код/баркод № " + searchText);
                    itemLocation = itemLocationsResult.ItemLocations.First();
                }

                currentItemLocation = itemLocation;
                CreateDocumentLinesCollection(currentItemLocation.ItemShelfsLocations);
                CreateItemSerialNumbersCollection(currentItemLocation.ItemSerialNumbers);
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
            }
        }

        /// <summary>
        /// Only items with ItemTracking open this page; others return without a request. Serial
        /// numbers are looked up by shelf id and passed, with the item and the shelf, to the pushed
        /// page. A result code other than 1 ends in an alert.
        /// </summary>
        public async Task OpenItemSerialNumbersForShelfPage(ItemShelfModel shelf)
        {
            try
            {
                if (!currentItemLocation.ItemTracking)
                    return;
                GetSerialNumbersResultModel serialNumbersResult = await documentService.GetSerialNumbers(new GetSerialNumbersRequestModel
                {
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id,
                    ItemId = currentItemLocation.ItemId,
                    ShelfId = shelf.Id,
                    SerialNumbersSearchType = SerialNumbersSearchTypes.ShelfId
                });
                if (serialNumbersResult.Code != 1)
                    throw new Exception(serialNumbersResult.Message);
                await Navigation.PushAsync(new LocationItemSerialNumbersPage(new ItemSerialNumbersForShelfModel
                {
                    ItemLocation = currentItemLocation,
                    Shelf = shelf,
                    SerialNumbers = serialNumbersResult
                }));
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Излез");
            }
        }

        /// <summary>
        /// Asks for confirmation, takes the tapped shelf as the source and gets the target from
        /// ShowToShelfPopUp. Relocation runs only when both ids are set. A code below zero is shown
        /// as an alert. Code 2 has already been alerted inside Relocation, so it passes silently.
        /// Zero opens the confirmation page.
        /// </summary>
        public async Task ShelfOperations(ItemShelfModel shelf)
        {
            try
            {
                var result = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = "Внимание",
                    Message = "Избрахте да релокирате от рафт " + shelf.ShelfCode,
                    OkText = "Продължи",
                    CancelText = "Назад",
                });

                if (result)
                {
                    if (shelf != null)
                    {
                        FromShelfId = shelf.Id;
                        FromShelfCode = shelf.ShelfCode;
                    }

                    if (FromShelfId != null)
                    {
                        await ShowToShelfPopUp();
                    }

                    if (FromShelfId != null && ToShelfId != null)
                    {
                        var relocationResult = await Relocation();
                        if (relocationResult.Code < 0)
                            throw new Exception(relocationResult.Message);
                        if (relocationResult.Code == 0)
                        {
                            // The confirmation page reads FromShelfCode, ToShelfCode, Quantity and
                            // SerialNo, so it must open here, before the finally block clears
                            // them.
                            relocationCompleted = true;
                            await OpenRelocationConfirmationPage();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Внимание", "Продължи");
            }
            finally
            {
                // Clearing the move state means the next run starts with no leftover source or
                // target. SerialNo is not reset here; the next Relocation clears it at its start.
                FromShelfCode = null;
                FromShelfId = null;
                ToShelfCode = null;
                ToShelfId = null;
                Quantity = 0;
            }
        }

        /// <summary>
        /// Sets ToShelfId and ToShelfCode only when the scanned code matches an existing shelf.
        /// Otherwise they keep their previous values, which the callers clear in their finally
        /// blocks.
        /// </summary>
        public async Task ShowToShelfPopUp()
        {
            try
            {
                // Returns without touching the target fields while another guarded step is
                // running.
                if (IsBusy)
                    return;
                IsBusy = true;
                CheckIfShelfExistsRequestModel rq = new CheckIfShelfExistsRequestModel
                {
                    BusinessGroup_Id = localBusinessGroup.Id,
                };
                // The scanner page is pushed, its result awaited, and the page popped before the
                // code is checked, so it closes even when nothing was scanned.
                BaseScanBarcodePage newPage = new BaseScanBarcodePage("Сканиране на рафт", "Моля, сканирайте рафт, на който да прехвърлите артикула.", "Моля, попълнете количество.", false);
                await Navigation.PushAsync(newPage);
                var shelfCodeResult = await newPage.ReturnPageResult();
                await Navigation.PopAsync();
                // This exception is caught below and only alerted, so callers learn of the failure
                // only from ToShelfId being unset.
                if (string.IsNullOrEmpty(shelfCodeResult))
                    throw new Exception("Не сте маркирали рафт!");

                rq.Shelf_Id = shelfCodeResult;
                ShowLoading(SharedResources.PleaseWait);
                var res = await locationService.CheckIfShelfExists(rq);
                // A null Id from the service means no shelf matched the scanned code.
                if (res.Id != null)
                {
                    ToShelfId = res.Id;
                    ToShelfCode = res.ShelfCode;
                }
                else await ShowAlertAsync($"Не е намерен рафт с код {shelfCodeResult}! Моля, проверете сканираният етикет.", "Грешка", "Ok");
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
        /// Re-queries the item with SearchByString so the confirmation page gets stock values from
        /// after the move. It then pushes that page with the current move fields. An empty result
        /// raises an alert instead.
        /// </summary>
        public async Task OpenRelocationConfirmationPage()
        {
            try
            {
                if (IsBusy)
                    return;
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);
                itemLocationSearchType = ItemLocationSearchTypes.SearchByString;
                var itemLocationsResult = await GetItemLocations(currentItemLocation.ItemId);
                if (itemLocationsResult.ItemLocations.Count > 0)
                {
                    var itemView = itemLocationsResult.ItemLocations.First();
                    await Navigation.PushAsync(new RelocationConfirmationPage(itemView, FromShelfCode, ToShelfCode, Quantity, SerialNo), true);
                }
                else
                    throw new Exception("Възникна грешка при отваряне на страница за потвърждение!");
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
        /// Sends the current itemLocationSearchType, so callers must set the mode before calling.
        /// </summary>
        private async Task<GetItemLocationsResultModel> GetItemLocations(string searchString)
        {
            return await locationService.GetItemLocations(new GetItemLocationsRequestModel
            {
                SearchString = searchString,
                ItemLocationSearchType = itemLocationSearchType,
                BusinessGroup_Id = localBusinessGroup.Id,
                User_Id = localUser.Id,
                UseShelfs = useShelfs
            });
        }

        /// <summary>
        /// Worked example: stock 10 with shelves holding 4 and 3 places 7, so the button shows and
        /// UnlocatedQty is "3". Stock 7 with the same shelves hides the button and gives "0". The
        /// "G29" format drops trailing zeros, so 3.000 prints as "3".
        /// </summary>
        private void UpdateContent()
        {
            try
            {
                ItemId = currentItemLocation.ItemId;
                Description = currentItemLocation.Description;
                ProducerName = currentItemLocation.ProducerName;
                QtyInStockFormatted = StringHelper.ConvertDecimalToString(currentItemLocation.QtyInStock) + " бр.";
                FreeQtyFormatted = StringHelper.ConvertDecimalToString(currentItemLocation.FreeQuantity) + " бр.";

                OnPropertyChanged(nameof(IsVisibleDescription));
                OnPropertyChanged(nameof(IsVisibleProducerName));
                OnPropertyChanged(nameof(IsVisibleShelfs));
                OnPropertyChanged(nameof(IsVisibleSerialNumbers));

                // Zero or negative stock alerts the user and hides the button.
                if (currentItemLocation.QtyInStock <= 0)
                {
                    ShowAlert("Артикулът не е наличен и не може да бъде релокиран. Моля, избере друг артикул.",
                        "Внимание",
                        "Ok");

                    showPutOnShelfBtn = false;
                }
                else if (currentItemLocation.QtyInStock <= currentItemLocation.ItemShelfsLocations.Sum(x => x.Quantity)) //artikulat e raspredelen po raftove
                {
                    showPutOnShelfBtn = false;
                }
                else
                {
                    showPutOnShelfBtn = true;
                }
                // showPutOnShelfBtn is a plain field, so the binding re-reads the button
                // visibility only after this notification.
                OnPropertyChanged(nameof(IsVisibleButtonPutOnShelf));

                UnlocatedQty = (currentItemLocation.QtyInStock - currentItemLocation.ItemShelfsLocations.Sum(x => x.Quantity)).ToString("G29");
            }
            catch (Exception ex)
            {
                ShowAlert(ex.Message ?? "", "Грешка", "Ok");
            }
        }

        /// <summary>
        /// Unlike ShelfOperations, this sets no source shelf, so Relocation uses whatever
        /// FromShelfId holds. After ShelfOperations has reset it, that is null, and the quantity is
        /// then checked against total stock instead of a single shelf.
        /// </summary>
        public async Task PutOnShelf()
        {
            try
            {
                await ShowToShelfPopUp();
                if (ToShelfId != null)
                {
                    var relocationResult = await Relocation();
                    if (relocationResult.Code < 0)
                        throw new Exception(relocationResult.Message);
                    if (relocationResult.Code == 0)
                    {
                        await OpenRelocationConfirmationPage();
                    }
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Внимание", "Продължи");
            }
            finally
            {
                // Resets only the target fields. The source shelf and Quantity are cleared by
                // ShelfOperations' own cleanup.
                HideLoading();
                IsBusy = false;
                ToShelfCode = null;
                ToShelfId = null;
            }
        }

        /// <summary>
        /// Returns -1 when busy or on an unexpected error, and that case is not alerted here.
        /// Returns 2 after an InvalidOperationException from the input checks, which is alerted
        /// here. Otherwise it returns the service's own result. Callers treat below zero as an
        /// error, zero as success, and other codes as already handled.
        /// </summary>
        private async Task<BaseResultModel> Relocation()
        {
            BaseResultModel result = new BaseResultModel();
            try
            {
                if (IsBusy)
                {
                    result.Code = -1;
                    return result;
                }
                IsBusy = true;
                SerialNo = "";
                string scanResult = "";
                RelocationRequestModel rq = new RelocationRequestModel();

                // For tracked items a single serial number moves. It must exist for this item, sit
                // on FromShelfId and have a Direction of at least 1.
                if (currentItemLocation.ItemTracking)
                {
                    await UpdateItemSerialNumbersCollection();
                    BaseScanBarcodePage newPage = new BaseScanBarcodePage("Избор на сериен номер", "Моля, въведете сериен номер.", "Моля, попълнете сериен номер.", false);
                    await Navigation.PushAsync(newPage);
                    scanResult = await newPage.ReturnPageResult();
                    await Navigation.PopAsync();
                    var ser = itemSerials.ItemSerialsNo.FirstOrDefault(x => (x.Item_Id == ItemId && x.SerialNo == scanResult));
                    if (ser == null)
                        throw new InvalidOperationException($"Няма сериен номер " + scanResult + " за артикул " + ItemId + ".");
                    if (ser.ShelfId != FromShelfId)
                        throw new InvalidOperationException($"Сериен номер " + scanResult + " не е на рафт " + FromShelfCode);
                    if (ser.Direction < 1)
                        throw new InvalidOperationException("Няма наличност за сериен номер  " + scanResult + " на рафт " + FromShelfCode);
                    SerialNo = ser.SerialNo;
                }
                else
                {
                    BaseScanBarcodePage newPage = new BaseScanBarcodePage("Попълване на количество", "Моля, въведете количество.", "Моля, попълнете количество.", true);
                    await Navigation.PushAsync(newPage);
                    scanResult = await newPage.ReturnPageResult();
                    await Navigation.PopAsync();
                    if (string.IsNullOrEmpty(scanResult))
                        throw new InvalidOperationException("Не сте въвели количество!");
                    // A failed parse leaves quantity at 0, which passes both stock checks below.
                    decimal quantity = 0.0M;
                    decimal.TryParse(scanResult, out quantity);
                    Quantity = quantity;
                    // With a matching source shelf, the amount is capped by that shelf's quantity.
                    // With no match, for example when FromShelfId is null, it is capped by total
                    // stock. Example: a shelf holding 4 rejects an entry of 5; with no shelf and
                    // stock 10, an entry of 5 passes.
                    var s = currentItemLocation.ItemShelfsLocations.FirstOrDefault(x => x.Id == FromShelfId);
                    if (s != null && s.Quantity < Quantity)
                        throw new InvalidOperationException("Няма достатъчно количество на избраният рафт!");

                    if (s == null && currentItemLocation.QtyInStock < Quantity)
                        throw new InvalidOperationException("Няма достатъчно количество от избраният артикул. Налично количество " + currentItemLocation.QtyInStock.ToString("G29") + "!");
                }
                // A serial-number move always sends quantity 1; otherwise the entered Quantity is
                // sent.
                if (!string.IsNullOrEmpty(SerialNo))
                    rq.Quanty = 1;
                else
                    rq.Quanty = Quantity;
                rq.OldShelfId = FromShelfId;
                rq.NewShelfId = ToShelfId;
                rq.ItemIds = currentItemLocation.ItemId;
                rq.BusinessGroup_Id = localBusinessGroup.Id;
                rq.User_Id = localUser.Id;
                rq.Serial = SerialNo;
                ShowLoading(SharedResources.PleaseWait);
                result = await locationService.ItemRelocation(rq);
                return result;
            }
            catch (InvalidOperationException ex)
            {
                await ShowAlertAsync(ex.Message, "Внимание", "Продължи");
                result.Code = 2; result.Message = ex.Message;
                return result;
            }
            catch (Exception ex)
            {
                result.Code = -1; result.Message = ex.Message;
                return result;
            }
            finally
            {
                HideLoading();
                IsBusy = false;

            }
        }

        /// <summary>
        /// Requests this item's serial numbers using the LocalData user and business group. It uses
        /// the ItemId property, which UpdateContent keeps in step with currentItemLocation. A
        /// failure is alerted and leaves itemSerials unchanged.
        /// </summary>
        private async Task UpdateItemSerialNumbersCollection()
        {
            try
            {
                GetRelocationItemSerialNoForShelfsRequestModel itemsForShelfRequestModel = new GetRelocationItemSerialNoForShelfsRequestModel();
                itemsForShelfRequestModel.Item_Id = ItemId;
                itemsForShelfRequestModel.User_Id = LocalData.User.Id;
                itemsForShelfRequestModel.BusinessGroup_Id = LocalData.BusinessGroup.Id;
                itemSerials = await locationService.GetRelocationItemSerialNoForShelfs(itemsForShelfRequestModel);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message ?? "", "Грешка", "Ok");
            }
        }

        #endregion Methods
    }
}

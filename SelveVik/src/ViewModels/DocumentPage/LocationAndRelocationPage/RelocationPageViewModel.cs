using Acr.UserDialogs;
using SelveVik.Models.Documents.Relocation;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Locations;
using SelveVik.Services.Models.Locations.Enums;
using SelveVik.Services.Models.Locations.RequestModels;
using SelveVik.Services.Models.Locations.ResultModels;
using SelveVik.Services.Services;
using SelveVik.ViewModels.Base;
using SelveVik.Views.Documents.BasePage;
using SelveVik.Views.Documents.LocationAndRelocation.Relocation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage.LocationAndRelocationPage
{
    /// <summary>
    /// Relocation of several items from one shelf to another. The user picks the source shelf and
    /// the target shelf (button or scanned "#code"), then searches or scans items and enters a
    /// quantity or marks serial numbers for each; "Релокирай" moves the collected lines and shows
    /// RelocationItemsConfirmationPage. An item found before a source shelf is chosen opens
    /// RelocationItemDetailedPage, which moves that one item or puts its unlocated stock on a shelf.
    /// </summary>
    public class RelocationPageViewModel : BaseViewModel
    {
        #region Fields

        private readonly LoctionService locationService;
        private readonly DocumentService documentService;
        /// <summary>
        /// Set per search and read again when the found item is picked.
        /// </summary>
        private ItemLocationSearchTypes itemLocationSearchType;
        private Shelf fromShelf;
        private Shelf toShelf;
        /// <summary>
        /// Lines to relocate, in the order they were added; ItemsQuantityCollection shows them.
        /// </summary>
        private readonly List<RelocationLine> relocationLines;
        private string searchText;

        #endregion Fields

        #region Constructors

        public RelocationPageViewModel(INavigation navigation)
        {
            Navigation = navigation;

            locationService = new LoctionService(apiUrlAddress);
            documentService = new DocumentService(apiUrlAddress);

            relocationLines = new List<RelocationLine>();
            ItemsQuantityCollection = new ObservableCollection<ItemRelocationModel>();

            SearchCommand = new Command<string>(async (searchQuery) => await ScannerBarcodeOperations(searchQuery));
            BtnFromShelfCommand = new Command(async () => await SelectShelf(true), () => true);
            BtnToShelfCommand = new Command(async () => await SelectShelf(false), () => true);
            BtnRelocationCommand = new Command(async () => await Relocate(), () => true);
        }

        #endregion Constructors

        #region Commands

        public ICommand SearchCommand { get; set; }

        public Command BtnFromShelfCommand { get; set; }

        public Command BtnToShelfCommand { get; set; }

        public Command BtnRelocationCommand { get; set; }

        #endregion Commands

        #region Properties

        /// <summary>
        /// The page keeps this instance as its list's ItemsSource, so it is only cleared and
        /// refilled, never replaced.
        /// </summary>
        public ObservableCollection<ItemRelocationModel> ItemsQuantityCollection { get; set; }

        public string SearchText
        {
            get { return searchText; }
            set
            {
                SetProperty(ref searchText, value);
            }
        }

        public string FromShelfText => fromShelf == null ? "Изберете рафт, от който да релокирате" : "От рафт: " + fromShelf.ShelfCode;

        /// <summary>
        /// A colour name or an application resource key, turned into a colour by
        /// LabelTextColorConverter.
        /// </summary>
        public string FromShelfColor => fromShelf == null ? "TextColorPrimaryDark" : "Green";

        public string ToShelfText => toShelf == null ? "Изберете рафт, на който да релокирате" : "Към рафт: " + toShelf.ShelfCode;

        public string ToShelfColor => toShelf == null ? "TextColorPrimaryDark" : "Green";

        public bool IsVisibleBtnRelocation => fromShelf != null && toShelf != null && relocationLines.Any();

        public bool ShowItemsQuantity => relocationLines.Any();

        #endregion Properties

        #region Methods

        /// <summary>
        /// Handles a scanned or searched code. With shelves in use, a "#" code is a shelf: it
        /// becomes the source shelf while none is chosen and the target shelf after that. Any
        /// other code is an item; a leading "^" marks a scanned barcode.
        /// </summary>
        public async Task ScannerBarcodeOperations(string searchText)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(searchText))
                    return;

                itemLocationSearchType = ItemLocationSearchTypes.SearchByString;

                if (searchText.StartsWith("^") && searchText.Length > 1)
                {
                    searchText = searchText.TrimStart('^');
                    itemLocationSearchType = ItemLocationSearchTypes.SearchByBarCode;
                }

                searchText = searchText.Trim();

                if (useShelfs && searchText.StartsWith("#"))
                    await ShelfOperations(searchText, fromShelf == null);
                else
                    await ItemOperations(searchText);
            }
            catch (Exception exception)
            {
                await ShowAlertAsync(exception.Message, "Грешка", "Ok");
            }
            finally
            {
                SearchText = null;
                HideLoading();
            }
        }

        /// <summary>
        /// Asks for a shelf code on a scan page and sets it as the source or target shelf. Leaving
        /// the scan page with Back changes nothing.
        /// </summary>
        private async Task SelectShelf(bool isFromShelf)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            BaseScanBarcodePage scanPage = new BaseScanBarcodePage("Сканиране на рафт",
                isFromShelf ? "Моля, сканирайте рафт, от който да релокирате артикули." : "Моля, сканирайте рафт, на който да релокирате артикулите.",
                "Моля, сканирайте рафт.", false);
            string shelfCode = await PushPageForResult(scanPage, scanPage.ReturnPageResult());
            IsBusy = false;

            if (!string.IsNullOrEmpty(shelfCode))
                await ShelfOperations(shelfCode, isFromShelf);
        }

        /// <summary>
        /// Checks the shelf on the server and sets it. Source and target must differ. A new source
        /// shelf drops the collected lines, since they were checked against the old one.
        /// </summary>
        private async Task ShelfOperations(string shelfCode, bool isFromShelf)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);

                Shelf shelf = await GetShelf(shelfCode);

                if (isFromShelf)
                {
                    if (toShelf != null && toShelf.Id == shelf.Id)
                        throw new Exception($"Рафт {shelf.ShelfCode} е избран като рафт, на който да релокирате!");

                    if (fromShelf != null && fromShelf.Id != shelf.Id && relocationLines.Any())
                    {
                        relocationLines.Clear();
                        CreateItemsQuantityCollection();
                        ShowToast("Избраните артикули от рафт " + fromShelf.ShelfCode + " са премахнати.", 2.5);
                    }

                    fromShelf = shelf;
                }
                else
                {
                    if (fromShelf != null && fromShelf.Id == shelf.Id)
                        throw new Exception($"Рафт {shelf.ShelfCode} е избран като рафт, от който да релокирате!");

                    toShelf = shelf;
                }

                UpdateContent();
            }
            catch (Exception exception)
            {
                await ShowAlertAsync(exception.Message, "Внимание", "Продължи");
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Looks the shelf up as the item pages do (Documents/GetShelf); its description is shown
        /// on the confirmation page.
        /// </summary>
        private async Task<Shelf> GetShelf(string shelfCode)
        {
            var shelfResult = await documentService.GetShelf(new GetShelfRequestModel
            {
                BusinessGroup_Id = localBusinessGroup.Id,
                User_Id = localUser.Id,
                ShelfCode = shelfCode,
                Type = 0
            });

            if (shelfResult.Code != 1)
                throw new Exception("Грешка с взимане на рафтовете! " + shelfResult.Message);
            if (shelfResult.Shelf == null || shelfResult.Shelf.Id == null)
                throw new Exception($"Не е намерен рафт с код {shelfCode}! Моля, проверете сканирания етикет. {shelfResult.Message}".Trim());

            return shelfResult.Shelf;
        }

        /// <summary>
        /// Empty text does nothing. One match is picked at once; several are offered by ItemId.
        /// </summary>
        private async Task ItemOperations(string searchText)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);

                var itemLocationsResult = await GetItemLocations(searchText);
                if (itemLocationsResult.Code != 1)
                    throw new Exception(itemLocationsResult.Message);
                if (itemLocationsResult.ItemLocations == null || !itemLocationsResult.ItemLocations.Any())
                    throw new Exception("В базата не е намерен артикул с код/баркод № " + searchText);

                if (itemLocationsResult.ItemLocations.Count == 1)
                {
                    // Cleared because SelectItem returns at once while IsBusy is set.
                    IsBusy = false;
                    await SelectItem(itemLocationsResult.ItemLocations.First());
                    return;
                }

                var actionSheetConfiguration = new ActionSheetConfig();
                var actionSheetOptionsList = new List<ActionSheetOption>();
                foreach (var itemLocation in itemLocationsResult.ItemLocations)
                {
                    actionSheetOptionsList.Add(new ActionSheetOption(itemLocation.ItemId, async () => await SelectItem(itemLocation)));
                }
                actionSheetConfiguration.Options = actionSheetOptionsList;
                actionSheetConfiguration.SetCancel("Отказ", null, null);
                actionSheetConfiguration.SetTitle("Избери артикул");
                // Not awaited: the option handler runs after the finally block below has cleared
                // IsBusy.
                UserDialogs.Instance.ActionSheet(actionSheetConfiguration);
            }
            catch (Exception exception)
            {
                await ShowAlertAsync(exception.Message, "Внимание", "Продължи");
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Without a source shelf the item page is opened. With one, the item must be on that
        /// shelf, and a quantity (or, for serial-tracked items, serial numbers) is added to the
        /// lines to relocate.
        /// </summary>
        private async Task SelectItem(ItemLocation itemLocation)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);

                // Barcode results are used as returned; text matches are fetched again by item id
                // to get their shelves.
                if (itemLocationSearchType != ItemLocationSearchTypes.SearchByBarCode)
                {
                    itemLocationSearchType = ItemLocationSearchTypes.SearchByItemId;

                    var itemLocationsResult = await GetItemLocations(itemLocation.ItemId);
                    if (itemLocationsResult.Code != 1)
                        throw new Exception("Грешка с взимане на артикул " + itemLocation.ItemId + "! " + itemLocationsResult.Message);
                    if (itemLocationsResult.ItemLocations == null || !itemLocationsResult.ItemLocations.Any())
                        throw new Exception("В базата не е намерен артикул с код/баркод № " + itemLocation.ItemId);

                    itemLocation = itemLocationsResult.ItemLocations.First();
                }

                HideLoading();

                if (fromShelf == null)
                {
                    await Navigation.PushAsync(new RelocationItemDetailedPage(itemLocation));
                    return;
                }

                Shelf itemShelf = itemLocation.ItemShelfsLocations?.FirstOrDefault(s => s.Id == fromShelf.Id);
                if (itemShelf == null || itemShelf.Quantity <= 0)
                    throw new Exception($"Артикул {itemLocation.ItemId} не е наличен на рафт {fromShelf.ShelfCode}!");

                if (itemLocation.ItemTracking)
                    await AddSerialNumbers(itemLocation.ItemId);
                else
                    await AddQuantity(itemLocation.ItemId, itemShelf.Quantity);
            }
            catch (Exception exception)
            {
                await ShowAlertAsync(exception.Message, "Внимание", "Продължи");
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Asks for a whole quantity, no more than the shelf holds minus what is already collected
        /// for this item, and adds it to the item's quantity line.
        /// </summary>
        private async Task AddQuantity(string itemId, decimal shelfQuantity)
        {
            RelocationLine line = relocationLines.FirstOrDefault(l => l.ItemId == itemId && l.SerialNo == null);
            decimal availableQuantity = shelfQuantity - (line?.Quantity ?? 0);

            if (availableQuantity <= 0)
                throw new Exception($"Цялото количество на артикул {itemId} от рафт {fromShelf.ShelfCode} вече е избрано за релокация!");

            BaseScanBarcodePage quantityPage = new BaseScanBarcodePage("Попълване на количество",
                $"Моля, въведете количество на артикул {itemId}. Налично на рафт {fromShelf.ShelfCode}: {availableQuantity.ToString("G29")} бр.",
                "Моля, попълнете количество.", true);
            string quantityText = await PushPageForResult(quantityPage, quantityPage.ReturnPageResult());

            if (string.IsNullOrEmpty(quantityText))
                return;

            // The relocation request carries a whole quantity.
            if (!int.TryParse(quantityText, out int quantity) || quantity <= 0)
                throw new Exception("Моля, въведете цяло количество, по-голямо от нула!");
            if (quantity > availableQuantity)
                throw new Exception("Няма достатъчно количество на избраният рафт!");

            if (line == null)
                relocationLines.Add(new RelocationLine { ItemId = itemId, Quantity = quantity });
            else
                line.Quantity += quantity;

            CreateItemsQuantityCollection();
            UpdateContent();
            ShowToast($"Добавени за релокация: {quantity} бр. от артикул {itemId}", 2.5);
        }

        /// <summary>
        /// Opens the serial numbers page for the item on the source shelf; that page checks each
        /// serial against the shelf. Serials already collected are not added twice.
        /// </summary>
        private async Task AddSerialNumbers(string itemId)
        {
            RelocationSerialNumbersPage serialNumbersPage = new RelocationSerialNumbersPage(fromShelf.Id, itemId, fromShelf.ShelfCode);
            Dictionary<string, string> serialNumbers = await PushPageForResult(serialNumbersPage, serialNumbersPage.ReturnRelocationSerialNumbersPageResult());

            if (serialNumbers == null || !serialNumbers.Any())
                return;

            int addedCount = 0;
            foreach (var serialNumber in serialNumbers)
            {
                if (relocationLines.Any(l => l.ItemId == itemId && l.SerialNo == serialNumber.Value))
                    continue;

                relocationLines.Add(new RelocationLine { ItemId = itemId, Quantity = 1, SerialNo = serialNumber.Value });
                addedCount++;
            }

            CreateItemsQuantityCollection();
            UpdateContent();
            ShowToast($"Добавени за релокация: {addedCount} серийни номера на артикул {itemId}", 2.5);
        }

        /// <summary>
        /// Sends one Location/ItemRelocation per line and stops at the first failure. Moved lines
        /// leave the list and are shown on RelocationItemsConfirmationPage; once every line is
        /// moved the shelves are cleared for the next relocation.
        /// </summary>
        private async Task Relocate()
        {
            // The button shows only once both shelves and some lines are chosen.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);

                Shelf relocatedFromShelf = fromShelf;
                Shelf relocatedToShelf = toShelf;
                List<RelocationLine> relocatedLines = new List<RelocationLine>();
                string errorMessage = null;

                foreach (var line in relocationLines.ToList())
                {
                    var relocationResult = await locationService.ItemRelocation(new RelocationRequestModel
                    {
                        BusinessGroup_Id = localBusinessGroup.Id,
                        User_Id = localUser.Id,
                        OldShelfId = relocatedFromShelf.Id,
                        NewShelfId = relocatedToShelf.Id,
                        ItemIds = line.ItemId,
                        Quanty = line.Quantity,
                        Serial = line.SerialNo ?? ""
                    });

                    // A negative code is a failure, as on the item relocation page.
                    if (relocationResult.Code < 0)
                    {
                        errorMessage = $"Грешка при релокация на артикул {line.ItemId}! {relocationResult.Message}";
                        break;
                    }

                    relocatedLines.Add(line);
                    relocationLines.Remove(line);
                }

                if (!relocationLines.Any())
                {
                    fromShelf = null;
                    toShelf = null;
                }

                CreateItemsQuantityCollection();
                UpdateContent();
                HideLoading();

                if (errorMessage != null)
                {
                    if (relocatedLines.Any())
                        errorMessage += $" Релокирани са {relocatedLines.Count} от {relocatedLines.Count + relocationLines.Count} реда.";

                    await ShowAlertAsync(errorMessage, "Грешка", "Ok");
                }

                if (relocatedLines.Any())
                {
                    // Entries "item^quantity^SN" for quantities and "item^1^serial" for serial
                    // numbers, as RelocationItemsConfirmationPageViewModel parses them.
                    string itemsQuantity = string.Join(";", relocatedLines.Select(l => l.SerialNo == null
                        ? $"{l.ItemId}^{l.Quantity}^SN"
                        : $"{l.ItemId}^1^{l.SerialNo}"));

                    await Navigation.PushAsync(new RelocationItemsConfirmationPage(itemsQuantity, relocatedToShelf.ShelfCode, relocatedFromShelf.ShelfCode,
                        relocatedFromShelf.Description, relocatedToShelf.Description));
                }
            }
            catch (Exception exception)
            {
                await ShowAlertAsync(exception.Message, "Внимание", "Продължи");
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Pushes a page that hands back a result and waits for it. Leaving the page with Back
        /// gives the default value instead of waiting forever. The page is popped if it is still
        /// on top.
        /// </summary>
        private async Task<T> PushPageForResult<T>(Page page, Task<T> pageResult)
        {
            var pageClosed = new TaskCompletionSource<T>();
            EventHandler onDisappearing = (sender, e) => pageClosed.TrySetResult(default(T));

            await Navigation.PushAsync(page);
            page.Disappearing += onDisappearing;

            try
            {
                var finishedTask = await Task.WhenAny(pageResult, pageClosed.Task);
                return await finishedTask;
            }
            finally
            {
                page.Disappearing -= onDisappearing;

                if (Navigation.NavigationStack.LastOrDefault() == page)
                    await Navigation.PopAsync();
            }
        }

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
        /// Rebuilds the shown rows from the lines: "N бр." for a quantity, "SN serial" for a
        /// serial number.
        /// </summary>
        private void CreateItemsQuantityCollection()
        {
            ItemsQuantityCollection.Clear();
            foreach (var line in relocationLines)
            {
                ItemsQuantityCollection.Add(new ItemRelocationModel
                {
                    ItemId = line.ItemId,
                    QuantityOrSerialNum = line.SerialNo == null ? line.Quantity + " бр." : "SN " + line.SerialNo
                });
            }
        }

        /// <summary>
        /// Raises every property computed from the shelves and the lines.
        /// </summary>
        private void UpdateContent()
        {
            OnPropertyChanged(nameof(FromShelfText));
            OnPropertyChanged(nameof(FromShelfColor));
            OnPropertyChanged(nameof(ToShelfText));
            OnPropertyChanged(nameof(ToShelfColor));
            OnPropertyChanged(nameof(IsVisibleBtnRelocation));
            OnPropertyChanged(nameof(ShowItemsQuantity));
        }

        #endregion Methods

        /// <summary>
        /// One line to relocate: a quantity of an item, or one serial number (SerialNo set,
        /// Quantity 1).
        /// </summary>
        private class RelocationLine
        {
            public string ItemId { get; set; }
            public int Quantity { get; set; }
            public string SerialNo { get; set; }
        }
    }
}

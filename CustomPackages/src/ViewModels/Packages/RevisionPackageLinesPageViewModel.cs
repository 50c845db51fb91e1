/*
 * View model for a package revision screen. It lists the current box's lines from the shared
 * VelvaLixData.LocalData.AllBoxItems and lets the user search by item code or by barcode, where a
 * leading '^' marks a barcode. A match in the current box opens a detail page for that item. With
 * no match there, the same query is sent again against other boxes, and any hit raises a warning
 * to move the item. OpenReference passes the lines whose quantity and scanned quantity differ to
 * an end-of-revision page, and closes this page when that page reports success. IsBusy keeps
 * searches from overlapping, and FocusSearchBar lets the view refocus its search bar after an
 * error.
 */
using Acr.UserDialogs;
using CustomPackages.Views.Packages;
using SelveVik.Models.Documents.Enums;
using SelveVik.Models.Settings;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Custom.VelvaLix.RequestModels;
using SelveVik.Services.Services.Custom.VelvaLix;
using SelveVik.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using CustomPackages.UserInterface.ListViews.Models;
using CustomPackages.Resources;

namespace CustomPackages.ViewModels.Packages
{
    public class RevisionPackageLinesPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Set by the view. It is invoked with true through RaiseEventToCall_FocusSearchBar after a
        /// failed search, and the null-conditional call means nothing happens if no handler is
        /// assigned.
        /// </summary>
        public Action<bool> FocusSearchBar;
        private readonly VelvaLixService service;
        List<ItemInBox> itemLines;
        List<ItemInBox> foundItems;
        public string searchText;
        public EndingWithDifferencesTypes endingWithDifferencesType;
        private string boxNo;
        /// <summary>
        /// 1 when the raw query started with '^' (barcode scan), 0 otherwise. It is sent as
        /// ScanType and selects the barcode or code wording of the error messages.
        /// </summary>
        private byte _scanType;
        /// <summary>
        /// The box under revision. Its BoxNo is the box id in both search requests and appears in
        /// the title and alerts.
        /// </summary>
        protected BoxVelvaLix currentBox;
        string usersCount;
        public RevisionPackageLinesPageViewModel(INavigation navigation, BoxVelvaLix currentBox)
        {
            Navigation = navigation;
            this.currentBox = currentBox;
            service = new VelvaLixService(apiUrlAddress);
            ItemsCollection = new ObservableCollection<ItemInBoxLVModel>();
            foundItems = new List<ItemInBox>();
            ItemLines = new List<ItemInBox>();

            OpenReferenceCommand = new Command(async () => await OpenReference(), () => true);
            SearchCommand = new Command<string>(async (searchQuery) => await SearchOperations(searchQuery));
            // The title is a fixed label prefix followed by the box number.
            BoxNo = $"Пакет: {this.currentBox.BoxNo}";
        }
        public ObservableCollection<ItemInBoxLVModel> ItemsCollection { get; set; }
        public Command OpenReferenceCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        /// <summary>
        /// Has no backing field, so it is only refreshed when the ItemLines setter raises a change
        /// for it. The list shows only while there is at least one line.
        /// </summary>
        public bool IsVisibleSlListView { get { return ItemLines.Count > 0; } }
        public string SearchText
        {
            get { return searchText; }
            set { SetProperty(ref searchText, value); }
        }
        public List<ItemInBox> ItemLines
        {
            get { return itemLines; }
            set
            {
                SetProperty(ref itemLines, value);
                OnPropertyChanged(nameof(IsVisibleSlListView));
            }
        }
        public string BoxNo
        {
            get { return boxNo; }
            set { SetProperty(ref boxNo, value); }
        }
        public string UsersCount
        {
            get { return usersCount; }
            set { SetProperty(ref usersCount, value); }
        }
        /// <summary>
        /// Fills the list from the shared VelvaLixData.LocalData.AllBoxItems, which the package
        /// search screen sets before opening this page; no request is made here.
        /// </summary>
        public async Task CreateUpdatePageCollection()
        {
            try
            {
                ShowLoading(SharedResources.PleaseWait);
                var businessUnitResult = VelvaLixData.LocalData.AllBoxItems;
                // ItemLines gets the same list object as the shared data, not a copy. The row
                // collection is cleared before refilling so repeated calls do not duplicate rows.
                ItemLines = businessUnitResult;
                ItemsCollection.Clear();
                CreateUpdateCollection(businessUnitResult);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
                // If loading fails, the error is shown and the page is closed.
                await Navigation.PopAsync(true);
            }
            finally
            {
                HideLoading();
            }
        }
        public async Task OpenItemDetails(ItemInBox currentItem)
        {
            try
            {
                ShowLoading(SharedResources.PleaseWait);
                await Navigation.PushAsync(new RevisionPackageDetailedPage(currentItem, currentBox), true);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
                // Also clears IsBusy. When called from SearchOperations, this happens before that
                // method's own finally block runs.
                IsBusy = false;
            }
        }
        public async Task ShowMsgForItemNotFoundInbox(ItemInBox docLine)
        {
            // Warns that the item is not in this box and asks the user to move it. The single
            // button lets the user continue.
            await ShowAlertAsync($"Артикул с номер: {docLine.Item_Id} " + $" не се намира в пакет: {currentBox.BoxNo}." + $" Моля, преместете го.", "Внимание", "Продължи");
        }
        public async Task SearchOperations(string searchText)
        {
            // Drops a query that arrives while a previous search is still running.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);
                // The scan type is taken from the untrimmed query. For example, "^12345" gives
                // scan type 1 and query "12345". A lone "^" is left as is and fails the length
                // check. A null query throws here and ends in the catch block as an alert.
                _scanType = searchText.StartsWith("^") ? (byte)1 : (byte)0;
                if (searchText.StartsWith("^") && searchText.Length > 1)
                    searchText = searchText.TrimStart('^').Trim();
                // At least three characters are required after trimming. For example, "^ab"
                // becomes "ab" (length 2) and is rejected as an invalid barcode.
                if (searchText.Length < 3)
                    throw new Exception(_scanType == 1 ? "Невалиден баркод на артикул!" : "Невалиден код на артикул!");
                // SearchType 0 restricts the lookup to the current box.
                var itemsInBoxResult = await service.GetItemsInBox(new GetItemsInBoxRequestModel()
                {
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id,
                    BoxId = currentBox.BoxNo,
                    ItemId = searchText,
                    SearchType = 0,
                    ScanType = _scanType,
                });
                // Only Code 1 counts as success. Any other code turns the service message into an
                // alert.
                if (itemsInBoxResult.Code != 1)
                    throw new Exception(itemsInBoxResult.Message);
                foundItems = itemsInBoxResult.Items;
                if (foundItems.Count > 0)
                {
                    // If every result has the same Item_Id, even across several lines, the first
                    // line is opened directly. Otherwise the user picks from an action sheet.
                    if (foundItems.Select(e => e.Item_Id).Distinct().ToList().Count == 1)
                    {
                        await OpenItemDetails(foundItems.FirstOrDefault());/*first result item*/
                        return;
                    }
                    /*select from list*/
                    var actionConfig = new ActionSheetConfig();
                    var actionOptions = new List<ActionSheetOption>();
                    // One option is added per result line, not per distinct Item_Id, and each
                    // option opens the details for its own line.
                    foreach (var itm in foundItems)
                        actionOptions.Add(new ActionSheetOption(itm.Item_Id, async () => await OpenItemDetails(itm), null));
                    actionConfig.Options = actionOptions;
                    actionConfig.SetCancel("Отказ", null, null);
                    actionConfig.SetTitle("Избери артикул");
                    // The action sheet is not awaited. The method returns at once, the finally
                    // block clears loading and IsBusy, and the chosen option's handler runs later.
                    UserDialogs.Instance.ActionSheet(actionConfig);
                    return;
                }
                else
                {
                    /*search in other boxes*/
                    var getItemInBoxesResult = await service.GetItemsInBox(new GetItemsInBoxRequestModel()
                    {
                        BusinessGroup_Id = localBusinessGroup.Id,
                        User_Id = localUser.Id,
                        BoxId = currentBox.BoxNo,
                        ItemId = searchText,
                        SearchType = 1,/*search in other boxes*/
                        ScanType = _scanType,
                    });
                    if (getItemInBoxesResult.Code != 1)
                        throw new Exception(getItemInBoxesResult.Message);
                    foundItems = getItemInBoxesResult.Items;
                    if (foundItems.Count > 0)
                    {
                        if (foundItems.Select(e => e.Item_Id).Distinct().ToList().Count == 1)
                        {
                            // A single distinct item found elsewhere gets the move warning
                            // directly. Several items get a picker whose options each show the
                            // warning.
                            await ShowMsgForItemNotFoundInbox(foundItems.FirstOrDefault());/*first result item*/
                            return;
                        }
                        /*select from list*/
                        var actionConfig = new ActionSheetConfig();
                        var actionOptions = new List<ActionSheetOption>();
                        foreach (var itm in foundItems)
                            actionOptions.Add(new ActionSheetOption(itm.Item_Id, async () => await ShowMsgForItemNotFoundInbox(itm), null));
                        actionConfig.Options = actionOptions;
                        actionConfig.SetCancel("Отказ", null, null);
                        actionConfig.SetTitle("Избери артикул");
                        UserDialogs.Instance.ActionSheet(actionConfig);
                        return;
                    }
                    else
                        throw new Exception(_scanType == 1 ? "Не e намерен артикул по търсения баркод: " + searchText + "!" : "Не e намерен артикул по търсения код: " + searchText + "!");
                }
            }
            catch (Exception ex)
            {
                // Asks the view to refocus the search bar before the error alert is shown.
                RaiseEventToCall_FocusSearchBar(true);
                await ShowAlertAsync(ex.Message, "Грешка", "Продължи");
            }
            finally
            {
                // Runs on every outcome, so the search field is always emptied after a query.
                SearchText = null;
                HideLoading();
                IsBusy = false;
            }
        }
        /// <summary>
        /// Maps each line to a row model and appends it. It does not clear first, so callers must
        /// clear ItemsCollection themselves.
        /// </summary>
        private void CreateUpdateCollection(List<ItemInBox> items)
        {
            foreach (var i in items)
            {
                ItemsCollection.Add(new ItemInBoxLVModel()
                {
                    ItemId = i.Item_Id,
                    ItemDesc = i.Item_Desc,
                    BoxNo = i.BoxNo,
                    Quantity = i.Quantity,
                    ScannedQty = i.ScannedQty,

                });
            }
        }
        public async Task OpenReference()
        {
            try
            {
                // Keeps only lines with differences. For example, quantity 5 with 3 scanned is
                // included, while 4 with 4 scanned is left out.
                List<ItemInBox> lines = VelvaLixData.LocalData.AllBoxItems.Where(e => e.Quantity != e.ScannedQty).ToList();
                EndRevisionPackagePage page = new EndRevisionPackagePage(currentBox, lines);
                await Navigation.PushAsync(page);

                // Waits for the pushed page to report its result. On true, this page is closed and
                // a success message with the box number is shown.
                if (await page.ReturnPageResult())
                {
                    await Navigation.PopAsync();
                    await ShowAlertAsync(string.Format(PackagesResource.RevisionSuccess, currentBox.BoxNo), "", "Ок");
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
        void RaiseEventToCall_FocusSearchBar(bool result) => FocusSearchBar?.Invoke(result);

    }
}

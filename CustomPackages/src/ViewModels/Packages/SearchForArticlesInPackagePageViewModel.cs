/*
 * View model for looking up which boxes hold an item. A code or '^'-prefixed barcode is sent to
 * GetAvailItemsInBoxes, and an empty result or a non-success code ends in an error alert. When all
 * results share one Item_Id, FilterItems runs at once; otherwise an action sheet lets the user
 * choose. FilterItems narrows the stored results to the chosen item and sets the header fields,
 * then CreateUpdateItemsCollection rebuilds the rows and the visibility flags.
 */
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
using Xamarin.Forms;
using Acr.UserDialogs;
using CustomPackages.UserInterface.ListViews.Models;

namespace CustomPackages.ViewModels.Packages
{
    public class SearchForArticlesInPackagePageViewModel : BaseViewModel
    {
        private readonly VelvaLixService service;
        /// <summary>
        /// Holds the last service result. FilterItems then replaces it with only the lines of the
        /// chosen item.
        /// </summary>
        List<ItemInBox> foundItems;
        private byte scanType;
        public Action<bool> FocusSearchBar;
        string searchText;
        string itemId;
        string description;
        bool isVisibleItemInfo;
        public SearchForArticlesInPackagePageViewModel(INavigation navigation)
        {
            Navigation = navigation;

            service = new VelvaLixService(apiUrlAddress);
            foundItems = new List<ItemInBox>();
            ItemsCollection = new ObservableCollection<ItemInBoxLVModel>();

            SearchCommand = new Command<string>(async (searchQuery) => await SearchOperations(searchQuery));
        }
        public Command SearchCommand { get; set; }
        public ObservableCollection<ItemInBoxLVModel> ItemsCollection { get; set; }
        public string SearchText
        {
            get { return searchText; }
            set { SetProperty(ref searchText, value); }
        }
        public string ItemId
        {
            get { return itemId; }
            set { SetProperty(ref itemId, value); }
        }
        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }
        public bool IsVisibleItemInfo
        {
            get { return isVisibleItemInfo; }
            set { SetProperty(ref isVisibleItemInfo, value); }
        }
        /// <summary>
        /// Computed from Description. It is refreshed explicitly in CreateUpdateItemsCollection
        /// after Description changes.
        /// </summary>
        public bool IsVisibleDescription
        {
            get { return !string.IsNullOrWhiteSpace(Description); }
        }
        public async Task SearchOperations(string searchText)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);
                // Same '^' rule as the revision screen. For example, "^7" becomes "7" and is
                // rejected by the two-character minimum below.
                scanType = searchText.StartsWith("^") ? (byte)1 : (byte)0;
                if (searchText.StartsWith("^") && searchText.Length > 1)
                    searchText = searchText.TrimStart('^').Trim();
                if (searchText.Length < 2)
                    throw new Exception("Моля сканирайте баркод или въведете код на артикул!");
                var getItemResult = await service.GetAvailItemsInBoxes(new GetAvailItemsInBoxesRequestModel()
                {
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id,
                    ItemId = searchText,
                    ScanType = scanType,
                });
                if (getItemResult.Code != 1)
                    throw new Exception(getItemResult.Message);
                // An empty result is turned into an error with barcode or code wording.
                if (getItemResult.Items.Count < 1)
                    throw new Exception(scanType == 1 ? "Не e намерен артикул по търсения баркод: " + searchText + "!" : "Не e намерен артикул по търсения код: " + searchText + "!");
                foundItems = getItemResult.Items;
                if (foundItems.Select(e => e.Item_Id).Distinct().ToList().Count == 1)
                {
                    await FilterItems(foundItems.FirstOrDefault()); /*first result item*/
                    return;
                }
                /*select from list*/
                var actionConfig = new ActionSheetConfig();
                var actionOptions = new List<ActionSheetOption>();
                foreach (var itm in foundItems)
                    actionOptions.Add(new ActionSheetOption(itm.Item_Id, async () => await FilterItems(itm), null));
                actionConfig.Options = actionOptions;
                actionConfig.SetCancel("Отказ", null, null);
                actionConfig.SetTitle("Избери артикул");
                // The action sheet is not awaited, so the finally block runs before the user
                // chooses.
                UserDialogs.Instance.ActionSheet(actionConfig);
            }
            catch (Exception ex)
            {
                // Hides the item panel on any error. Rows from an earlier search remain in
                // ItemsCollection but are no longer shown.
                IsVisibleItemInfo = false;
                RaiseEventToCall_FocusSearchBar(true);
                await ShowAlertAsync(ex.Message, "Грешка", SharedResources.Contunue);
            }
            finally
            {
                SearchText = string.Empty;
                IsBusy = false;
                HideLoading();
            }
        }
        /// <summary>
        /// The parameter shadows the field, so this.foundItems refers to the stored results. The
        /// method contains no await and completes synchronously.
        /// </summary>
        private async Task FilterItems(ItemInBox foundItems)
        {
            // For example, results for item A in boxes 1 and 2 and item B in box 3 shrink to the
            // two A lines when A is chosen.
            this.foundItems = this.foundItems.Where(x => x.Item_Id == foundItems.Item_Id).ToList();
            ItemId = foundItems.Item_Id;
            Description = foundItems.Item_Desc;
            CreateUpdateItemsCollection();
        }
        private void CreateUpdateItemsCollection()
        {
            // Rebuilds the list from scratch. Unlike the revision screen, ScannedQty is not copied
            // into the rows.
            ItemsCollection.Clear();
            foreach (var i in foundItems)
            {
                ItemsCollection.Add(new ItemInBoxLVModel()
                {
                    ItemId = i.Item_Id,
                    ItemDesc = i.Item_Desc,
                    BoxNo = i.BoxNo,
                    Quantity = i.Quantity,

                });
            }
            OnPropertyChanged(nameof(IsVisibleDescription));
            // The panel shows only when at least one row was added.
            IsVisibleItemInfo = ItemsCollection.Count > 0;
        }
        void RaiseEventToCall_FocusSearchBar(bool result) => FocusSearchBar?.Invoke(result);
    }
}

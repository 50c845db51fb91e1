/*
 * Collects the serial numbers a user marks for relocating one item from one shelf. Each search or
 * scan goes through MarkItemSerialNo. That method reloads the item's serials from the location
 * service and checks the entered number against that list. On success it records the serial in
 * ItemSerialNumberSource, keyed by serial id. DeleteItemSerialNo removes an entry by id. After
 * either change the dictionary is copied into ItemSerialNumbersCollection for the view, and errors
 * at each step are shown as alerts rather than passed to the caller.
 */
using static SelveVik.AWMSData;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Locations.RequestModels;
using SelveVik.Services.Models.Locations.ResultModels;
using SelveVik.Services.Services;
using SelveVik.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage.LocationAndRelocationPage
{
    public class RelocationSerialNumbersViewModel : BaseViewModel
    {
        private string shelfId;

        private string itemId;

        private string shelfCode;

        /// <summary>
        /// Marked serials, keyed by serial id with the serial text as value. Because Dictionary.Add
        /// throws on a duplicate key, the same serial cannot be marked twice.
        /// </summary>
        private Dictionary<string, string> itemSerialNumberSource;

        /// <summary>
        /// Latest serial list from the service, replaced on every mark so checks run against
        /// current data. It starts as an empty result model so it is not null before the first
        /// load.
        /// </summary>
        private GetRelocationItemSerialNoForShelfResultModel itemSerials;

        private LoctionService locationService;

        public RelocationSerialNumbersViewModel(INavigation navigation, string shelfId, string itemId, string shelfCode)
        {
            Navigation = navigation;
            ShelfId = shelfId;
            ItemId = itemId;
            ShelfCode = shelfCode;
            itemSerials = new GetRelocationItemSerialNoForShelfResultModel();
            locationService = new LoctionService(apiUrlAddress);
            // Search and scan input from the view is routed straight to MarkItemSerialNo with the
            // entered text.
            SearchCommand = new Command<string>(async searchQuery => await MarkItemSerialNo(searchQuery));
            ItemSerialNumbersCollection = new ObservableCollection<SerialNumber>();
            ItemSerialNumberSource = new Dictionary<string, string>();
        }

        public ObservableCollection<SerialNumber> ItemSerialNumbersCollection { get; set; }

        public ICommand SearchCommand { get; set; }

        public ICommand DeleteCommand { get; set; }

        public Command BtnRelocationCommand { get; set; }

        public string ShelfId
        {
            get
            {
                return shelfId;
            }
            set
            {
                shelfId = value;
            }
        }

        public string ItemId
        {
            get
            {
                return itemId;
            }
            set
            {
                SetProperty(ref itemId, value);
            }
        }

        private string searchText;
        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                SetProperty(ref searchText, value);
            }
        }

        private string description;
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                SetProperty(ref description, value);
            }
        }

        private string markedQuantityFormatted;
        public string MarkedQuantityFormatted
        {
            get
            {
                return markedQuantityFormatted;
            }
            set
            {
                SetProperty(ref markedQuantityFormatted, value);
            }
        }

        public string ShelfCode
        {
            get
            {
                return shelfCode;
            }
            set
            {
                shelfCode = value;
            }
        }

        public Dictionary<string, string> ItemSerialNumberSource
        {
            get
            {
                return itemSerialNumberSource;
            }
            set
            {
                itemSerialNumberSource = value;
            }
        }

        /// <summary>
        /// Rebuilds the bound list from scratch out of the dictionary, so the view shows exactly
        /// the marked serials after each add or remove. Row order follows the dictionary's
        /// enumeration.
        /// </summary>
        private async void CreateItemSerialNumbersCollection()
        {
            try
            {
                ItemSerialNumbersCollection.Clear();
                foreach (var itemSerialNo in ItemSerialNumberSource)
                {
                    ItemSerialNumbersCollection.Add(new SerialNumber { Id = itemSerialNo.Key, SerialNo = itemSerialNo.Value });
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message ?? "", "Грешка", "Ok");
            }
        }

        /// <summary>
        /// Asks the location service for all serials of ItemId for the current user and business
        /// group and stores them in itemSerials. On failure it only alerts and leaves itemSerials
        /// as it was, so MarkItemSerialNo then checks against the previous list.
        /// </summary>
        private async Task UpdateItemSerialNumbersCollection()
        {
            try
            {
                var itemSerialsNoRequestModel = new GetRelocationItemSerialNoForShelfsRequestModel();
                itemSerialsNoRequestModel.Item_Id = ItemId;
                itemSerialsNoRequestModel.User_Id = LocalData.User.Id;
                itemSerialsNoRequestModel.BusinessGroup_Id = LocalData.BusinessGroup.Id;

                itemSerials = await locationService.GetRelocationItemSerialNoForShelfs(itemSerialsNoRequestModel);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message ?? "", "Грешка", "Ok");
            }
        }

        public async Task MarkItemSerialNo(string serialNo = null)
        {
            // Ignores a new search while one is running, so overlapping scans cannot mark serials
            // concurrently.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);

                await UpdateItemSerialNumbersCollection();

                // A leading '^' marks barcode input and is stripped and trimmed, e.g. "^SN123 "
                // becomes "SN123". A lone "^" is left unchanged because of the length check.
                if (serialNo.StartsWith("^") && serialNo.Length > 1)
                {
                    serialNo = serialNo.TrimStart('^').Trim();
                }

                // The match is an exact, case-sensitive comparison on SerialNo. The three checks
                // below reject a serial that is unknown for the item, lies on another shelf, or
                // has Direction below 1, each with its own message.
                var itemSerialNo = itemSerials.ItemSerialsNo.FirstOrDefault(x => x.SerialNo == serialNo);
                if (itemSerialNo == null)
                    throw new Exception($"Няма сериен номер {serialNo} за артикул {ItemId} ");
                if (itemSerialNo.ShelfId != ShelfId)
                    throw new Exception($"Сериен номер {serialNo} не е на рафт {ShelfCode}");
                if (itemSerialNo.Direction < 1)
                    throw new Exception($"Няма наличност за сериен номер  {serialNo} на рафт {ShelfCode}");

                // If this serial id is already marked, Add throws, and the catch turns that into
                // an alert instead of a second entry.
                ItemSerialNumberSource.Add(itemSerialNo.Id, itemSerialNo.SerialNo);
                
                CreateItemSerialNumbersCollection();
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message ?? "", "Грешка", "Ok");
                HideLoading();
                IsBusy = false;
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }
        
        /// <summary>
        /// Removes a marked serial by its id. For an id that is not marked, FirstOrDefault returns
        /// a default pair whose Key is null, and that case is reported as an alert without removing
        /// anything.
        /// </summary>
        public async Task DeleteItemSerialNo(string itemSerialNoId)
        {
            try
            {
                var deleteSerialNo = ItemSerialNumberSource.FirstOrDefault(x => x.Key == itemSerialNoId);
                if (deleteSerialNo.Key != null)
                    ItemSerialNumberSource.Remove(deleteSerialNo.Key);
                else
                    throw new Exception($"Няма добавен сериен номер {itemSerialNoId}");

                CreateItemSerialNumbersCollection();
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message ?? "", "Грешка", "Ok");
            }
        }
    }
}

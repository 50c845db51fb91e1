/*
 * Builds the data for a relocation confirmation screen from one ItemLocation plus the source
 * shelf, target shelf, quantity and serial number passed in. The constructor stores the move
 * details and wires the barcode and print commands to the item's id. It then copies the item's
 * shelves, sorted by priority, and its serial numbers into observable collections, and calls
 * UpdateContent last. UpdateContent fills the item text and formatted quantities. It also
 * announces the computed visibility flags, which read the inherited useShelfs and the lists held
 * on currentItemLocation.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelveVik.Helpers;
using SelveVik.Models.Documents;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Locations;
using SelveVik.Services.Models.Locations.Enums;
using SelveVik.Services.Services;
using SelveVik.ViewModels.DocumentPage.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage.LocationAndRelocationPage
{
    /// <summary>
    /// Confirmation screen for moving an item from one shelf to another, showing stock, free
    /// quantity, its shelves or serial numbers, and the quantity or serial number being moved.
    /// </summary>
    public class RelocationConfirmationPageViewModel : BaseItemDetailedPageViewModel
    {
        /// <summary>
        /// Source of the displayed item values; the visibility getters read its lists again on
        /// every evaluation, so it must be assigned before UpdateContent announces them.
        /// </summary>
        private ItemLocation currentItemLocation;
        private ItemLocationSearchTypes itemLocationSearchType;
        private readonly LoctionService locationService;
        public string searchText;
        /// <summary>
        /// Hold the original Shelf and SerialNumber objects in display order, while the observable
        /// collections receive copies built from them.
        /// </summary>
        private List<Shelf> itemShelfLocationsSource;
        private List<SerialNumber> itemSerialNumberSource;
        private string itemId;
        private string description;
        private string producerName;
        private string qtyInStockFormatted;
        private string freeQtyFormatted;
        private decimal quantity;
        private string quantityFormatted;
        private string toShelfCode;
        private string fromShelfCode;
        private string serialNo;

        /// <summary>
        /// The constructor makes no service call; the screen shows only what currentItemLocation
        /// and the arguments carry. A null currentItemLocation fails at the list-building calls,
        /// which run outside UpdateContent's catch.
        /// </summary>
        public RelocationConfirmationPageViewModel(INavigation navigation, ItemLocation currentItemLocation, string toShelfCode, string fromShelfCode, decimal quantity, string serialNo) : base(navigation)
        {
            ToShelfCode = toShelfCode;
            FromShelfCode = fromShelfCode;
            Quantity = quantity;
            this.currentItemLocation = currentItemLocation;
            locationService = new LoctionService(apiUrlAddress);

            InsertBarcodeCommand = new Command(async () => await InsertBarcode(localBusinessGroup.Id, this.currentItemLocation.ItemId));
            // SerialNo is set before UpdateContent because tracked items show it instead of a
            // quantity.
            SerialNo = serialNo;

            InsertBarcodeCommand = new Command(async () => await InsertBarcode(localBusinessGroup.Id, this.currentItemLocation.ItemId));
            // Both lambdas read this.currentItemLocation.ItemId when the command runs, not when it
            // is created.
            AddCheckForPrintCommand = new Command(async () => await AddCheckForPrint(this.currentItemLocation.ItemId, documentForCheckType));

            itemShelfLocationsSource = new List<Shelf>();
            ItemShelfsCollection = new ObservableCollection<ItemShelfModel>();

            itemSerialNumberSource = new List<SerialNumber>();
            ItemSerialNumbersCollection = new ObservableCollection<SerialNumber>();

            // Both lists are built before UpdateContent, which raises change notices for the
            // visibility flags depending on them.
            CreateDocumentLinesCollection(currentItemLocation.ItemShelfsLocations);
            CreateItemSerialNumbersCollection(currentItemLocation.ItemSerialNumbers);

            UpdateContent();
        }

        public ObservableCollection<ItemShelfModel> ItemShelfsCollection { get; set; }
        public ObservableCollection<SerialNumber> ItemSerialNumbersCollection { get; set; }

        /// <summary>
        /// Replaces both shelf lists with the given shelves, so a second call clears rather than
        /// appends. A null list makes OrderBy throw ArgumentNullException.
        /// </summary>
        private void CreateDocumentLinesCollection(List<Shelf> itemShelfLocations)
        {
            ItemShelfsCollection.Clear();
            itemShelfLocationsSource.Clear();

            // Shelves are shown in ascending Priority order.
            itemShelfLocations = itemShelfLocations.OrderBy(i => i.Priority).ToList();

            // OrderBy is a stable sort: with shelves A (priority 1), B (priority 2) and C
            // (priority 1) in that input order, the result is A, C, B.
            itemShelfLocationsSource.AddRange(itemShelfLocations);

            foreach (Shelf itemShelf in itemShelfLocationsSource)
            {
                // Each row is a new ItemShelfModel with only Id, ShelfCode, Description, Priority
                // and Quantity copied, so the displayed rows are separate objects from the source
                // Shelf entries.
                ItemShelfsCollection.Add(new ItemShelfModel
                {
                    Id = itemShelf.Id,
                    ShelfCode = itemShelf.ShelfCode,
                    Description = itemShelf.Description,
                    Priority = itemShelf.Priority,
                    Quantity = itemShelf.Quantity
                });
            }
        }

        /// <summary>
        /// Unlike shelves, serial numbers keep the order they arrive in. Each displayed entry is a
        /// new SerialNumber holding only Id and SerialNo; its other properties stay at their
        /// defaults.
        /// </summary>
        private void CreateItemSerialNumbersCollection(List<SerialNumber> serialNumbers)
        {
            ItemSerialNumbersCollection.Clear();
            itemSerialNumberSource.Clear();

            itemSerialNumberSource.AddRange(serialNumbers);

            foreach (SerialNumber serialNumber in itemSerialNumberSource)
            {
                ItemSerialNumbersCollection.Add(new SerialNumber
                {
                    Id = serialNumber.Id,
                    SerialNo = serialNumber.SerialNo
                });
            }
        }

        public string ItemId
        {
            get => itemId;
            set => SetProperty(ref itemId, value);
        }

        public string FromShelfCode
        {
            get => fromShelfCode;
            set => SetProperty(ref fromShelfCode, value);
        }

        public string ToShelfCode
        {
            get => toShelfCode;
            set => SetProperty(ref toShelfCode, value);
        }

        public decimal Quantity
        {
            get => quantity;
            set => SetProperty(ref quantity, value);
        }

        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        public string ProducerName
        {
            get => producerName;
            set => SetProperty(ref producerName, value);
        }

        public string QtyInStockFormatted
        {
            get => qtyInStockFormatted;
            set => SetProperty(ref qtyInStockFormatted, value);
        }

        public string FreeQtyFormatted
        {
            get => freeQtyFormatted;
            set => SetProperty(ref freeQtyFormatted, value);
        }

        public bool IsVisibleDescription
        {
            // Whitespace-only text counts as present, so a description of a single space still
            // makes the row visible.
            get => !string.IsNullOrEmpty(description) ? true : false;
        }

        public bool IsVisibleProducerName
        {
            get => !string.IsNullOrEmpty(producerName) ? true : false;
        }

        public bool IsVisibleShelfs
        {
            // Shelves are shown only when useShelfs is on and the item has shelf locations; serial
            // numbers only when it is off, so at most one list is visible.
            get => useShelfs && currentItemLocation.ItemShelfsLocations.Any() ? true : false;
        }

        public bool IsVisibleSerialNumbers
        {
            get => !useShelfs && currentItemLocation.ItemSerialNumbers.Any() ? true : false; 
        }

        public string QuantityFormatted
        {
            get => quantityFormatted;
            set => SetProperty(ref quantityFormatted, value);
        }

        public string SerialNo
        {
            get => serialNo;
            set => SetProperty(ref serialNo, value);
        }

        private void UpdateContent()
        {
            try
            {
                ItemId = currentItemLocation.ItemId;
                Description = currentItemLocation.Description;
                ProducerName = currentItemLocation.ProducerName;
                // Quantities get the "бр." unit suffix after formatting.
                QtyInStockFormatted = StringHelper.ConvertDecimalToString(currentItemLocation.QtyInStock) + " бр.";
                FreeQtyFormatted = StringHelper.ConvertDecimalToString(currentItemLocation.FreeQuantity) + " бр.";

                // For serial-tracked items the moved amount is shown as "SN " plus the serial
                // number, and Quantity is not displayed.
                if (currentItemLocation.ItemTracking)
                {
                    // String concatenation treats a null SerialNo as empty, so a tracked item
                    // without one shows just "SN ".
                    QuantityFormatted = "SN " + SerialNo;
                }
                else
                {
                    // Quantity is the amount being moved, as given to the constructor, not the
                    // stock figure shown above.
                    QuantityFormatted = StringHelper.ConvertDecimalToString(Quantity) + " бр.";
                }

                // These flags are computed properties with no setters, so they must be announced
                // by hand after the fields they read change.
                OnPropertyChanged(nameof(IsVisibleDescription));
                OnPropertyChanged(nameof(IsVisibleProducerName));
                OnPropertyChanged(nameof(IsVisibleShelfs));
                OnPropertyChanged(nameof(IsVisibleSerialNumbers));

            }
            catch (System.Exception ex)
            {
                // Only errors raised inside this method reach this handler; a null Message is
                // replaced by an empty alert text.
                ShowAlert(ex.Message ?? "", "Грешка", "Ok");
            }
        }
    }
}

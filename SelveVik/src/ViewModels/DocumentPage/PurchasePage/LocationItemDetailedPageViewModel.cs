/*
 * Shows one item's stock details: description, producer, stock and free quantity, picture, and
 * either its shelf placements or its serial numbers, depending on useShelfs. The item given to the
 * constructor, and later any item found by search, becomes currentItemLocation.
 * CreateDocumentLinesCollection, CreateItemSerialNumbersCollection and UpdateContent then copy it
 * into the bound collections and properties. Searches run from ScannerBarcodeOperations to
 * ItemOperations, which queries the location service; when several items match, the user picks one
 * in an action sheet before UpdateDetailsPage loads it. Tapping a shelf of a tracked item fetches
 * that shelf's serial numbers and opens a page listing them.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Acr.UserDialogs;
using System.IO;

#region Usings
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Locations;
using SelveVik.Services.Models.Locations.RequestModels;
using SelveVik.Services.Models.Locations.ResultModels;
using SelveVik.Services.Services;
using SelveVik.ViewModels.DocumentPage.Base;
using SelveVik.Models.Documents.Locations;
using SelveVik.Models.Documents;
using SelveVik.Services.Models.Locations.Enums;
using SelveVik.Services.Models.Documents;
using SelveVik.Views.LocationAndRelocation.Location;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Pictures;
using SelveVik.Services.Models.Pictures.ResultModels;
using System.Collections.Generic;
using SelveVik.Helpers;
#endregion

namespace SelveVik.ViewModels.DocumentPage.PurchasePage
{
    public class LocationItemDetailedPageViewModel : BaseItemDetailedPageViewModel
    {
        #region Fields
        private ItemLocation currentItemLocation;

        /// <summary>
        /// Chosen per search and read by GetItemLocations when it builds the request, so it must be
        /// set before each lookup.
        /// </summary>
        private ItemLocationSearchTypes itemLocationSearchType;

        private readonly LoctionService locationService;

        protected PictureService pictureService;

        public string searchText;

        /// <summary>
        /// Holds the current item's shelves, sorted by priority. The bound shelf list is rebuilt
        /// from this copy.
        /// </summary>
        private List<Shelf> itemShelfLocationsSource;

        private List<SerialNumber> itemSerialNumberSource;

        private string itemId;

        private string description;

        private string producerName;

        private string qtyInStockFormatted;

        private string freeQtyFormatted;

        private PictureInfoModel pictureInfo;
        #endregion

        #region Constructors
        public LocationItemDetailedPageViewModel(INavigation navigation, ItemLocation currentItemLocation) : base(navigation)
        {
            this.currentItemLocation = currentItemLocation;
            locationService = new LoctionService(apiUrlAddress);
            pictureService = new PictureService(apiUrlAddress);

            // източникът на данни за списъка с номенклатури-склдаови позиции в конкретния документ


            itemShelfLocationsSource = new List<Shelf>();
            ItemShelfsCollection = new ObservableCollection<Models.Documents.ItemShelfModel>();
            itemSerialNumberSource = new List<SerialNumber>();
            ItemSerialNumbersCollection = new ObservableCollection<SerialNumber>();

            // Both commands act on whatever item is current when they run, because the lambdas
            // read this.currentItemLocation rather than the constructor argument.
            AddCheckForPrintCommand = new Command(async () =>
            {
                await AddCheckForPrint(this.currentItemLocation.ItemId, documentForCheckType);
            }, () => true);

            InsertBarcodeCommand = new Command(async () =>
            {
                await InsertBarcode(localBusinessGroup.Id, this.currentItemLocation.ItemId);
            }, () => true);

            // Fills the lists and header fields from the item passed in, so the page has content
            // before any search.
            CreateDocumentLinesCollection(currentItemLocation.ItemShelfsLocations);
            CreateItemSerialNumbersCollection(currentItemLocation.ItemSerialNumbers);
            UpdateContent();
        }
        #endregion

        #region Observable Collections
        public ObservableCollection<ItemShelfModel> ItemShelfsCollection { get; set; }

        public ObservableCollection<SerialNumber> ItemSerialNumbersCollection { get; set; }
        #endregion
        /// <summary>
        /// Sorts shelves by ascending Priority before copying, e.g. priorities 3, 1, 2 are listed
        /// as 1, 2, 3. OrderBy is stable, so equal priorities keep their incoming order. Both the
        /// source list and the bound collection are cleared first, so repeated calls replace rather
        /// than append.
        /// </summary>
        private void CreateDocumentLinesCollection(List<Shelf> itemShelfLocations)
        {
            ItemShelfsCollection.Clear();

            // променливата в която ще ги пазим
            itemShelfLocationsSource.Clear();

            //  първо подреждаме номенклатурите според приоритета
            itemShelfLocations = itemShelfLocations.OrderBy(i => i.Priority).ToList();


            // копираме подредените редове в itemShelfLocationsSource
            //сега вече пълним източника с подрдените текущи линии

            itemShelfLocationsSource.AddRange(itemShelfLocations);

            // продължаваме с попълването на Колекция за артикулите в документа
            foreach (var documentLine in itemShelfLocationsSource)
            {
                ItemShelfsCollection.Add(new ItemShelfModel
                {
                    Id = documentLine.Id,
                    ShelfCode = documentLine.ShelfCode,
                    Description = documentLine.Description,
                    Priority = documentLine.Priority,
                    Quantity = documentLine.Quantity
                });
            }
        }

        /// <summary>
        /// Copies each serial into a new SerialNumber carrying only Id and SerialNo, so the bound
        /// list holds separate instances from the source list. Both lists are cleared first.
        /// </summary>
        private void CreateItemSerialNumbersCollection(List<SerialNumber> serialNumbers)
        {
            ItemSerialNumbersCollection.Clear();

            itemSerialNumberSource.Clear();

            itemSerialNumberSource.AddRange(serialNumbers);

            foreach (var serialNumber in itemSerialNumberSource)
            {
                ItemSerialNumbersCollection.Add(new SerialNumber
                {
                    Id = serialNumber.Id,
                    SerialNo = serialNumber.SerialNo
                });
            }
        }

        #region Bindings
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

        public string ProducerName
        {
            get
            {
                return producerName;
            }
            set
            {
                SetProperty(ref producerName, value);
            }
        }

        public string QtyInStockFormatted
        {
            get
            {
                return qtyInStockFormatted;
            }
            set
            {
                SetProperty(ref qtyInStockFormatted, value);
            }
        }

        public string FreeQtyFormatted
        {
            get
            {
                return freeQtyFormatted;
            }
            set
            {
                SetProperty(ref freeQtyFormatted, value);
            }
        }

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

        /// <summary>
        /// Computed from the backing fields with no setter. UpdateContent raises this and
        /// IsVisibleProducerName after setting the texts.
        /// </summary>
        public bool IsVisibleDescription
        {
            get
            {
                return !string.IsNullOrEmpty(description);
            }
        }

        public bool IsVisibleProducerName
        {
            get
            {
                return !string.IsNullOrEmpty(producerName);
            }
        }

        /// <summary>
        /// The shelf list and the serial list never show together. Shelves appear only when
        /// useShelfs is on and the item has shelves; serials appear only when it is off and the
        /// item has serials.
        /// </summary>
        public bool IsVisibleShelfs
        {
            get
            {
                return useShelfs && currentItemLocation.ItemShelfsLocations.Any();
            }
        }

        public bool IsVisibleSerialNumbers
        {
            get
            {
                return !useShelfs && currentItemLocation.ItemSerialNumbers.Any();
            }
        }

        public PictureInfoModel PictureInfo
        {
            get
            {
                return pictureInfo;
            }
            set
            {
                pictureInfo = value;
            }
        }
        #endregion


        #region ImageSource 
        /// <summary>
        /// Chooses the picture source in this order: the URL if present, otherwise the Base64 data
        /// decoded into a memory stream, otherwise the bundled placeholder image.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                // Изчисли значението на свойството

                if (currentItemLocation == null || currentItemLocation.PictureInfo == null ||
                    currentItemLocation.PictureInfo.Url == null)
                {
                    if (currentItemLocation.PictureInfo == null || currentItemLocation.PictureInfo.Base64String == null)
                    {
                        return ImageSource.FromFile("ImgNotFound55x55.png");
                    }

                    // The stream factory decodes the Base64 text each time the image source asks
                    // for a stream.
                    return ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(currentItemLocation.PictureInfo.Base64String)));
                }
                else
                {
                    return new UriImageSource() { Uri = new Uri(currentItemLocation.PictureInfo.Url) };
                }
            }
        }


        /// <summary>
        /// Calls the picture service only when the current item has neither a URL nor Base64 data,
        /// keeping the first returned picture. It then raises the ImageSource notice so the view
        /// re-reads it, even when nothing was fetched.
        /// </summary>
        public async Task LoadImage()
        {
            if (currentItemLocation != null)
            {
                if (currentItemLocation.PictureInfo == null || (currentItemLocation.PictureInfo.Url == null && currentItemLocation.PictureInfo.Base64String == null))
                {
                    GetPictureInfoResultModel pictureInfo = await GetItemPicture(currentItemLocation.ItemId, localBusinessGroup.Id);
                    currentItemLocation.PictureInfo = pictureInfo.Pictures.FirstOrDefault();
                }
            }
            OnPropertyChanged(nameof(ImageSource));
        }
        #endregion


        #region Operations

        public async Task ScannerBarcodeOperations(string searchText)
        {
            try
            {
                // Free-text search is the default. A leading '^' marks barcode input, which is
                // stripped and switches the type, e.g. "^3800123 " is searched as barcode
                // "3800123".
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

        private async Task ItemOperations(string searchText)
        {
            try
            {
                ShowLoading(SharedResources.PleaseWait);

                // Empty text does nothing beyond showing and hiding the loader.
                if (!string.IsNullOrEmpty(searchText))
                {
                    var result = await GetItemLocations(searchText);

                    if (result.Code != (int)ResultCode.Success)
                        throw new Exception(result.Message);

                    if (result.ItemLocations.Any() == false)
                        throw new Exception($"В базата не е намерен артикул с код/баркод № {searchText}");

                    // With a single match the details load directly. IsBusy is cleared first so
                    // that UpdateDetailsPage's re-entry guard does not reject the call.
                    if (result.ItemLocations.Count == 1)
                    {
                        ItemLocation itemLocation = result.ItemLocations.First();
                        IsBusy = false;
                        await UpdateDetailsPage(itemLocation);
                    }
                    else
                    {
                        // With several matches, an action sheet lists their item ids; choosing one
                        // loads that item, and Cancel leaves the page as it is. The sheet is shown
                        // without awaiting, so this method's finally runs before the user chooses.
                        var actionSheetConfig = new ActionSheetConfig();
                        var options = new List<ActionSheetOption>();

                        foreach (var documentLine in result.ItemLocations)
                        {
                            options.Add(new ActionSheetOption(documentLine.ItemId, async () =>
                            {
                                await UpdateDetailsPage(documentLine);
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
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Replaces the displayed item. A call made while another is still running is ignored.
        /// </summary>
        public async Task UpdateDetailsPage(ItemLocation itemLocation)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);

                // Unless the search was by barcode, the chosen item is re-queried by its item id
                // to get its full data. SearchByItemId then stays in the field until the next scan
                // resets it. For barcode searches, the location returned by that search is used as
                // it is.
                if (itemLocationSearchType != ItemLocationSearchTypes.SearchByBarCode)
                {
                    itemLocationSearchType = ItemLocationSearchTypes.SearchByItemId;

                    var itemResult = await GetItemLocations(itemLocation.ItemId);

                    if (itemResult.Code != (int)ResultCode.Success)
                        throw new Exception($"Грешка с взимане  на артикул {itemLocation.ItemId}! {itemResult.Message}");

                    if (itemResult.ItemLocations.Any() == false)
                        throw new Exception($"В базата не е намерен артикул с код/баркод № {searchText}");

                    itemLocation = itemResult.ItemLocations.First();
                }

                // currentItemLocation must be replaced before the rebuild calls, since they and
                // UpdateContent all read it.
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
        /// Does nothing for items with ItemTracking off. Otherwise it loads the serial numbers on
        /// the tapped shelf, filtered by shelf id. It then pushes a page that receives the item,
        /// the shelf and the whole service result.
        /// </summary>
        public async Task OpenItemSerialNumbersForShelfPage(ItemShelfModel shelf)
        {
            try
            {
                if (currentItemLocation.ItemTracking == false)
                    return;

                var serialNumbersResult = await documentService.GetSerialNumbers(new GetSerialNumbersRequestModel()
                {
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id,
                    ItemId = currentItemLocation.ItemId,
                    ShelfId = shelf.Id,
                    SerialNumbersSearchType = SerialNumbersSearchTypes.ShelfId
                });

                if (serialNumbersResult.Code != (int)ResultCode.Success)
                    throw new Exception(serialNumbersResult.Message);

                await Navigation.PushAsync(new LocationItemSerialNumbersPage(new ItemSerialNumbersForShelfModel()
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
        /// Builds the request from the current itemLocationSearchType and useShelfs. The same
        /// string can therefore be searched as text, barcode or item id, depending on what the
        /// caller set beforehand.
        /// </summary>
        private async Task<GetItemLocationsResultModel> GetItemLocations(string searchString)
        {
            return await locationService.GetItemLocations(new GetItemLocationsRequestModel()
            {
                SearchString = searchString,
                ItemLocationSearchType = itemLocationSearchType,
                BusinessGroup_Id = localBusinessGroup.Id,
                User_Id = localUser.Id,
                UseShelfs = useShelfs
            });
        }

        /// <summary>
        /// Copies the current item into the bound properties. Both quantities are formatted by
        /// StringHelper and suffixed with " бр.". The four visibility properties are computed, so
        /// their change notices are raised here explicitly.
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
            }
            catch (Exception ex)
            {
                ShowAlert(ex.Message ?? "", "Грешка", "Ok");
            }
        }
        #endregion
    }
}

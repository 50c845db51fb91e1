/*
 * Finds where an item is stored, from text typed or scanned into a search box, and opens the
 * item's detail page. SearchCommand passes the text to ScannerBarcodeOperations, which chooses a
 * search type. ItemOperations then queries the location service through GetItemLocations. One
 * match opens the detail page directly, and several matches are offered in an action sheet. For a
 * non-barcode search, OpenItemDetailsPage queries again by item id before navigating. The IsBusy
 * flag guards against overlapping searches, and the itemLocationSearchType field carries the
 * current mode into every request.
 */
using Acr.UserDialogs;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Locations;
using SelveVik.Services.Models.Locations.Enums;
using SelveVik.Services.Models.Locations.RequestModels;
using SelveVik.Services.Models.Locations.ResultModels;
using SelveVik.Services.Services;
using SelveVik.ViewModels.Base;
using SelveVik.Views.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage
{
	public class LocationPageViewModel : BaseViewModel
	{
		private readonly LoctionService locationService;
        /// <summary>
        /// Reset to SearchByString at the start of each search, switched to SearchByBarCode for "^"
        /// input, and switched to SearchByItemId by OpenItemDetailsPage. GetItemLocations reads it
        /// when building each request, so it must be set before that call.
        /// </summary>
        private ItemLocationSearchTypes itemLocationSearchType;

        public LocationPageViewModel(INavigation navigation)
		{
			Navigation = navigation;

			locationService = new LoctionService(apiUrlAddress);

            SearchCommand = new Command<string>(async (searchQuery) =>
            {
                await ScannerBarcodeOperations(searchQuery);
            });
        }

        public ICommand SearchCommand { get; set; }

        public string searchText;
        public string SearchText
        {
            get => searchText;
            set => SetProperty(ref searchText, value);
        }

        #region ItemOperations
        /// <summary>
        /// A null text throws at StartsWith, and the catch below shows that as an alert.
        /// </summary>
        public async Task ScannerBarcodeOperations(string searchText)
        {
            try
            {
                itemLocationSearchType = ItemLocationSearchTypes.SearchByString;

                // Example: "^4001 " becomes "4001" with the barcode search type. A lone "^" has
                // length 1, so it stays a plain string search for "^".
                if (searchText.StartsWith("^") && searchText.Length > 1)//Взимат се баркодовете само с търсене по баркод
                {
                    searchText = searchText.TrimStart('^').Trim();
                    itemLocationSearchType = ItemLocationSearchTypes.SearchByBarCode;
                }

                //Начало на определяне на операциите
                await ItemOperations(searchText);

                //Край на определяне на операциите
            }
            catch (Exception exception)
            {
                await ShowAlertAsync(exception.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
            }
        }

        private async Task ItemOperations(string searchText)
        {
            // A search that arrives while another operation is running is dropped silently.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);

                if (!string.IsNullOrEmpty(searchText))
                {
                    var getItemLocations = await GetItemLocations(searchText);
                    // A Code other than 1 is treated as failure. The service message is thrown and
                    // then shown by the catch below.
                    if (getItemLocations.Code != 1)
                    {
                        throw new Exception(getItemLocations.Message);
                    }
                    if (!getItemLocations.ItemLocations.Any())
                    {
                        throw new Exception("В базата не е намерен артикул с код/баркод № " + searchText);
                    }
                    if (getItemLocations.ItemLocations.Count == 1) //Артикулат е намерен -> отвря се страницата
                    {
                        var itemLocation = getItemLocations.ItemLocations.First();
                        // IsBusy is cleared first because OpenItemDetailsPage returns at once
                        // while it is true.
                        IsBusy = false;
                        await OpenItemDetailsPage(itemLocation);
                    }
                    else if (getItemLocations.ItemLocations.Count > 1)//След като се върнат артикулите с либо баркод ,либо търсен низ
                                                                      //и те са повече от един -> реди се на лист.
                    {
                        // Each option is labelled with ItemId and opens that row's details.
                        // ActionSheet is not awaited, so the finally block clears IsBusy and hides
                        // the loader before the user picks.
                        var actionSheetConfiguration = new ActionSheetConfig();
                        var actionSheetOptionsList = new List<ActionSheetOption>();
                        foreach (var documentLine in getItemLocations.ItemLocations)
                        {
                            actionSheetOptionsList.Add(new ActionSheetOption(documentLine.ItemId, async () => await OpenItemDetailsPage(documentLine)));
                        }
                        actionSheetConfiguration.Options = actionSheetOptionsList;
                        actionSheetConfiguration.SetCancel("Отказ", null, null);
                        actionSheetConfiguration.SetTitle("Избери артикул");
                        UserDialogs.Instance.ActionSheet(actionSheetConfiguration);
                    }
                }
            }
            catch (Exception exception)
            {
                await ShowAlertAsync(exception.Message, "Внимание", "Продължи");
            }
            finally
            {
                // Runs on success, failure and empty input, so the box is always cleared after an
                // attempt.
                SearchText = null;
                HideLoading();
                IsBusy = false;
            }
        }

        public async Task OpenItemDetailsPage(ItemLocation itemLocation)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);

                // A barcode result is used as is. Any other result is fetched again by its ItemId
                // so that its locations on different shelves come back. The first row of that
                // reply replaces the one passed in. Example: searching "bolt" returns 3 rows, the
                // user picks one, and a SearchByItemId query on that id supplies the page's data.
                // The mode stays SearchByItemId until the next ScannerBarcodeOperations call.
                if (itemLocationSearchType != ItemLocationSearchTypes.SearchByBarCode)
                {
                    itemLocationSearchType = ItemLocationSearchTypes.SearchByItemId;

                    //След срещане на артикула в резултатния списък повторно го извиква , за да се върнат и локациите на различни РАФТОВЕ.
                    var items = await GetItemLocations(itemLocation.ItemId);
                    if (items.Code != 1)
                    {
                        throw new Exception("Грешка с взимане  на артикул " + itemLocation.ItemId + "! " + items.Message);
                    }
                    if (!items.ItemLocations.Any())
                    {
                        throw new Exception("В базата не е намерен артикул с код/баркод № " + searchText);
                    }
                    itemLocation = items.ItemLocations.First();
                }

                await Navigation.PushAsync(new LocationItemDetailedPage(itemLocation));
            }
            catch (Exception exception)
            {
                await ShowAlertAsync(exception.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Combines the search text and current mode with the business group, user and useShelfs
        /// values held by the base view model.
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
		#endregion
	}
}

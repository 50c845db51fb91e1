/*
 * Lets the user search countries from the nomenclature service page by page and pick one, passing
 * the picked country's Id to whatever is attached to SetPageResult. A search goes through
 * SearchCommand into SearchOperations, which either returns the single result of the first load or
 * starts a fresh load through CreatePageCollection. UpdatePageCollection appends the next page.
 * Both load paths call GetCountries and then CreateUpdateCollection, and they share currentPage,
 * countrySource and the bound CountriesLVCollection. After each load, loadMorePages records
 * whether the server reported more pages, and the not-found label and list visibility are
 * refreshed.
 */
using SelveVik.Models.Nomenclature;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Nomenclature.RequestModels;
using SelveVik.Services.Models.Nomenclature.ResultModels;
using SelveVik.Services.Services;
using SelveVik.Services.Services.Custom.VelvaLix;
using SelveVik.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CustomPackages.ViewModels.Purchase
{
    public class ChooseItemCountryOfOriginVewModel : BaseViewModel
    {
        VelvaLixService service;
        NomenclatureService nomService;
        /// <summary>
        /// Holds only the countries from the most recent response, because it is cleared before
        /// each request; CreateUpdateCollection therefore copies just the new page into the bound
        /// list.
        /// </summary>
        List<SelveVik.Services.Models.Nomenclature.Country> countrySource;

        #region Properties

        /// <summary>
        /// Page number of the last request; CreatePageCollection resets it to 1 and
        /// UpdatePageCollection advances it before fetching.
        /// </summary>
        private int currentPage = 1;
        public bool loadMorePages = true;

        public Command SearchCommand { get; set; }
        public ObservableCollection<CountryModel> CountriesLVCollection { get; set; }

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

        /// <summary>
        /// Computed from the collection and has no setter, so CreateUpdateCollection has to raise
        /// its change notice itself after each load.
        /// </summary>
        public bool IsVisibleLV
        {
            get
            {
                return CountriesLVCollection.Count > 0;
            }
        }

        public bool isVisibleLabelNotFound;
        public bool IsVisibleLabelNotFound
        {
            get
            {
                return isVisibleLabelNotFound;
            }
            set
            {
                SetProperty(ref isVisibleLabelNotFound, value);
            }
        }

        public string LabelNotFoundText
        {
            get
            {
                return "Не са намерени държави";
            }
        }

        public string SearchBarPlaceholder
        {
            get
            {
                return "Търси по код/име на държава";
            }
        }
        #endregion

        /// <summary>
        /// Receives the Id of the chosen country; it is invoked only through
        /// RaiseEventToCall_SetPageResult, which does nothing when no handler is attached.
        /// </summary>
        public Action<string> SetPageResult;

        #region Const

        /// <summary>
        /// Counts the CreatePageCollection runs that got past the busy check. It only grows, so the
        /// single-result shortcut in SearchOperations can apply only while exactly one load has
        /// happened.
        /// </summary>
        private int loadPageCount;
        /// <summary>
        /// Holds the search text of the latest CreatePageCollection run, whatever the name
        /// suggests; SearchOperations compares the next search with it to detect a repeated query.
        /// </summary>
        private string searchTextFirstLoad = string.Empty;
        #endregion

        #region Constructor

        private string countryOfOrigin;

        public ChooseItemCountryOfOriginVewModel(INavigation navigation, string countryOfOrigin)
        {
            this.Navigation = navigation;
            this.countryOfOrigin = countryOfOrigin;
            service = new VelvaLixService(apiUrlAddress);
            nomService = new NomenclatureService(apiUrlAddress);
            CountriesLVCollection = new ObservableCollection<CountryModel>();
            countrySource = new List<SelveVik.Services.Models.Nomenclature.Country>();

            // The SearchBar supplies its current text as the command parameter, and the lambda
            // passes it straight to SearchOperations.
            SearchCommand = new Command<string>(async (searchQuery) => await SearchOperations(searchQuery));
        }

        #endregion

        #region Methods

        public async Task SearchOperations(string searchText)
        {
            try
            {
                // Example: the first search for a text returns one country, and submitting the
                // same text again picks that country's Id instead of reloading. After a second
                // load loadPageCount is 2, and this branch never matches again.
                if (loadPageCount == 1)
                {
                    if (searchTextFirstLoad == searchText && countrySource.Count == 1)
                    {
                        RaiseEventToCall_SetPageResult(countrySource.FirstOrDefault().Id);

                        return;
                    }
                }
                loadMorePages = true;
                await CreatePageCollection(searchText, 0);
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

        private void RaiseEventToCall_SetPageResult(string result)
        {
            if (SetPageResult != null)
            {
                SetPageResult(result);
            }
        }

        /// <summary>
        /// Starts a fresh result set. The IsBusy check makes overlapping calls return at once. A
        /// run resets to page 1, requests pageSizeForList items and replaces both collections with
        /// the response. A failed response shows an alert and pops the page.
        /// </summary>
        public async Task CreatePageCollection(string searchText, byte searchType)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                ShowLoading(SharedResources.PleaseWait);

                // Both values are recorded before the request; SearchOperations reads them on the
                // next search.
                loadPageCount += 1;
                searchTextFirstLoad = searchText;
                currentPage = 1;

                var result = await GetCountries(searchText, pageSizeForList, searchType);

                if (result.Code != 1)
                {
                    // Reaching this throw means GetCountries has already shown its own alert for
                    // this response; the catch below shows the message and leaves the page.
                    throw new Exception(result.Message);
                }
                loadMorePages = false;

                // Both lists are emptied only after a successful response, so a new search
                // replaces the shown list instead of extending it.
                CountriesLVCollection.Clear();
                countrySource.Clear();

                CreateUpdateCollection(result);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
                await Navigation.PopAsync(true);
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches the next page for the given text with pageSize items and appends it to the shown
        /// list. currentPage is advanced before the request and stays advanced if the request
        /// fails. Errors only raise an alert and keep the page open.
        /// </summary>
        public async Task UpdatePageCollection(string searchText)
        {
            try
            {
                ShowLoading(SharedResources.PleaseWait);

                currentPage += 1;
                // Dropping the previous page here stops CreateUpdateCollection from adding earlier
                // countries to the list a second time.
                countrySource.Clear();

                var result = await GetCountries(searchText, pageSize, 0, currentPage);

                if (result.Code != 1)
                {
                    throw new Exception(result.Message);
                }
                CreateUpdateCollection(result);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, SharedResources.Error, SharedResources.Ok);
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Shared by both load paths. It appends the response to countrySource, copies every entry
        /// of countrySource into CountriesLVCollection as a CountryModel, then refreshes the
        /// visibility flags and loadMorePages.
        /// </summary>
        void CreateUpdateCollection(GetCountriesResultModel result)
        {
            countrySource.AddRange(result.Countries);

            foreach (var item in countrySource)
            {
                CountriesLVCollection.Add(new CountryModel
                {
                    Id = item.Id,
                    Name = item.Name,
                    EUCode = item.EUCode,
                    IntrastatCode = item.IntrastatCode
                });
            }

            IsVisibleLabelNotFound = (CountriesLVCollection.Count > 0) ? false : true;

            OnPropertyChanged(nameof(IsVisibleLV));

            // Example: TotalPages 4 with currentPage 4 gives false, as does TotalItems 0; page 2
            // of 4 gives true.
            loadMorePages = (result.TotalPages == currentPage || result.TotalItems == 0) ? false : true;
        }

        /// <summary>
        /// Builds the request from the local business group, the local user and the paging values,
        /// then calls the nomenclature service. Any failure, including a code other than 1, is
        /// reported in an alert here and the result is still returned, so callers check Code again.
        /// If the call threw, the returned object is the model created at the start.
        /// </summary>
        private async Task<GetCountriesResultModel> GetCountries(string searchString, int pageSize, byte searchType = 0, int page = 1)
        {
            GetCountriesResultModel result = new GetCountriesResultModel();
            try
            {
                var model = new GetCountriesRequestModel()
                {
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id,
                    SearchString = searchString,
                    Page = page,
                    PageSize = pageSize,
                    SearchType = searchType,
                };

                result = await nomService.GetCountries(model);
                if (result.Code != 1)
                {
                    throw new Exception(result.Message);
                }

            }
            catch (Exception ex)
            {
                await ShowAlertAsync("Неуспешно взимане на държави ! " + ex.Message, "Грешка", "Ok");
            }

            return result;
        }
        #endregion
    }
}

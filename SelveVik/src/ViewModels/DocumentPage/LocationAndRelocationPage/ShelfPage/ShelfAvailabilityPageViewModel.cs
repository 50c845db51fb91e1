/*
 * Looks up what is stored on a shelf and lists it. SearchOperations takes the typed or scanned
 * text, strips a leading '^' and requires a shelf code starting with '#'. It then asks the
 * location service for that shelf's availability and hands the rows to CreateUpdateCollection,
 * which refills ShelfCollection and switches the visibility flags. On any failure the list is
 * emptied, the view is asked through FocusSearchBar to focus its search bar, and the error is
 * shown. Whatever the outcome, the search text is cleared afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SelveVik.Models.DocumentPage.BaseDocumentPage;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Locations;
using SelveVik.Services.Models.Locations.RequestModels;
using SelveVik.Services.Models.Locations.ResultModels;
using SelveVik.Services.Services;
using SelveVik.ViewModels.Base;
using SelveVik.Resources.Resx;

#region Usings
using Xamarin.Forms;
#endregion

namespace SelveVik.ViewModels.DocumentPage.LocationAndRelocationPage.ShelfPage
{
    public class ShelfAvailabilityPageViewModel : BaseViewModel
    {
        #region Fields        
        /// <summary>
        /// Callback assigned by the view and invoked with true after a failed search. If it is left
        /// null, the call is simply skipped.
        /// </summary>
        public Action<bool> FocusSearchBar;

        private readonly LoctionService locationService;

        private string searchText;

        private bool isVisibleItemInfo;

        private bool isVisibleShelfAvailabilitiesLV;
        #endregion

        #region Constructors
        public ShelfAvailabilityPageViewModel(INavigation navigation)
        {
            Navigation = navigation;

            locationService = new LoctionService(apiUrlAddress);

            ShelfCollection = new ObservableCollection<ShelfAvailabilityLVModel>();

            SearchCommand = new Command<string>(async searchQuery => await SearchOperations(searchQuery));
        }
        #endregion

        #region Commands
        public Command SearchCommand { get; set; }
        #endregion

        public ObservableCollection<ShelfAvailabilityLVModel> ShelfCollection { get; set; }


        #region Properties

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
        /// Backed by isVisibleItemInfo. CreateUpdateCollection always sets it together with
        /// IsVisibleShelfAvailabilitiesLV.
        /// </summary>
        public bool IsVisibleShelfInfo
        {
            get
            {
                return isVisibleItemInfo;
            }
            set
            {
                SetProperty(ref isVisibleItemInfo, value);
            }
        }

        public bool IsVisibleShelfAvailabilitiesLV
        {
            get
            {
                return isVisibleShelfAvailabilitiesLV;
            }
            set
            {
                SetProperty(ref isVisibleShelfAvailabilitiesLV, value);
            }
        }
        #endregion

        /// <summary>
        /// Computed from the first listed row, or an empty string when nothing is listed. It has no
        /// setter, so CreateUpdateCollection raises its change notice by hand.
        /// </summary>
        public string ShelfNo
        {
            get
            {
                var firstChildModel = ShelfCollection.FirstOrDefault();
                return firstChildModel?.ShelfCode ?? "";
            }
        }

        public async Task SearchOperations(string searchText)
        {
            // Drops a new search while one is still running.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);

                // For example, "^#A-01 " becomes "#A-01". Text without the prefix is used exactly
                // as typed, without trimming.
                if (searchText.StartsWith("^") && searchText.Length > 1)
                    searchText = searchText.TrimStart('^').Trim();

                // Only text starting with '#' counts as a shelf code; anything else fails before
                // the service is called.
                if (!searchText.StartsWith("#"))
                    throw new Exception("Моля въведете код на рафт!");


                var result = await locationService.GetShelfAvailability(new GetShelfAvailabilityRequestModel()
                {
                    ShelfCode = searchText,
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id
                });

                // A non-success code and an empty result both become exceptions, so the catch
                // block handles them like any other failure.
                if (result.Code != (int)ResultCode.Success)
                    throw new Exception($"Грешка с взимане на рафтовете! {result.Message}");

                if (result.ShelfAvailabilities.Count < 1)
                    throw new Exception($"Липсва информация за търсения рафт {searchText}");

                CreateUpdateCollection(result.ShelfAvailabilities);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                // Clearing the list here hides both shelf panels, so rows from an earlier search
                // do not stay on screen next to the error.
                CreateUpdateCollection(new List<ShelfAvailability>());
                RaiseEventToCall_FocusSearchBar(true);
                await ShowAlertAsync(ex.Message, "Грешка", SharedResources.Contunue);
            }
            finally
            {
                // Runs after both success and failure, leaving the box empty for the next scan.
                SearchText = string.Empty;
                IsBusy = false;
                HideLoading();
            }
        }

        /// <summary>
        /// Replaces the list contents with one view model per availability row. When rows exist,
        /// both panels are shown and ShelfNo is refreshed. An empty list hides both panels.
        /// </summary>
        private void CreateUpdateCollection(List<ShelfAvailability> shelfAvailabilities)
        {
            ShelfCollection.Clear();

            foreach (var sa in shelfAvailabilities)
            {
                ShelfCollection.Add(new ShelfAvailabilityLVModel
                {
                    ShelfCode = sa.ShelfCode,
                    ItemId = sa.ItemId,
                    Quantity = sa.Quantity,
                    Description = sa.Description
                });
            }
            if (ShelfCollection.Count > 0)
            {
                IsVisibleShelfAvailabilitiesLV = true;
                IsVisibleShelfInfo = true;
                OnPropertyChanged(nameof(ShelfNo));
            }
            else
            {
                IsVisibleShelfAvailabilitiesLV = false;
                IsVisibleShelfInfo = false;
            }
        }

        private void RaiseEventToCall_FocusSearchBar(bool result)
        {
            if (FocusSearchBar != null)
            {
                FocusSearchBar(result);
            }
        }
    }
}

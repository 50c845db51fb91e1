/*
 * Looks up a package by a code that must start with '@', fetches all of its items, stores them in
 * shared local data and opens the line page for that package. A scan and a typed code go through
 * the same SearchOperations path, and a leading '^' is stripped first. Any failure, including a
 * server Code other than 1, ends in an alert and refocuses the search bar through FocusSearchBar.
 * IsBusy guards the whole search, and the finally block always clears the field and the busy
 * state.
 */
using CustomPackages.Views.Packages;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Custom.VelvaLix.RequestModels;
using SelveVik.Services.Services.Custom.VelvaLix;
using SelveVik.ViewModels.Base;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using CustomPackages.UserInterface.ListViews.Models;

namespace CustomPackages.ViewModels.Packages
{
    /// <summary>
    /// Entry screen for a package check: takes a package code, loads its items into shared local
    /// data, and opens the line page.
    /// </summary>
    public class RevisionPackagesPageViewModel : BaseViewModel
    {
        private readonly VelvaLixService service;
        /// <summary>
        /// Starts as an empty package and is replaced only after the server returns one with a
        /// BoxNo; the line page receives that package.
        /// </summary>
        private BoxVelvaLix currentBox;
        /// <summary>
        /// Set by the view; invoked with true after a failed search so the next scan can go
        /// straight into the search bar.
        /// </summary>
        public Action<bool> FocusSearchBar;
        string searchText;
        string description;
        bool isVisibleItemInfo;
        public RevisionPackagesPageViewModel(INavigation navigation)
        {
            Navigation = navigation;

            service = new VelvaLixService(apiUrlAddress);
            currentBox = new BoxVelvaLix();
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
        /// Derived from Description: true only for text that is not null, empty or whitespace.
        /// </summary>
        public bool IsVisibleDescription
        {
            get { return !string.IsNullOrWhiteSpace(Description); }
        }
        public async Task SearchOperations(string searchText)
        {
            // A second search that arrives while one is running is dropped, so two requests never
            // overlap.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);
                // For example "^@123" becomes "@123" and passes the package check below, while a
                // lone "^" stays as it is and is rejected there.
                if (searchText.StartsWith("^") && searchText.Length > 1)
                    searchText = searchText.TrimStart('^').Trim();
                // Item codes and barcodes are rejected here, so only package codes reach the
                // server.
                if(!searchText.StartsWith("@"))
                    throw new Exception("Моля въведете код на пакет за ревизиране!");
                var box = await service.GetBoxByCode(new GetBoxByCodeRequestModel()
                {
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id,
                    BoxNo = searchText
                });
                // A server Code other than 1 is treated as a failure, and its Message is shown in
                // the alert.
                if (box.Code != 1)
                    throw new Exception(box.Message);
                // A response with Code 1 but no box or BoxNo still counts as not found.
                if (box.Box?.BoxNo==null)
                    throw new Exception("Не е намерен пакет с номер: " + searchText + " !");
                currentBox = box.Box;
                // No ItemId is sent, so this asks for every item in the package.
                var itemResult = await service.GetItemsInBox(new GetItemsInBoxRequestModel()
                {
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id,
                    BoxId = currentBox.BoxNo,
                    SearchType = 0,
                    ScanType = 0,
                });
                if (itemResult.Code != 1)
                    throw new Exception(itemResult.Message);
                // Must be set before the push: the line page reads AllBoxItems instead of taking
                // the items as a parameter.
                VelvaLixData.LocalData.AllBoxItems = itemResult.Items;
                await Navigation.PushAsync(new RevisionPackageLinesPage(currentBox), true);
            }
            catch (Exception ex)
            {
                // Hides the item header on any failure before the alert is shown.
                IsVisibleItemInfo = false;
                RaiseEventToCall_FocusSearchBar(true);
                await ShowAlertAsync(ex.Message, "Грешка", SharedResources.Contunue);
            }
            finally
            {
                // Cleared on success and failure alike, so the next scan starts from an empty
                // field.
                SearchText = string.Empty;
                IsBusy = false;
                HideLoading();
            }
        }
        void RaiseEventToCall_FocusSearchBar(bool result) => FocusSearchBar?.Invoke(result);
    }
}

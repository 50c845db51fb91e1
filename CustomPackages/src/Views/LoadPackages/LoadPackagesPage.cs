/*
 * Shows a searchable list of packages and opens a tapped package through LoadPackagesViewModel,
 * which serves as the page's BindingContext. The constructor builds the controls, then creates the
 * view model before it wires the list, the bindings and the toolbar. While the page is visible,
 * barcode scanner codes arrive through MessagingCenter and go to the view model's search. Each
 * appearance also reloads the list and clears the search text. Tapping a row copies its fields
 * into a PackageListHeader and hands it to the view model.
 */
using CustomPackages.Resources;
using CustomPackages.UserInterface.ListViews;
using CustomPackages.UserInterface.ListViews.Models;
using CustomPackages.ViewModels.LoadPackages;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Views.Base;
using System;
using Xamarin.Forms;

namespace CustomPackages.Views.LoadPackages
{
    public partial class LoadPackagesPage : BaseContentPage
    {
        /// <summary>
        /// Its text, search command and command parameter are bound in LoadEvents; it is protected,
        /// so derived pages can reach it.
        /// </summary>
        protected SearchBar sbSearchBar;

        protected StackLayout slListView;

        private LoadPackagesListView lvPackages;

        private ToolbarItem tbCreate;
        private ToolbarItem tbExit;

        /// <summary>
        /// Also set as BindingContext, so every string-path binding on this page resolves against
        /// this object.
        /// </summary>
        protected LoadPackagesViewModel vm;
        #region Constructors
        public LoadPackagesPage(string pageTitle)
        {
            sbSearchBar = new SearchBar { Placeholder = SharedResources.SearchByDocumentNumber, BackgroundColor = (Color)Application.Current.Resources["BackgroundColorPrimary"] };

            slListView = new StackLayout { Orientation = StackOrientation.Vertical };

            lvPackages = new LoadPackagesListView
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };

            Title = pageTitle;

            // This must run first: LoadMainControls reads vm.PackageListLVCollection, which would
            // throw a NullReferenceException while vm is still null.
            LoadViewModel();
            LoadMainControls();
            LoadEvents();
            LoadToolBarItems();
        }
        #endregion

        #region	Events	     

        protected override async void OnAppearing()
        {
            // Each scanned code reaches vm.SearchOperations only while this subscription is
            // active, from OnAppearing until OnDisappearing.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
            {
                await vm.SearchOperations(param);
            });

            // The collection is reloaded on every appearance, not only once after construction.
            await vm.UpdatePageCollection();

            // The search text is cleared after the reload; through the TwoWay binding this also
            // resets vm.SearchText.
            sbSearchBar.Text = default;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // This pairs with the Subscribe in OnAppearing, so the page stops handling scanner
            // codes while it is hidden.
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");

            base.OnDisappearing();
        }

        #endregion

        #region	Methods
        private void LoadMainControls()
        {
            LoadDocumentsListViewControls();

            StackLayout slMainContent = new StackLayout { Style = (Style)Application.Current.Resources["mainContentStackLayout"] };
            slMainContent.Children.Add(sbSearchBar);
            slMainContent.Children.Add(slListView);

            Content = slMainContent;
        }

        /// <summary>
        /// One expression assigns both the field and BindingContext, so the two always refer to the
        /// same view model.
        /// </summary>
        protected void LoadViewModel() => BindingContext = vm = new LoadPackagesViewModel(Navigation);

        protected void LoadDocumentsListViewControls()
        {
            // The collection instance is assigned once rather than bound, so the list keeps this
            // object.
            lvPackages.ItemsSource = vm.PackageListLVCollection;

            lvPackages.ItemTapped += LvPackages_ItemTapped;

            Frame frSearchListViewFrame = new Frame { Style = (Style)Application.Current.Resources["frameListViewStyle"] };
            frSearchListViewFrame.Content = lvPackages;

            slListView.Children.Add(frSearchListViewFrame);
        }

        private void LoadEvents()
        {
            sbSearchBar.SetBinding(SearchBar.TextProperty, nameof(vm.SearchText), BindingMode.TwoWay, null, null);
            sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, nameof(vm.SearchCommand), BindingMode.Default, null, null);
            // The command parameter is bound to the search bar's own Text, so SearchCommand
            // receives the text that is in the box when search is pressed.
            sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding { Source = sbSearchBar, Path = "Text" });
        }

        private void LoadToolBarItems()
        {
            // Secondary items go to the overflow menu; Priority 0 places this item before the exit
            // item, which has Priority 1.
            tbCreate = new ToolbarItem { Text = "Нов", Order = ToolbarItemOrder.Secondary, Priority = 0, IsEnabled = true };
            tbCreate.SetBinding(MenuItem.CommandProperty, nameof(vm.CreatePackagesListCommand), BindingMode.Default, null, null);
            ToolbarItems.Add(tbCreate);

            tbExit = new ToolbarItem { Text = "Изход", Order = ToolbarItemOrder.Secondary, Priority = 1, IsEnabled = true };

            ToolbarItems.Add(tbExit);

            // The exit item has no command binding; clicking it calls ReturnToLoginPage from the
            // base page.
            tbExit.Clicked += async (sender, e) =>
            {
                await ReturnToLoginPage();
            };
        }
        #endregion

        #region	Event listings
        private async void LvPackages_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Only PackageListLVModel rows are handled; any other item type is ignored.
            if (e.Item is PackageListLVModel model)
            {
                // Clearing the selection removes the highlight from the tapped row.
                lvPackages.SelectedItem = default;

                var p = new PackageListHeader
                {
                    Id = model.Id,
                    DocumentNo = model.DocumentNo,
                    CreateDate = model.CreateDate,
                    DriverName = model.DriverName,
                    RegistrationNo = model.RegistrationNo
                };

                await vm.OpenVehicleDataPage(p);
            }
        }
        #endregion
    }
}

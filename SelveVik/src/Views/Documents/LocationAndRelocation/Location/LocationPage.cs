/*
 * Presents a single search bar for entering or scanning a code, with the work done by
 * LocationPageViewModel. Typed text goes through its SearchText and SearchCommand bindings, and
 * while the page is visible scanned codes are passed to ScannerBarcodeOperations. A secondary
 * toolbar item leads to the login page.
 */
using Acr.UserDialogs;
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Services;
using SelveVik.UserInterface.ListViews;
using SelveVik.ViewModels.DocumentPage;
using SelveVik.Views.Base;
using SelveVik.Views.Login;
using System;
using Xamarin.Forms;

namespace SelveVik.Views.Documents.LocationAndRelocation.Location
{
    public class LocationPage : BaseContentPage
    {
        #region Controls

        private SearchBar sbSearchBar;
        private ToolbarItem tbExit;
        
        #endregion

        #region PageViewModel

        private LocationPageViewModel vm;

        #endregion

        #region Methods

        public LocationPage()
        {
            sbSearchBar = new SearchBar { Placeholder = SharedResources.SearchByCode, BackgroundColor = (Color)Application.Current.Resources["BackgroundColorPrimary"] };

            Title = LocationRelocationResources.Location;

            // The view model is created before LoadEvents binds the search bar to it by property
            // name.
            LoadViewModel();

            LoadMainControls();

            LoadEvents();

            LoadToolBarItems();
        }

        protected override async void OnAppearing()
        {
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
            {
                await vm.ScannerBarcodeOperations(param);
            });

            // Clears any text left from a previous visit each time the page appears.
            sbSearchBar.Text = null;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Removing the subscription stops scans from reaching this view model while another
            // page is on top; OnAppearing subscribes again.
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");

            base.OnDisappearing();
        }

        protected virtual void LoadViewModel()
        {
            BindingContext = vm = new LocationPageViewModel(Navigation);
        }

        private void LoadMainControls()
        {
            Content = new StackLayout
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                Children =
                {
                    sbSearchBar,
                }
            };
        }

        protected virtual void LoadEvents()
        {
            sbSearchBar.SetBinding(SearchBar.TextProperty, "SearchText");
            sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, "SearchCommand");
            // The parameter is bound to the bar's own Text, so SearchCommand receives the text
            // currently shown.
            sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding { Source = sbSearchBar, Path = "Text" });
        }

        private void LoadToolBarItems()
        {
            tbExit = new ToolbarItem { Text = "Изход", Order = ToolbarItemOrder.Secondary, Priority = 3, IsEnabled = true };

            ToolbarItems.Add(tbExit);

            tbExit.Clicked += async (sender, e) =>
            {
                // GoToLogin is pushed on top of the current navigation stack, so this page stays
                // beneath it.
                await Navigation.PushAsync(new GoToLogin());
            };
        }

        #endregion
    }
}

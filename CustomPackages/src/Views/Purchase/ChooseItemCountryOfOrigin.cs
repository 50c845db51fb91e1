/*
 * Shows a searchable, paged list of countries and hands the chosen country's Id back to an
 * awaiting caller. The constructor creates the view model with the initial country, builds the
 * controls, wires the bindings and puts the initial country into the search bar. On appearing, the
 * first page is loaded for the current search text, the view model's SetPageResult event is hooked
 * and the search bar gets focus. A result completes the task from ReturnPageResult, whether it
 * comes from a row tap or from the view model's event.
 */
using SelveVik.Models.Nomenclature;
using SelveVik.Views.Base;
using Xamarin.Forms;
using CustomPackages.ViewModels.Purchase;
using System;
using System.Collections;
using System.Threading.Tasks;
using CustomPackages.UserInterface.ListViews;

namespace CustomPackages.Views.Purchase
{
    /// <summary>
    /// Page for picking a country of origin; the caller awaits ReturnPageResult and
    /// receives the chosen country's Id.
    /// </summary>
    public class ChooseItemCountryOfOrigin : BaseContentPage
    {
        SearchBar sbSearchBar;
        /// <summary>
        /// Created with the field, so it already exists when LoadDocumentsListViewControls adds the
        /// frame to it.
        /// </summary>
        StackLayout slListView = new StackLayout { Orientation = StackOrientation.Horizontal};

        ChooseItemCountryOfOriginListView lvCountries = new ChooseItemCountryOfOriginListView ();

        CustomPackages.ViewModels.Purchase.ChooseItemCountryOfOriginVewModel vm;

        /// <summary>
        /// Holds a value only between a ReturnPageResult call and the first result that arrives
        /// after it.
        /// </summary>
        TaskCompletionSource<string> _taskCompletionSource;

        string countryOfOrigin;

        public ChooseItemCountryOfOrigin(string countryOfOrigin)
        {
            Title = "Избор на държава";
            this.countryOfOrigin = countryOfOrigin;

            // Must run before LoadMainControls, which reads vm.CountriesLVCollection through
            // LoadDocumentsListViewControls.
            LoadViewModel();

            LoadMainControls();

            LoadEvents();


            // Assigned after LoadEvents, so the two-way binding pushes the value into SearchText,
            // and a changed value raises OnTextChanged.
            sbSearchBar.Text = this.countryOfOrigin;
        }

        protected override async void OnAppearing()
        {
            await vm.CreatePageCollection(sbSearchBar.Text, 1);

            // Lets the view model finish the page's task through the same path as a row tap.
            vm.SetPageResult += SetPageResult;

            FocusSearchBar(true);
            base.OnAppearing();
            base.OnAppearing();
        }

        void LoadViewModel()
        {
            BindingContext = vm = new ChooseItemCountryOfOriginVewModel(Navigation, countryOfOrigin);
        }

        void LoadMainControls()
        {
            var mainContent = new StackLayout
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"]
            };

            sbSearchBar = new SearchBar
            {
                BackgroundColor = (Color)Application.Current.Resources["BackgroundColorPrimary"],
            };

            var labelNotFoundResults = new Label
            {
                Style = (Style)Application.Current.Resources["labelNotFound"],

            };

            labelNotFoundResults.SetBinding(Label.TextProperty, "LabelNotFoundText");
            labelNotFoundResults.SetBinding(Label.IsVisibleProperty, "IsVisibleLabelNotFound");

            LoadDocumentsListViewControls();

            mainContent.Children.Add(sbSearchBar);
            mainContent.Children.Add(slListView);
            mainContent.Children.Add(labelNotFoundResults);

            Content = mainContent;
        }

        void LoadDocumentsListViewControls()
        {
            lvCountries.ItemsSource = vm.CountriesLVCollection;
            lvCountries.ItemTapped += LvItemsLines_ItemTapped;
            lvCountries.ItemAppearing += async (sender, e) =>
            {
                var collection = lvCountries.ItemsSource as IList;
                if (collection == null || collection.Count == 0)
                    return;

                if (e.Item != collection[collection.Count - 1])
                    return;

                // Passes the current search text, so the next page stays filtered by what the user
                // typed.
                if (vm.loadMorePages)
                    await vm.UpdatePageCollection(sbSearchBar.Text);
            };

            var frame = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = lvCountries
            };

            slListView.Children.Add(frame);
            slListView.SetBinding(StackLayout.IsVisibleProperty, "IsVisibleLV");

        }

        protected virtual void LoadEvents()
        {
            sbSearchBar.SetBinding(SearchBar.TextProperty, "SearchText");
            sbSearchBar.SetBinding(SearchBar.PlaceholderProperty, "SearchBarPlaceholder");
            sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, "SearchCommand");


            sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding { Source = sbSearchBar, Path = "Text" });
            sbSearchBar.TextChanged += OnTextChanged;
        }

        private async void OnTextChanged(object sender, EventArgs e)
        {
            var searchBar = (SearchBar)sender;

            // The list is reloaded here only when the text is cleared (null, empty or whitespace);
            // other searches run through SearchCommand when submitted.
            if (string.IsNullOrWhiteSpace(searchBar.Text))
                await vm.CreatePageCollection(searchBar.Text, 0);
        }

        private void LvItemsLines_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as CountryModel;

            if (item == null)
                return;

            lvCountries.SelectedItem = null;

            // The result is the country's Id, not the text shown in the row.
            SetPageResult(item.Id);

        }

        /// <summary>
        /// Each call makes a new source. A task returned by an earlier call is then no longer
        /// referenced, and later results never complete it.
        /// </summary>
        public Task<string> ReturnPageResult()
        {
            _taskCompletionSource = new TaskCompletionSource<string>();
            return _taskCompletionSource.Task;
        }

        private void SetPageResult(string result)
        {
            // Results that arrive before ReturnPageResult, or after the first result, are dropped.
            // Setting the field back to null means SetResult runs once per task, because a second
            // SetResult on the same source would throw.
            if (_taskCompletionSource != null)
            {
                _taskCompletionSource.SetResult(result);
                _taskCompletionSource = null;
            }
        }

        /// <summary>
        /// A false argument does nothing. For true, focus is requested on the main thread 250 ms
        /// later, after OnAppearing has returned.
        /// </summary>
        void FocusSearchBar(bool obj)
        {
            if (obj)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(250);
                    sbSearchBar.Focus();
                });
            }
        }
    }
}

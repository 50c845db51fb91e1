/*
 * Looks up shelf availability from either typed search text or codes posted by a barcode scanner
 * through MessagingCenter, and shows the results in a list bound to the view model's
 * ShelfCollection. While the page is visible, OnAppearing subscribes to the scanner message and
 * forwards each code to vm.SearchOperations, and OnDisappearing removes that subscription. The
 * search bar runs SearchCommand with its own current text as the parameter. A shelf-info header
 * shows the bound ShelfNo, and the view model shows or hides the header and the list through
 * separate flags. The view model can request focus on the search bar through its FocusSearchBar
 * event.
 */
using SelveVik.CustomControls.Effects;
using FAIconOperations = SelveVik.Helpers.Fonts.FAOperations;
using SelveVik.Models;
using SelveVik.UserInterface.ListViews;
using SelveVik.ViewModels.DocumentPage.LocationAndRelocationPage.ShelfPage;
using SelveVik.Views.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.Views.Documents.LocationAndRelocation.ShelfPage
{
    public class ShelfAvailabilityPage : BaseContentPage
    {
        #region === Controls ===
        private SearchBar sbSearchBar;
        #endregion

        private ShelfAvailabilityPageViewModel vm;

        /// <summary>
        /// Field initializers run before the constructor body, so both controls exist when
        /// LoadDocumentsListViewControls fills them.
        /// </summary>
        private StackLayout slListView = new StackLayout { Orientation = StackOrientation.Horizontal };
        private ShelfAvailabilityListView lvShelfAvailabilities = new ShelfAvailabilityListView
        {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Start,
        };

        public ShelfAvailabilityPage()
        {
            Title = "Наличност рафт";

            // LoadViewModel must come first because LoadDocumentsListViewControls reads
            // vm.ShelfCollection. LoadEvents must come last because sbSearchBar is only created in
            // LoadMainControls.
            this.LoadViewModel();
            this.LoadMainControls();
            this.LoadEvents();
        }

        protected override void OnAppearing()
        {
            // The payload is the scanned code. Because the matching Unsubscribe is in
            // OnDisappearing, scans reach this page only while it is showing.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
            {
                await vm.SearchOperations(param);

            });

            // The view model raises this with a bool, and FocusSearchBar acts only on true.
            vm.FocusSearchBar += FocusSearchBar;

            // The bar is cleared on every appearance, so text from an earlier search is not left
            // in it.
            sbSearchBar.Text = string.Empty;
            FocusSearchBar(true);

            base.OnAppearing();
        }


        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");
            base.OnDisappearing();
        }

        private void LoadViewModel()
        {
            BindingContext = vm = new ShelfAvailabilityPageViewModel(Navigation);
        }

        private void LoadMainControls()
        {
            sbSearchBar = new SearchBar
            {
                Placeholder = "Сканирайте рафт",
                BackgroundColor = (Color)Application.Current.Resources["BackgroundColorPrimary"],
            };

            #region === Shelf Info ===
            // The layout is two auto-sized columns in one row: the info icon goes in column 0 and
            // the wrapping title in column 1.
            var gridShelfInfo = new Grid
            {
                Padding = new Thickness(5, 5),
                BackgroundColor = Color.White,
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                }
            };

            RoundCornersEffect.SetCornerRadius(gridShelfInfo, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            string iconInfo = "\uF05A";
            var image = new Image
            {
                Source = FAIconOperations.GetFontImageSource(iconInfo, (Color)Application.Current.Resources["colorAccentLightBlue"], 28),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 20,
                HeightRequest = 20
            };

            var titleSpan = new FormattedString();

            titleSpan.Spans.Add(new Span
            {
                Text = "Справка за наличност на артикули на рафт: ",
                LineHeight = 1.2,
                FontSize = 17,
            });

            Span shelfNoSpan = new Span
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                LineHeight = 1.2,
                FontSize = 17,
            };
            // This span holds the shelf number and follows ShelfNo on the view model, so the title
            // updates when a new shelf is searched.
            shelfNoSpan.SetBinding(Span.TextProperty, new Binding("ShelfNo"));

            titleSpan.Spans.Add(shelfNoSpan);

            var labelTitle = new Label
            {
                FormattedText = titleSpan,
                LineBreakMode = LineBreakMode.WordWrap
            };


            gridShelfInfo.Children.Add(image, 0, 0);
            gridShelfInfo.Children.Add(labelTitle, 1, 0);
            // The whole header, icon and title, is hidden while IsVisibleShelfInfo is false.
            gridShelfInfo.SetBinding(Grid.IsVisibleProperty, new Binding("IsVisibleShelfInfo"));
            #endregion

            LoadDocumentsListViewControls();

            Content = new StackLayout
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                Children =
                {
                    sbSearchBar,
                    gridShelfInfo,
                    slListView,
                }
            };
        }

        private void LoadDocumentsListViewControls()
        {
            // ItemsSource is assigned once rather than bound, so the list tracks only this
            // collection instance. If the view model later assigns a new collection to
            // ShelfCollection, the list does not show it. Adds and removes appear only if the
            // collection raises change notifications.
            lvShelfAvailabilities.ItemsSource = vm.ShelfCollection;
            var listViewFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = lvShelfAvailabilities
            };
            slListView.Children.Add(listViewFrame);

            // IsVisibleProperty is declared on VisualElement, so this hides the whole horizontal
            // container that wraps the list frame.
            slListView.SetBinding(Frame.IsVisibleProperty, new Binding("IsVisibleShelfAvailabilitiesLV"));
        }

        private void LoadEvents()
        {

            sbSearchBar.SetBinding(SearchBar.TextProperty,new Binding("SearchText"));
            sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, new Binding("SearchCommand"));

            // The Source is the search bar itself rather than the BindingContext, so the command
            // receives the text currently in the bar.
            sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding()
            {
                Source = sbSearchBar,
                Path = "Text"
            });

        }

        /// <summary>
        /// A false argument does nothing, so the view model cannot use this event to remove focus.
        /// </summary>
        private void FocusSearchBar(bool obj)
        {
            if (obj)
            {
                // The focus call is posted to the UI thread and delayed 250 ms. When it is called
                // from OnAppearing, it therefore runs after that method has returned.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(250);
                    sbSearchBar.Focus();
                });
            }
        }
    }
}

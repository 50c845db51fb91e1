/*
 * Builds in code a page with an info panel and a search bar whose text and search action are bound
 * to RevisionPackagesPageViewModel. A search comes either from the bar's SearchCommand, which
 * receives the bar's current text, or from a barcode scan. Scans arrive through MessagingCenter
 * only while the page is shown and go to the view model's SearchOperations. The view model can
 * request focus on the bar through its FocusSearchBar event, and the bar is cleared and focused on
 * every appearance.
 */
using CustomPackages.Resources;
using CustomPackages.ViewModels.Packages;
using SelveVik.CustomControls.Effects;
using FAIconOperations = SelveVik.Helpers.Fonts.FAOperations;
using SelveVik.Views.Base;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CustomPackages.Views.Packages
{
    public class RevisionPackagesPage : BaseContentPage
    {
        #region Controls

        SearchBar sbSearchBar;

        #endregion

        #region Globals

        RevisionPackagesPageViewModel vm;

        #endregion

        #region Constructors

        public RevisionPackagesPage()
        {
            Title = PackagesResource.RevisionPackages;
            // LoadMainControls must run before LoadEvents, because LoadEvents sets bindings on the
            // search bar that LoadMainControls creates.
            LoadViewModel();
            LoadMainControls();
            LoadEvents();
        }

        #endregion

        #region Base Methods

        protected override void OnAppearing()
        {
            // The subscription lives only between OnAppearing and OnDisappearing, so scans reach
            // this page only while it is visible. The unsubscribe must use the same message name
            // and type arguments.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (o, param) =>
            {
                await vm.SearchOperations(param);
            });

            vm.FocusSearchBar += FocusSearchBar;
            // Clears the previous search each time the page comes back into view, before focus is
            // requested.
            sbSearchBar.Text = string.Empty;
            FocusSearchBar(true);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");
            base.OnDisappearing();
        }

        #endregion

        #region Methods

        private void LoadViewModel()
        {
            // The view model also becomes the BindingContext, which the name-based bindings in
            // LoadEvents resolve against.
            BindingContext = vm = new RevisionPackagesPageViewModel(this.Navigation);
        }

        private void LoadMainControls()
        {
            // Two Auto columns place the icon and the message side by side in a single Auto row.
            Grid grid = new Grid
            {
                Padding = new Thickness(5, 5),
                BackgroundColor = Color.White,
                ColumnDefinitions =
                    {
                        new ColumnDefinition
                        {
                            Width = GridLength.Auto
                        },
                         new ColumnDefinition
                        {
                            Width = GridLength.Auto
                        },
                    },
                RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        },
                    }
            };

            // The corner radius is read from the application resources and converted to an int for
            // the effect.
            RoundCornersEffect.SetCornerRadius(grid, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            var img = new Image()
            {
                Source = FAIconOperations.GetFontImageSource(
                         FAIconOperations.info_circle,
                         (Color)Application.Current.Resources["colorAccentLightBlue"],
                         28),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 20,
                HeightRequest = 20

            };

            var lbl = new Label()
            {
                Text = PackagesResource.RevisionPackagesPageInfoMsg,
                LineHeight = 1.0,
                FontSize = 15,
                LineBreakMode = LineBreakMode.WordWrap
            };

            grid.Children.Add(img, 0, 0);
            grid.Children.Add(lbl, 1, 0);

            sbSearchBar = new SearchBar { Placeholder = PackagesResource.SearchByBoxNo, BackgroundColor = (Color)Application.Current.Resources["BackgroundColorPrimary"] };

            StackLayout stackLayout = new StackLayout
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                Children =
                {
                    grid,
                    sbSearchBar,
                }
            };

            Content = stackLayout;
        }
        private void LoadEvents()
        {
            sbSearchBar.SetBinding(SearchBar.TextProperty, nameof(vm.SearchText));
            sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, nameof(vm.SearchCommand));
            // The command parameter is bound to the bar's own Text rather than to the view model,
            // so the command receives exactly the text shown in the bar when the user submits.
            sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding { Source = sbSearchBar, Path = nameof(sbSearchBar.Text) });
        }

        /// <summary>
        /// Does nothing for false. For true it posts to the main thread, waits 250 ms, then focuses
        /// the search bar.
        /// </summary>
        void FocusSearchBar(bool obj)
        {
            if (obj)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await System.Threading.Tasks.Task.Delay(250); sbSearchBar.Focus();
                });
            }
        }
        #endregion
    }
}

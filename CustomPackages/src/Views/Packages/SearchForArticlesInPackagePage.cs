/*
 * Builds in code a page for looking up an article inside a package, driven by
 * SearchForArticlesInPackagePageViewModel. It has an info panel, a search bar, a header for the
 * found item and a list. A search comes from the bar's command with its current text, or from a
 * barcode scan sent through MessagingCenter while the page is visible, and goes to the view
 * model's SearchOperations. The header and the list share the view model's IsVisibleItemInfo flag,
 * so they show and hide together. The bar is cleared and focused on every appearance and again
 * whenever the view model raises FocusSearchBar.
 */
using CustomPackages.Resources;
using CustomPackages.UserInterface.ListViews;
using CustomPackages.ViewModels.Packages;
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using FAIconOperations = SelveVik.Helpers.Fonts.FAOperations;
using SelveVik.Views.Base;
using System;
using Xamarin.Forms;

namespace CustomPackages.Views.Packages
{
    public class SearchForArticlesInPackagePage : BaseContentPage
    {
        #region Controls

        SearchBar sbSearchBar;
        /// <summary>
        /// Created with the page so that LoadDocumentsListViewControls can add the list frame to it
        /// and LoadMainControls can bind its visibility.
        /// </summary>
        StackLayout slListView = new StackLayout() { Orientation = StackOrientation.Horizontal };
        ArticlesInPackageListView lvItems = new ArticlesInPackageListView();

        #endregion

        #region Globals

        SearchForArticlesInPackagePageViewModel vm;

        #endregion

        #region Constructors

        public SearchForArticlesInPackagePage()
        {
            Title = PackagesResource.SearchForArticlesInPackage;
            // LoadViewModel must come first here, because LoadMainControls reads
            // vm.ItemsCollection for the list. LoadEvents needs the search bar that
            // LoadMainControls creates.
            LoadViewModel();
            LoadMainControls();
            LoadEvents();
        }

        #endregion

        #region Base Methods

        protected override void OnAppearing()
        {
            // Scans are handled only between this subscribe and the matching unsubscribe in
            // OnDisappearing, so a scan made while another page is on top does not search here.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (o, param) =>
            {
                await vm.SearchOperations(param);
            });

            // Clears the last search whenever the page is shown again.
            sbSearchBar.Text = string.Empty;
            vm.FocusSearchBar += FocusSearchBar;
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
            // The view model becomes the BindingContext, so the name-based bindings on the header
            // labels, grid and list container resolve against it.
            BindingContext = vm = new SearchForArticlesInPackagePageViewModel(this.Navigation);
        }

        private void LoadMainControls()
        {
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

            // Same resource-driven corner radius as the item header below.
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
                Text = PackagesResource.SearchForArticlesInPackagePageInfoMsg,
                LineHeight = 1.0,
                FontSize = 15,
                LineBreakMode = LineBreakMode.WordWrap
            };

            grid.Children.Add(img, 0, 0);
            grid.Children.Add(lbl, 1, 0);

            sbSearchBar = new SearchBar { Placeholder = PackagesResource.SearchByItem, BackgroundColor = (Color)Application.Current.Resources["BackgroundColorPrimary"] };


            // Header for the found item. Its single star column takes the full width, with the id
            // in the first row and the description in the second.
            var grd = new Grid
            {
                RowSpacing = 1,
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                        new ColumnDefinition
                        {
                            Width = new GridLength(0.1, GridUnitType.Star)
                        },

                    },
                RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        },
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        }

                    }

            };

            RoundCornersEffect.SetCornerRadius(grd, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            Label lblTitle = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextTransform = TextTransform.Uppercase,
                FontSize = 20,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            // Bound by name to ItemId; TextTransform displays it in upper case whatever the source
            // casing.
            lblTitle.SetBinding(Label.TextProperty, nameof(vm.ItemId));

            Label lblDescription = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            lblDescription.SetBinding(Label.TextProperty, nameof(vm.Description));
            // The description row can be hidden on its own while the id stays visible.
            lblDescription.SetBinding(Label.IsVisibleProperty, nameof(vm.IsVisibleDescription));

            grd.Children.Add(lblTitle, 0, 0);
            grd.Children.Add(lblDescription, 0, 1);
            // Uses the same flag as slListView, so the header and the list appear and disappear
            // together.
            grd.SetBinding(Grid.IsVisibleProperty, nameof(vm.IsVisibleItemInfo));

            var grdListView = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                ColumnSpacing = 2,
                RowSpacing = 2,
                ColumnDefinitions =
                    {
                        new ColumnDefinition
                        {
                            Width = new GridLength(0.5, GridUnitType.Star)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(0.5, GridUnitType.Star)
                        },
                    },
                RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        }
                    }
            };

            // Needs vm to be set already, because it reads vm.ItemsCollection.
            LoadDocumentsListViewControls();

            slListView.SetBinding(StackLayout.IsVisibleProperty, nameof(vm.IsVisibleItemInfo));

            StackLayout stackLayout = new StackLayout
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                Children =
                {
                    grid,
                    sbSearchBar,
                    grd,
                    slListView,
                }
            };

            Content = stackLayout;
        }

        private void LoadDocumentsListViewControls()
        {
            // Assigned once to the collection object rather than bound. The list follows changes
            // to ItemsCollection only while the view model keeps that same instance and changes
            // its contents.
            lvItems.ItemsSource = vm.ItemsCollection;

            //Allowing the scrolling of the rows of the whole listview
            Frame frame = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = lvItems
            };
            // The frame is the only child of slListView, so hiding slListView hides the whole
            // list.
            slListView.Children.Add(frame);
        }

        private void LoadEvents()
        {
            sbSearchBar.SetBinding(SearchBar.TextProperty, nameof(vm.SearchText));
            sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, nameof(vm.SearchCommand));
            // The command parameter follows the bar's own Text, so the view model receives the
            // typed text when the user submits.
            sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding { Source = sbSearchBar, Path = nameof(sbSearchBar.Text) });
        }

        /// <summary>
        /// Does nothing for false. For true it queues work on the main thread that waits 250 ms and
        /// then focuses the search bar.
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

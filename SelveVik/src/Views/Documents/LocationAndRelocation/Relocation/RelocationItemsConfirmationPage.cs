/*
 * Builds a confirmation page for a shelf-to-shelf relocation of items. The constructor stores the
 * quantity and the source and target shelf codes and descriptions, builds a view model from them,
 * and makes it the binding context. Labels then bind to that view model by property name, and the
 * item list shows the view model's collection. The layout puts two rounded shelf panels above a
 * two-column heading and a framed list, all inside the base page's scroll view.
 */
using SelveVik.CustomControls.Effects;
using SelveVik.UserInterface.ListViews;
using SelveVik.ViewModels.DocumentPage.LocationAndRelocationPage;
using SelveVik.Views.Base;
using System;
using Xamarin.Forms;

namespace SelveVik.Views.Documents.LocationAndRelocation.Relocation
{
    public class RelocationItemsConfirmationPage : BaseItemDetailedPage
    {
        /// <summary>
        /// Holds the framed item list; field initializers run before the base constructor, so this
        /// and the list view exist even if the base page builds its content during construction.
        /// </summary>
        StackLayout slItemRelocationListView = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.StartAndExpand, HeightRequest = 140 };
        RecolacationItemsListView lvItemQuantity = new RecolacationItemsListView();

        /// <summary>
        /// Set only by LoadViewModel; any code that reads it before that call gets null.
        /// </summary>
        RelocationItemsConfirmationPageViewModel vm;

        /// <summary>
        /// These five values are kept only so LoadViewModel can pass them to the view model.
        /// </summary>
        string fromShelfCode;
        string toShelfCode;
        string itemQuantity;
        string toShelfDescr;
        string fromShelfDescr;

        /// <summary>
        /// Every parameter is a string, so a caller who swaps two arguments still compiles but
        /// shows wrong shelves; note that the order here differs from the view model constructor's
        /// order.
        /// </summary>
        public RelocationItemsConfirmationPage(string itemQuantity, string toShelfCode, string fromShelfCode, string fromShelfDescr, string toShelfDescr)
        {
            this.toShelfCode = toShelfCode;
            this.fromShelfCode = fromShelfCode;
            this.itemQuantity = itemQuantity;
            this.toShelfDescr = toShelfDescr;
            this.fromShelfDescr = fromShelfDescr;

            Title = "Релокирани артикули";

            //Load the viewModel.
            LoadViewModel();

            // Must follow LoadViewModel, because it reads vm.ItemsQuantityCollection and would
            // throw on a null vm.
            LoadListViewsControls();

            // Runs after the base constructor, so it removes any toolbar items added before this
            // point.
            ToolbarItems.Clear();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected void LoadViewModel()
        {
            // Forwards Navigation and reorders the stored strings to the view model's parameter
            // order (target code, source code, quantity, source description, target description).
            BindingContext = vm = new RelocationItemsConfirmationPageViewModel(Navigation, toShelfCode, fromShelfCode, itemQuantity, fromShelfDescr, toShelfDescr);
        }

        protected override void LoadPageMainContent()
        {
            // Four equal star columns: for a 400-unit-wide grid each is 100, so a label spanning
            // two columns gets 200.
            Grid gridTopDocumentInformation = new Grid
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(0.25, GridUnitType.Star) },
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Auto}
                }
            };

            Grid gridTopRelocatedLocationInformation = new Grid
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(0.25, GridUnitType.Star) },
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Auto}
                }
            };

            // Convert.ToInt32 rounds a non-integer resource to the nearest integer, so 7.6 becomes
            // 8; a missing key fails at runtime.
            RoundCornersEffect.SetCornerRadius(gridTopDocumentInformation, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));
            RoundCornersEffect.SetCornerRadius(gridTopRelocatedLocationInformation, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            Label lblFromShelf = new Label
            {
                Text = "Изписано от рафт:",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            Label lblFromShelfCode = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            // Bindings resolve by name against the binding context; a misspelled path raises no
            // error and leaves the label empty.
            lblFromShelfCode.SetBinding(Label.TextProperty, "FromShelfCode");

            Label lblFromShelfDescrValue = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            lblFromShelfDescrValue.SetBinding(Label.TextProperty, "FromShelfDescr");

            Label lblToShelfDescr = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            lblToShelfDescr.SetBinding(Label.TextProperty, "ToShelfDescr");

            Label lblToShelf = new Label
            {
                Text = "Заприходено на рафт:",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            Label lblToShelfCode = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            lblToShelfCode.SetBinding(Label.TextProperty, "ToShelfCode");

            // Each panel puts the caption in columns 0–1 and the code in columns 2–3 of row 0,
            // with the description below in row 1.
            gridTopDocumentInformation.Children.Add(lblFromShelf, 0, 0);
            Grid.SetColumnSpan(lblFromShelf, 2);
            gridTopDocumentInformation.Children.Add(lblFromShelfCode, 2, 0);
            Grid.SetColumnSpan(lblFromShelfCode, 2);
            gridTopDocumentInformation.Children.Add(lblFromShelfDescrValue, 0, 1);
            Grid.SetColumnSpan(lblFromShelfDescrValue, 2);
            gridTopRelocatedLocationInformation.Children.Add(lblToShelf, 0, 0);
            Grid.SetColumnSpan(lblToShelf, 2);
            gridTopRelocatedLocationInformation.Children.Add(lblToShelfCode, 2, 0);
            Grid.SetColumnSpan(lblToShelfCode, 2);
            gridTopRelocatedLocationInformation.Children.Add(lblToShelfDescr, 0, 1);
            Grid.SetColumnSpan(lblToShelfDescr, 2);

            // Two half-width columns that line up the item heading with the quantity or serial
            // number heading.
            Grid gridDocumentListViewHeadings = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(0.5, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(0.5, GridUnitType.Star) },
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto }
                  }
            };

            Label lblItemCode = new Label
            {
                Text = "Артикул",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(3, 6, 0, 6)
            };

            Label lblItemQuantityOrSerialNo = new Label
            {
                Text = "Кол./Сериен Ном.",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            };

            gridDocumentListViewHeadings.Children.Add(lblItemCode, 0, 0);
            gridDocumentListViewHeadings.Children.Add(lblItemQuantityOrSerialNo, 1, 0);

            Frame frameHeadings = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = gridDocumentListViewHeadings
            };

            // Adds the framed list to slItemRelocationListView; calling this method again would
            // add a second frame.
            LoadDocumentsListViewControls();

            //Makes the page scrollable.
            scrollView.Content = new StackLayout
            {
                Children =
                {
                    gridTopDocumentInformation,
                    gridTopRelocatedLocationInformation,
                    frameHeadings,
                    slItemRelocationListView
                }
            };
        }

        protected override void LoadArrowButtons()
        {
            // Hides the base page's arrow button grid on this page.
            gridArrowBtn.IsVisible = false;
        }

        /// <summary>
        /// Left empty, so this page attaches no event handlers of its own.
        /// </summary>
        protected override void LoadEvents()
        {
           
        }

        void LoadListViewsControls()
        {
            // Only the collection reference is assigned, so later changes reach the list only if
            // the collection raises change notifications.
            lvItemQuantity.ItemsSource = vm.ItemsQuantityCollection;
        }

        /// <summary>
        /// Virtual, so a derived page can wrap or place the list view differently.
        /// </summary>
        protected virtual void LoadDocumentsListViewControls()
        {
            Frame frameItemQuantityListView = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = lvItemQuantity
            };
            // The 140-unit height request on the stack caps how much room the list asks for inside
            // the scroll view.
            slItemRelocationListView.Children.Add(frameItemQuantityListView);
        }
    }
}

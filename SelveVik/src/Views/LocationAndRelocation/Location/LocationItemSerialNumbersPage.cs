/*
 * Shows the serial numbers of one item on one shelf: a rounded card with the item code,
 * description and shelf code, then a header label, then a fixed-height list of serial numbers. The
 * constructor passes the selected model and the page's navigation to the view model, which becomes
 * the binding context. Only then does it build the controls, since the list reads the view model's
 * collection. The list has no tap or scroll handlers, so it shows whatever the view model has
 * loaded.
 */
using System;
using Xamarin.Forms;

using SelveVik.Resources.Resx;
using SelveVik.Models.Documents.Locations;
using SelveVik.Views.Base;
using SelveVik.UserInterface.ListViews;
using SelveVik.CustomControls.Effects;
using SelveVik.UserInterface;
using SelveVik.ViewModels.DocumentPage.LocationAndRelocationPage;

namespace SelveVik.Views.LocationAndRelocation.Location
{
    public class LocationItemSerialNumbersPage : BaseContentPage
    {
        /// <summary>
        /// The height request of 240 caps the space the list frame asks for below the header card.
        /// </summary>
        private StackLayout slSerialNumbersListView = new StackLayout()
        {
            Orientation = StackOrientation.Vertical,
            VerticalOptions = LayoutOptions.StartAndExpand,
            HeightRequest = 240,
        };

        private LocationSerialNumbersListView lvSerialNumbers = new LocationSerialNumbersListView()
        {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Start,
        };
        
        private LocationSerialNumbersViewModel vm;
        private ItemSerialNumbersForShelfModel currentItemSerialNumbersForShelf;


        public LocationItemSerialNumbersPage(ItemSerialNumbersForShelfModel currentItemSerialNumbersForShelf)
        {
            this.Title = Title = DocumentResources.SerialNumbers;
            this.currentItemSerialNumbersForShelf = currentItemSerialNumbersForShelf;

            LoadViewModel();

            LoadMainControls();
            LoadEvents();
        }

        /// <summary>
        /// Virtual but called from the constructor, so an override runs before a subclass
        /// constructor body has set its own fields.
        /// </summary>
        protected virtual void LoadViewModel()
        {
            this.BindingContext = vm = new LocationSerialNumbersViewModel(this.Navigation, currentItemSerialNumbersForShelf);
        }

        private void LoadMainControls()
        {
            // Two star columns split the width 60/40. The first two rows span both columns, and
            // the third pairs the shelf caption with the shelf code.
            var docDetailsGrid = new Grid
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) }
                    },
                RowDefinitions =
                    {
                        new RowDefinition {Height = GridLength.Auto },
                        new RowDefinition {Height = GridLength.Auto },
                        new RowDefinition {Height = GridLength.Auto },
                    }
            };
            // The mediumCornerRadius resource must be present and convertible to an integer, or
            // this line throws.
            RoundCornersEffect.SetCornerRadius(docDetailsGrid, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            // The binding paths use the model's property names but resolve against the page's
            // binding context, which is the view model set in LoadViewModel; the same holds for
            // the description and shelf code labels.
            var lblHeadCode = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextTransform = TextTransform.Uppercase,
                FontSize = 20,
                TextColor = Color.FromHex("#898e91"),
            }; lblHeadCode.SetBinding(Label.TextProperty, nameof(ItemSerialNumbersForShelfModel.ItemId));

            var lblDescription = new Label
            {
                FontSize = 17,
                TextColor = Color.FromHex("#898e91"),
            }; lblDescription.SetBinding(Label.TextProperty, nameof(ItemSerialNumbersForShelfModel.Description));

            var lblShelf = new Label
            {
                Text = DocumentResources.Shelf + ":",
                FontSize = 17,
                TextColor = Color.FromHex("#898e91"),
            };            

            var lblShelfCode = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 17,
                TextColor = Color.FromHex("#898e91"),
            }; lblShelfCode.SetBinding(Label.TextProperty, nameof(ItemSerialNumbersForShelfModel.ShelfCode));


            docDetailsGrid.Children.Add(lblHeadCode, 0, 0);
            // Spanning both columns lets a long code use the full card width.
            Grid.SetColumnSpan(lblHeadCode, 2);
            
            docDetailsGrid.Children.Add(lblDescription, 0, 1);
            Grid.SetColumnSpan(lblDescription, 2);

            docDetailsGrid.Children.Add(lblShelf, 0, 2);
            docDetailsGrid.Children.Add(lblShelfCode, 1, 2);


            var headGrid = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Auto}
                },
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto}
                }
            };
            // The caption sits in a one-column auto grid inside a frame styled like the list, so
            // it reads as the list's header.
            var lblSerialNumbers = new Label
            {
                Text = DocumentResources.SerialNumbers + ":",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(3, 6, 0, 6),
            };
            headGrid.Children.Add(lblSerialNumbers, 0, 0);

            var frameHead = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = headGrid
            };

            // Needs vm from LoadViewModel; adds the list frame to slSerialNumbersListView, which
            // is placed below the header.
            LoadDocumentsListViewControls();
            var mainStackLayout = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],

                Children =
                {
                    docDetailsGrid,
                    frameHead,
                    slSerialNumbersListView,
                }
            };

            this.Content = mainStackLayout;
        }

        protected void LoadDocumentsListViewControls()
        {
            // Bound once; later changes to the collection show up only if it raises collection
            // change notifications.
            lvSerialNumbers.ItemsSource = vm.ItemSerialNumbersCollection;
                        
            var listViewFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = lvSerialNumbers
            };

            slSerialNumbersListView.Children.Add(listViewFrame);
        }

        /// <summary>
        /// Empty hook that a subclass can override to attach handlers.
        /// </summary>
        protected virtual void LoadEvents()
        {            
        }

    }
}

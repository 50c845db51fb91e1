/*
 * Shows a confirmation screen for moving an item from one shelf to another. The constructor stores
 * the item location, the source and target shelf codes, the quantity and the serial number, then
 * builds the view model from them and points the shelf list at that view model's collection.
 * LoadPageMainContent builds three blocks: item details, transfer details, and a shelf list with a
 * column header. Every value label is bound by property name to the view model set as
 * BindingContext, so the page holds no display logic of its own. The shelf header and the shelf
 * list share one visibility flag and appear or hide together.
 */
using SelveVik.CustomControls.Effects;
using SelveVik.Helpers.Fonts;
using SelveVik.Services.Models.Locations;
using SelveVik.UserInterface.ListViews;
using SelveVik.ViewModels.DocumentPage.LocationAndRelocationPage;
using SelveVik.Views.Base;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SelveVik.Views.Documents.LocationAndRelocation.Relocation
{
    public class RelocationConfirmationPage : BaseItemDetailedPage
    {
        /// <summary>
        /// These containers are created when the field is declared, so they already exist when the
        /// constructor and LoadPageMainContent add children to them or bind them.
        /// </summary>
        StackLayout slItemShelfListView = new StackLayout() { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.StartAndExpand };
        /// <summary>
        /// Created at declaration so LoadListViewsControls, which runs from the constructor, can
        /// set its ItemsSource.
        /// </summary>
        LocationItemShelfListView lvItemShelf = new LocationItemShelfListView();
        StackLayout slSerialNumbersListView = new StackLayout() { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.StartAndExpand };

        RelocationConfirmationPageViewModel vm;
        ItemLocation currentItemLocation;
        string fromShelfCode;
        string toShelfCode;
        decimal quantity;
        string serialNo;
        /// <summary>
        /// The fields must be assigned before LoadViewModel, because the view model constructor
        /// reads them. LoadViewModel must also run before LoadListViewsControls, which reads
        /// vm.ItemShelfsCollection; if the order were swapped, vm would still be null there and the
        /// call would throw.
        /// </summary>
        public RelocationConfirmationPage(ItemLocation itemLocation, string fromShelfCode, string toShelfCode, decimal quantity, string serialNo)
        {
            this.toShelfCode = toShelfCode;
            this.fromShelfCode = fromShelfCode;
            this.quantity = quantity;
            currentItemLocation = itemLocation;
            this.serialNo = serialNo;

            Title = "Потвърждение релокация";
            LoadViewModel();
            LoadListViewsControls();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected void LoadViewModel()
        {
            // Assigning vm and BindingContext in one expression makes every SetBinding on this
            // page resolve its path against this instance. Note that the view model takes the
            // target shelf code before the source shelf code.
            BindingContext = vm = new RelocationConfirmationPageViewModel(Navigation, currentItemLocation, toShelfCode, fromShelfCode, quantity, serialNo);
        }
        /// <summary>
        /// nameof(vm.X) is resolved at compile time to the plain property name, so these bindings
        /// do not depend on vm being non-null when the layout is built.
        /// </summary>
        protected override void LoadPageMainContent()
        {

            #region item information content

            // Star widths are relative, so 0.2 and 0.8 give a 1:4 split. On a 300-unit-wide grid
            // the icon column gets 60 units and the text column gets 240.
            Grid itemInformationGrid = new Grid
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = new GridLength(0.2, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength(0.8, GridUnitType.Star) },
                    },
                RowDefinitions =
                    {
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = GridLength.Auto },
                    }
            };

            // The resource indexer throws if the key is missing, and Convert.ToInt32 requires the
            // stored value to be numeric.
            RoundCornersEffect.SetCornerRadius(itemInformationGrid, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            itemInformationGrid.Children.Add(new Image { Source = FAOperations.GetFontImageSource("\uF1C5", (Color)Application.Current.Resources["colorAccentLightBlue"], size: 35), HorizontalOptions = LayoutOptions.Start },
                0, 0);

            Label itemIdLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextTransform = TextTransform.Uppercase,
                FontSize = 20,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            // The item id sits next to the icon in row 0, column 1. The description and producer
            // rows below span both columns instead.
            itemIdLabel.SetBinding(Label.TextProperty, nameof(vm.ItemId));
            itemInformationGrid.Children.Add(itemIdLabel, 1, 0);
            Label descriptionLabel = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            descriptionLabel.SetBinding(Label.TextProperty, nameof(vm.Description));
            // When IsVisibleDescription is false the label is hidden, and its Auto-height row
            // shrinks, so no blank line is left.
            descriptionLabel.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleDescription));
            itemInformationGrid.Children.Add(descriptionLabel, 0, 1);
            // Children indexes follow the order of insertion: the icon is 0, the item id is 1, and
            // the description is 2. Inserting a child earlier in this block shifts the indexes,
            // and the cast would then pick the wrong view or return null.
            Grid.SetColumnSpan(itemInformationGrid.Children[2] as Label, 2);
            Label producerNameLabel = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            producerNameLabel.SetBinding(Label.TextProperty, nameof(vm.ProducerName));
            producerNameLabel.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleProducerName));
            itemInformationGrid.Children.Add(producerNameLabel, 0, 2);
            // Index 3 is the producer label, the fourth child added, counted as in the description
            // row above.
            Grid.SetColumnSpan(itemInformationGrid.Children[3] as Label, 2);

            #endregion



            #region Pallette List

            // Four equal columns let each caption and each value span two columns, so every
            // caption takes the left half and every value takes the right half.
            Grid palletListGrid = new Grid
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = new GridLength(0.25, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength(0.25, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength(0.25, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength(0.25, GridUnitType.Star) },
                    },
                RowDefinitions =
                    {
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = GridLength.Auto }
                    }
            };

            RoundCornersEffect.SetCornerRadius(palletListGrid, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            palletListGrid.Children.Add(new Label { Text = "Трансфер от:", FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"] }, 0, 0);
            // Index 0 is the caption just added. Each following SetColumnSpan call relies on its
            // own insertion index, 1 through 5, in the same way.
            Grid.SetColumnSpan((palletListGrid.Children[0] as Label), 2);
            Label fromShelfCodeLabel = new Label { FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"] };
            fromShelfCodeLabel.SetBinding(Label.TextProperty, nameof(vm.FromShelfCode));
            palletListGrid.Children.Add(fromShelfCodeLabel, 2, 0);
            // The label at index 1 is the source shelf value, placed at column 2 with a span of 2,
            // so it covers columns 2 and 3.
            Grid.SetColumnSpan(palletListGrid.Children[1] as Label, 2);

            palletListGrid.Children.Add(new Label { Text = "Трансфер към:", FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"] }, 0, 1);
            Grid.SetColumnSpan((palletListGrid.Children[2] as Label), 2);
            Label toShelfCodeLabel = new Label { FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"] };
            toShelfCodeLabel.SetBinding(Label.TextProperty, nameof(vm.ToShelfCode));
            palletListGrid.Children.Add(toShelfCodeLabel, 2, 1);
            Grid.SetColumnSpan(palletListGrid.Children[3] as Label, 2);


            // A single row shows either the quantity or the serial number. The view model decides
            // which through QuantityFormatted.
            palletListGrid.Children.Add(new Label { Text = "Количество/Сериен номер:", FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"] }, 0, 2);
            // Index 4 is this caption, the fifth child of palletListGrid.
            Grid.SetColumnSpan(palletListGrid.Children[4] as Label, 2);
            Label quantityLabel = new Label { FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"] };
            quantityLabel.SetBinding(Label.TextProperty, nameof(vm.QuantityFormatted));
            palletListGrid.Children.Add(quantityLabel, 2, 2);
            // Index 5 is the quantity label added just above, which completes the last of the
            // three rows.
            Grid.SetColumnSpan(palletListGrid.Children[5] as Label, 2);

            #endregion


            #region item shelfs list columns

            // This grid holds only the column titles. Its three 0.33 star columns give each title
            // an equal third of the width.
            Grid itemShelfsListColumnsGrid = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = new GridLength(0.33, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength(0.33, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength(0.33, GridUnitType.Star) },
                    },
                RowDefinitions =
                    {
                        new RowDefinition{ Height = GridLength.Auto }
                    }
            };

            // The first title is aligned to the start with a 3-unit left margin, while the other
            // two are centered.
            itemShelfsListColumnsGrid.Children.Add(new Label
            {
                Text = "Рафт №",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(3, 6, 0, 6)
            }, 0, 0);
            itemShelfsListColumnsGrid.Children.Add(new Label
            {
                Text = "Описание",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            }, 1, 0);
            itemShelfsListColumnsGrid.Children.Add(new Label
            {
                Text = "Количество",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            }, 2, 0);

            #endregion


            #region item shelfs list view frame
            // The header is wrapped in the same frame style as the list below it, so the two line
            // up visually.
            Frame itemShelfsListFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = itemShelfsListColumnsGrid
            };
            // Bound to the same IsVisibleShelfs flag as slItemShelfListView in
            // LoadDocumentsListViewControls, so the header is never shown without its list.
            itemShelfsListFrame.SetBinding(VisualElement.IsVisibleProperty, nameof(vm.IsVisibleShelfs));

            #endregion

            // This fills slItemShelfListView before it is placed into the page layout below.
            // Because the method is virtual, a subclass can replace what goes into that container.
            LoadDocumentsListViewControls();

            // The order of children here is the top-to-bottom order on screen: item details,
            // transfer details, the shelf header, the shelf list, and then the serial number
            // container.
            scrollView.Content = new StackLayout()
            {
                Children =
                {
                    itemInformationGrid,
                    palletListGrid,
                    itemShelfsListFrame,
                    slItemShelfListView,
                    slSerialNumbersListView
                }
            };
        }

        protected override void LoadArrowButtons()
        {
            // The inherited arrow button grid is hidden, because this page shows a single
            // confirmation and has nothing to step through.
            gridArrowBtn.IsVisible = false;
        }

        protected override void LoadEvents()
        {
        }

        private void LoadListViewsControls()
        {
            // The list receives the collection instance itself, so changes the view model makes to
            // ItemShelfsCollection appear in the list only if that collection raises change
            // notifications.
            lvItemShelf.ItemsSource = vm.ItemShelfsCollection;
        }

        protected virtual void LoadDocumentsListViewControls()
        {
            // lvItemShelf is one shared instance. Because a view can have only one parent, it is
            // placed inside this single frame.
            Frame lvDropOffLocationsFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = lvItemShelf
            };

            slItemShelfListView.Children.Add(lvDropOffLocationsFrame);

            slItemShelfListView.SetBinding(VisualElement.IsVisibleProperty, nameof(vm.IsVisibleShelfs));
        }
    }
}

/*
 * Builds a detail page for one item at a storage location, showing the item's image, id,
 * description and producer, its in-stock and free quantities, a list of shelves and a list of
 * serial numbers. The constructor stores the location, creates the view model as the binding
 * context and points both list views at its collections. The page content reads its values through
 * bindings to that view model. While the page is visible, barcodes sent through MessagingCenter
 * are passed to the view model. Tapping a shelf row asks the view model to open the serial numbers
 * for that shelf.
 */
using System;
using SelveVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelveVik.ViewModels.DocumentPage.PurchasePage;
using SelveVik.CustomControls.Effects;
using System.Threading.Tasks;
using SelveVik.UserInterface.ListViews;
using SelveVik.UserInterface.Image;
using SelveVik.Models.Documents;
using SelveVik.Models.Base;
using Acr.UserDialogs;
using SelveVik.Services;
using SelveVik.Services.Models.Locations;

namespace SelveVik.Views.Base
{
	public class LocationItemDetailedPage : BaseItemDetailedPage
    {
        #region fields
        // Both list containers are fixed at 140 high inside the outer scroll view, so each list
        // scrolls on its own. Field initializers run before the base constructor builds the content.
        private StackLayout slItemShelfListView = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.StartAndExpand, HeightRequest = 140 };
        private LocationItemShelfListView lvItemShelf = new LocationItemShelfListView();

        private StackLayout slSerialNumbersListView = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.StartAndExpand, HeightRequest = 140 };
        private LocationSerialNumbersListView lvSerialNumbers = new LocationSerialNumbersListView();

        /// <summary>
        /// Created in LoadViewModel and used from then on as the BindingContext, the list sources
        /// and the target of scanner and tap calls.
        /// </summary>
        private LocationItemDetailedPageViewModel vm;

        private ItemLocation currentItemLocation;
        /// <summary>
        /// A counter that tells whether the current OnAppearing is still the latest show of the
        /// page. Each show and each hide bumps it, so an awaiting OnAppearing can detect that it
        /// was overtaken.
        /// </summary>
        private int appearanceVersion;
        #endregion

        public LocationItemDetailedPage (ItemLocation currentItemLocation)
		{
            this.currentItemLocation = currentItemLocation;

            // The view model must exist before LoadListViewsControls, which reads its collections.
            LoadViewModel();
            LoadListViewsControls();
        }

        protected override async void OnAppearing()
        {
            // Example: a show sets the counter to 1 and awaits the image. If the page is hidden
            // meanwhile, OnDisappearing raises it to 2. The check then sees 1 != 2 and skips the
            // subscription, so no handler stays registered on a hidden page.
            var version = ++appearanceVersion;

            // The image loads before the scanner subscription, so scans only reach the view model
            // after this await completes.
            await vm.LoadImage();

            // The page was hidden (or shown again) while loading; subscriptions are not registered here.
            if (version != appearanceVersion)
            {
                base.OnAppearing();
                return;
            }

            // The message key must match the one in OnDisappearing exactly, or the handler would
            // not be removed. The sender type is object, so a message from any sender with a
            // string payload is accepted and forwarded as the scanned code.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
            {
                await vm.ScannerBarcodeOperations(param);
            });

            base.OnAppearing();
        }


        protected override void OnDisappearing()
        {
            // Bumping the counter here makes any OnAppearing still waiting on LoadImage take its
            // early-return path.
            appearanceVersion++;
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");

            base.OnDisappearing();
        }

        protected void LoadViewModel()
        {
            // Assigns the same instance to BindingContext and vm, so the bindings and the
            // code-behind calls use one view model.
            BindingContext = vm = new LocationItemDetailedPageViewModel(Navigation, currentItemLocation);
        }

        protected override void LoadPageMainContent()
        {
            // Two columns at 20% and 80%. The image and the item id share row 0. The description
            // and producer rows span both columns.
            var productDetail = new Grid()
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // Convert.ToInt32 turns the resource value into the int the effect takes, whatever
            // numeric or string form the resource holds.
            RoundCornersEffect.SetCornerRadius(productDetail, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            ImageCustom currentImage = new ImageCustom();
            // The path here is a literal string, unlike the nameof bindings below, so renaming the
            // view-model property would not be flagged by the compiler.
            currentImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImageSource");


            Label lItemId = new Label { TextColor = (Color)Application.Current.Resources["textColorPrimary"], FontAttributes = FontAttributes.Bold, TextTransform = TextTransform.Uppercase, FontSize = 20 };
            lItemId.SetBinding(Label.TextProperty, nameof(LocationItemDetailedPageViewModel.ItemId));

            Label lItemDesc = new Label { TextColor = (Color)Application.Current.Resources["textColorPrimary"], FontSize = 17 };
            lItemDesc.SetBinding(Label.TextProperty, nameof(LocationItemDetailedPageViewModel.Description));
            // The description label is hidden through IsVisibleDescription rather than being left
            // as an empty row.
            lItemDesc.SetBinding(Label.IsVisibleProperty, nameof(LocationItemDetailedPageViewModel.IsVisibleDescription));

            Label lProducerName = new Label { TextColor = (Color)Application.Current.Resources["textColorPrimary"], FontSize = 17 };
            lProducerName.SetBinding(Label.TextProperty, nameof(LocationItemDetailedPageViewModel.ProducerName));
            lProducerName.SetBinding(Label.IsVisibleProperty, nameof(LocationItemDetailedPageViewModel.IsVisibleProducerName));

            productDetail.Children.Add(currentImage, 0, 0);
            productDetail.Children.Add(lItemId, 1, 0);
            productDetail.Children.Add(lItemDesc, 0, 1);
            Grid.SetColumnSpan(lItemDesc, 2);
            productDetail.Children.Add(lProducerName, 0, 2);
            Grid.SetColumnSpan(lProducerName, 2);


            // Four equal columns. Each title spans columns 0 and 1 and its value spans columns 2
            // and 3, so labels and values line up in two halves.
            var stockDetail = new Grid()
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            RoundCornersEffect.SetCornerRadius(stockDetail, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));



            // The titles are fixed Bulgarian captions for in-stock and free quantity. Only the
            // values beside them are bound.
            Label lTitleInStock = new Label { Text = "Налично", TextColor = (Color)Application.Current.Resources["textColorPrimary"], FontSize = 17 };
            Label lQtyInStockFormatted = new Label { TextColor = (Color)Application.Current.Resources["textColorPrimary"], FontSize = 17 };
            lQtyInStockFormatted.SetBinding(Label.TextProperty, nameof(LocationItemDetailedPageViewModel.QtyInStockFormatted));

            Label lTitleFreeQty = new Label { Text = "Свободно", TextColor = (Color)Application.Current.Resources["textColorPrimary"], FontSize = 17 };
            Label lFreeQtyFormatted = new Label { TextColor = (Color)Application.Current.Resources["textColorPrimary"], FontSize = 17 };
            lFreeQtyFormatted.SetBinding(Label.TextProperty, nameof(LocationItemDetailedPageViewModel.FreeQtyFormatted));

            stockDetail.Children.Add(lTitleInStock, 0, 0);
            Grid.SetColumnSpan(lTitleInStock, 2);
            stockDetail.Children.Add(lQtyInStockFormatted, 2, 0);
            Grid.SetColumnSpan(lQtyInStockFormatted, 2);

            stockDetail.Children.Add(lTitleFreeQty, 0, 1);
            Grid.SetColumnSpan(lTitleFreeQty, 2);
            stockDetail.Children.Add(lFreeQtyFormatted, 2, 1);
            Grid.SetColumnSpan(lFreeQtyFormatted, 2);



            // The column titles for the shelf list, in three equal columns for shelf number,
            // description and quantity.
            var header = new Grid()
            {
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.33, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.33, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.33, GridUnitType.Star) },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                }
            };
            var lblTitleShelfName = new Label()
            {
                Text = "Рафт №",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(3, 6, 0, 6)
            };
            var lblTitleShelfDesc = new Label()
            {
                Text = "Описание",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            };
            var lblTitleQty = new Label()
            {
                Text ="Количество",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            };
            header.Children.Add(lblTitleShelfName, 0, 0);
            header.Children.Add(lblTitleShelfDesc, 1, 0);
            header.Children.Add(lblTitleQty, 2, 0);

            var listViewBorder = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = header,
            };
            // This header frame and the list container in LoadDocumentsListViewControls bind to
            // the same IsVisibleShelfs flag, so the header and the rows show and hide together.
            listViewBorder.SetBinding(Frame.IsVisibleProperty, nameof(LocationItemDetailedPageViewModel.IsVisibleShelfs));

            // Fills slItemShelfListView before it is placed in the page stack below. Because the
            // method is virtual, a derived page can supply a different shelf list.
            LoadDocumentsListViewControls();



            var serialNumbersHeader = new Grid()
            {
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                }
            };
            var lblSerialNumbers = new Label()
            {
                Text = "Серийни номера:",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(3, 6, 0, 6)
            };

            serialNumbersHeader.Children.Add(lblSerialNumbers, 0, 0);

            var serialNumbersListViewBorder = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = serialNumbersHeader,
            };
            // Paired with the IsVisibleSerialNumbers binding in LoadSerialNumbersListViewControls,
            // so the title and the list appear together.
            serialNumbersListViewBorder.SetBinding(Frame.IsVisibleProperty, nameof(LocationItemDetailedPageViewModel.IsVisibleSerialNumbers));

            LoadSerialNumbersListViewControls();


            // Stacking order sets the on-screen order: product card, stock card, then each list's
            // header frame directly above its fixed-height list container.
            scrollView.Content = new StackLayout()
            {
                Children =
                {
                    productDetail,
                    stockDetail,
                    listViewBorder,
                    slItemShelfListView,
                    serialNumbersListViewBorder,
                    slSerialNumbersListView
                }
            };
        }



        protected override void LoadArrowButtons()
        {
            // This page has no arrow buttons, so the inherited arrow grid is just hidden.
            gridArrowBtn.IsVisible = false;
        }

        protected override void LoadEvents()
        {
            // The lambda awaits the Task-returning handler, keeping the handler's logic in an
            // ordinary async method.
            lvItemShelf.ItemTapped += async (sender, e) => await LvItemShelf_ItemTapped(sender, e);
        }


        private void LoadListViewsControls()
        {
            // The list views get the view model's collections directly, not through bindings, so
            // they track those same collection instances. Replacing a collection on the view model
            // would not reach them.
            lvItemShelf.ItemsSource = vm.ItemShelfsCollection;
            lvSerialNumbers.ItemsSource = vm.ItemSerialNumbersCollection;
        }

        protected virtual void LoadDocumentsListViewControls()
        {
            // The list view is wrapped in a styled frame inside the fixed-height horizontal stack
            // declared in the fields.
            slItemShelfListView.Children.Add(new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = lvItemShelf
            });

            slItemShelfListView.SetBinding(StackLayout.IsVisibleProperty, nameof(LocationItemDetailedPageViewModel.IsVisibleShelfs));

        }

        private void LoadSerialNumbersListViewControls()
        {
            slSerialNumbersListView.Children.Add(new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = lvSerialNumbers
            });

            // Hides the whole serial-number container, frame and list, when the view model reports
            // nothing to show.
            slSerialNumbersListView.SetBinding(StackLayout.IsVisibleProperty, nameof(LocationItemDetailedPageViewModel.IsVisibleSerialNumbers));
        }


        #region methods
        private async Task LvItemShelf_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on anything other than an ItemShelfModel are ignored.
            if (!(e.Item is ItemShelfModel selected)) return;

            // Clearing the selection removes the row highlight before navigation, so the row looks
            // unselected when the user comes back.
            lvItemShelf.SelectedItem = null;

            await vm.OpenItemSerialNumbersForShelfPage(selected);
        }


        #endregion
    }
}

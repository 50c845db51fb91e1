/*
 * Builds a detail page for one stock item under relocation: an info card, a quantity card, a
 * put-on-shelf button and a list of shelf positions, all bound to a
 * RelocationItemDetailedPageViewModel created from the given ItemLocation. The constructor creates
 * the view model first and only then hands its shelf collection to the list, so that order must be
 * kept. OnAppearing waits for the item image to load and then subscribes to barcode scanner
 * messages, which it forwards to the view model, and OnDisappearing unsubscribes. Tapping a shelf
 * row clears the selection and passes that row to the view model's shelf handling.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using SelveVik.Models.Documents;

using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Locations;
using SelveVik.CustomControls.Effects;
using SelveVik.UserInterface;
using SelveVik.UserInterface.Image;
using SelveVik.UserInterface.ListViews;
using SelveVik.ViewModels.DocumentPage.LocationAndRelocationPage;
using SelveVik.Views.Base;

namespace SelveVik.Views.Documents.LocationAndRelocation.Relocation
{
    /// <summary>
    /// Overrides the LoadPageMainContent, LoadArrowButtons and LoadEvents hooks of
    /// BaseItemDetailedPage to supply the relocation layout and handlers.
    /// </summary>
    public class RelocationItemDetailedPage : BaseItemDetailedPage
    {
        // Field initializers run before the base constructor builds the content from them.
        StackLayout slItemShelfListView = new StackLayout() { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.StartAndExpand, HeightRequest = 140 };
        /// <summary>
        /// Shared by three methods: the constructor sets its ItemsSource,
        /// LoadDocumentsListViewControls wraps it in a Frame, and LoadEvents attaches its tap
        /// handler.
        /// </summary>
        LocationItemShelfListView lvItemShelf = new LocationItemShelfListView();
        StackLayout slSerialNumbersListView = new StackLayout() { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.StartAndExpand, HeightRequest = 140 };
        /// <summary>
        /// Its Command is bound in LoadEvents, and its visibility comes from the stack that wraps
        /// it in LoadPageMainContent.
        /// </summary>
        Button btnPutOnShelf = new Button
        {
            Text = LocationRelocationResources.PutOnShelf,
            Style = (Style)Application.Current.Resources["btnCenter"],
            Margin = new Thickness() { Top = 20, Left = 10, Right = 10, Bottom = 20 },
            BorderColor = Color.Green
        };

        protected bool useShelfs;

        RelocationItemDetailedPageViewModel vm;
        ItemLocation currentItemLocation;
        /// <summary>
        /// Raised on every appear and disappear so that an OnAppearing still awaiting can tell the
        /// page left in the meantime; for example, appear sets 1, disappear sets 2 during
        /// LoadImage, and the resumed call sees 1 != 2 and skips subscribing.
        /// </summary>
        int appearanceVersion;
        public RelocationItemDetailedPage(ItemLocation currentItemLocation)
        {
            this.currentItemLocation = currentItemLocation;

            // Falls back to false when no business group is loaded, so a missing group does not
            // throw here.
            useShelfs = (AWMSData.LocalData.BusinessGroup != null) ? AWMSData.LocalData.BusinessGroup.UseShelfs : false;

            // Must run before LoadListViewsControls, which reads vm.ItemShelfsCollection; in the
            // reverse order vm would still be null.
            LoadViewModel();
            LoadListViewsControls();
        }

        protected override async void OnAppearing()
        {
            // Captures this appearance's number before the await so it can be compared afterwards.
            var version = ++appearanceVersion;

            // Scanner codes are not subscribed to until the image has loaded, so a scan made
            // during loading is not handled by this page.
            await vm.LoadImage();

            // The page was hidden (or shown again) while loading; subscriptions are not registered here.
            if (version != appearanceVersion)
            {
                // The base handler still runs on the early-exit path, as it does on the normal
                // one.
                base.OnAppearing();
                return;
            }

            // The subscriber and message key must match the Unsubscribe call in OnDisappearing, so
            // the page reacts to scanned codes only between appearing and disappearing.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
            {
                await vm.ScannerBarcodeOperations(param);
            });

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Invalidates any OnAppearing that is still waiting on LoadImage.
            appearanceVersion++;
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");

            base.OnDisappearing();
        }

        protected void LoadViewModel()
        {
            // Every string binding built in LoadPageMainContent resolves against this view model's
            // properties.
            BindingContext = vm = new RelocationItemDetailedPageViewModel(Navigation, currentItemLocation);
        }

        protected override void LoadPageMainContent()
        {
            // A 20/80 split: the image sits left of the item code in row 0, and the description
            // and producer rows span both columns below it.
            var grdItemInfo = new Grid()
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) },
                },
                RowDefinitions =
                {
                    new RowDefinition() { Height = GridLength.Auto },
                    new RowDefinition() { Height = GridLength.Auto },
                    new RowDefinition() { Height = GridLength.Auto },
                    new RowDefinition() { Height = GridLength.Auto },
                }
            };
            // The resource value is converted to an int, so a value that cannot be converted
            // throws here while the page is being built.
            RoundCornersEffect.SetCornerRadius(grdItemInfo, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            var imgImage = new ImageCustom();
            imgImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImageSource");

            var lblPluCode = new Label()
            {
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                FontAttributes = FontAttributes.Bold,
                TextTransform = TextTransform.Uppercase,
                FontSize = 20
            };
            lblPluCode.SetBinding(Label.TextProperty, "ItemId");

            var lblDescription = new Label()
            {
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                FontSize = 17
            };
            lblDescription.SetBinding(Label.TextProperty, "Description");
            // The description label collapses when the view model reports it should not be shown,
            // and the producer label below works the same way.
            lblDescription.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleDescription");

            var lblProducerName = new Label()
            {
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                FontSize = 17
            };
            lblProducerName.SetBinding(Label.TextProperty, "ProducerName");
            lblProducerName.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleProducerName");


            grdItemInfo.Children.Add(imgImage, 0, 0);
            grdItemInfo.Children.Add(lblPluCode, 1, 0);
            grdItemInfo.Children.Add(lblDescription, 0, 1);
            Grid.SetColumnSpan(lblDescription, 2);
            grdItemInfo.Children.Add(lblProducerName, 0, 2);
            Grid.SetColumnSpan(lblProducerName, 2);

            // Four equal columns let each caption take columns 0–1 and each value take columns
            // 2–3, splitting every row into two halves.
            var grdItemDimensions = new Grid()
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition() { Height = GridLength.Auto },
                    new RowDefinition() { Height = GridLength.Auto },
                    new RowDefinition() { Height = GridLength.Auto }
                }
            };
            RoundCornersEffect.SetCornerRadius(grdItemDimensions, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            // The captions in this card and in the shelf header are literal text, not values from
            // the resource files that the button text uses.
            var lblTotalQtyText = new Label()
            {
                Text = "Налично",
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                FontSize = 17
            };

            var lblTotalQty = new Label()
            {
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                FontSize = 17
            };
            lblTotalQty.SetBinding(Label.TextProperty, "QtyInStockFormatted");
            

            var lbFreeQtyText = new Label()
            {
                Text = "Свободно",
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                FontSize = 17
            };

            var lblFreeQty = new Label()
            {
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                FontSize = 17
            };
            lblFreeQty.SetBinding(Label.TextProperty, "FreeQtyFormatted");


            var lblUnlocatedQtyText = new Label()
            {
                Text = "Нелокирано",
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                FontSize = 17
            };

            var lblUnlocatedQty = new Label()
            {
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                FontSize = 17
            };
            // Bound to UnlocatedQty as it stands, unlike the two Formatted properties above.
            lblUnlocatedQty.SetBinding(Label.TextProperty, "UnlocatedQty");


            grdItemDimensions.Children.Add(lblTotalQtyText, 0, 0);
            Grid.SetColumnSpan(lblTotalQtyText, 2);
            grdItemDimensions.Children.Add(lblTotalQty, 2, 0);
            Grid.SetColumnSpan(lblTotalQty, 2);

            grdItemDimensions.Children.Add(lbFreeQtyText, 0, 1);
            Grid.SetColumnSpan(lbFreeQtyText, 2);
            grdItemDimensions.Children.Add(lblFreeQty, 2, 1);
            Grid.SetColumnSpan(lblFreeQty, 2);

            grdItemDimensions.Children.Add(lblUnlocatedQtyText, 0, 2);
            Grid.SetColumnSpan(lblUnlocatedQtyText, 2);
            grdItemDimensions.Children.Add(lblUnlocatedQty, 2, 2);
            Grid.SetColumnSpan(lblUnlocatedQty, 2);

            // Column headers for the shelf list; three equal columns match the list rows shown
            // underneath.
            var grdLocations = new Grid()
            {
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.33, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(0.33, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(0.33, GridUnitType.Star)}
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var lblShelfNo = new Label()
            {
                Text = "Рафт №",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(3, 6, 0, 6)
            };

            var lblBarcodeLabel = new Label()
            {
                Text = "Описание",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            };

            var lblQtyLabel = new Label()
            {
                Text = "Количество",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            };

            grdLocations.Children.Add(lblShelfNo, 0, 0);
            grdLocations.Children.Add(lblBarcodeLabel, 1, 0);
            grdLocations.Children.Add(lblQtyLabel, 2, 0);
            var frmLocations = new Frame() { Style = (Style)Application.Current.Resources["frameListViewStyle"] };
            frmLocations.Content = grdLocations;
            // Shares the IsVisibleShelfs flag with slItemShelfListView, so the header and the list
            // show and hide together.
            frmLocations.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleShelfs");
            // Fills slItemShelfListView before it is placed in the scroll content; a second call
            // would add another Frame and move lvItemShelf into it.
            LoadDocumentsListViewControls();

            var slButtonStackLayout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                Children ={
                    btnPutOnShelf
                }
            };
            RoundCornersEffect.SetCornerRadius(slButtonStackLayout, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));
            slButtonStackLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleButtonPutOnShelf");

            // Sets the top-to-bottom order: item info, quantities, button, shelf header, shelf
            // list, then the serial-number stack.
            scrollView.Content = new StackLayout
            {
                Children =
                {
                    grdItemInfo,
                    grdItemDimensions,
                    slButtonStackLayout,
                    frmLocations,
                    slItemShelfListView,
                    slSerialNumbersListView
                }
            };
        }

        protected override void LoadArrowButtons()
        {
            // This page has no previous/next navigation, so the base arrow grid is hidden.
            gridArrowBtn.IsVisible = false;
        }

        protected override void LoadEvents()
        {
            // Wraps the Task-returning handler in an async lambda so it fits the event's void
            // delegate.
            lvItemShelf.ItemTapped += async (sender, e) => await LvItemShelf_ItemTapped(sender, e);
            btnPutOnShelf.SetBinding(Button.CommandProperty, "BtnPutOnShelfCommand");
        }

        private void LoadListViewsControls()
        {
            // A direct assignment, not a binding: if the view model later replaces
            // ItemShelfsCollection with a new instance, the list keeps showing the old one.
            lvItemShelf.ItemsSource = vm.ItemShelfsCollection;
        }

        protected virtual void LoadDocumentsListViewControls()
        {
            var frmItemsOnShelfs = new Frame() { Style = (Style)Application.Current.Resources["frameListViewStyle"] };
            frmItemsOnShelfs.Content = lvItemShelf;

            slItemShelfListView.Children.Add(frmItemsOnShelfs);
            slItemShelfListView.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleShelfs");
        }

        private async Task LvItemShelf_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on null or on items of any other type are ignored.
            if (!(e.Item is ItemShelfModel item))
            {
                return;
            }

            // Clears the selection so the tapped row does not stay highlighted before the shelf
            // operation runs.
            lvItemShelf.SelectedItem = null;

            // Leaves the handling of the chosen shelf row entirely to the view model.
            await vm.ShelfOperations(item);
        }
    }
}

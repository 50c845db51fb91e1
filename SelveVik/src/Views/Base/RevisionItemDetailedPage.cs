/*
 * Builds a detail page for one item within a revision. It shows the item's image and descriptions,
 * its shelf location and stock, and its quantities, with an entry and a button for marking a
 * counted quantity. The constructor stores the revision header, item and revision type and creates
 * the view model, which becomes the BindingContext. Every control binds to view-model properties
 * by name, and user actions go to its commands or methods. While the page is visible it listens on
 * MessagingCenter for scanner codes, a refocus request and an Enter key press, and it stops
 * listening when it disappears. Text completed in the quantity entry is split around a caret into
 * a barcode part and a quantity part, or is taken as a quantity alone.
 */
using System;
using System.ComponentModel;
using Acr.UserDialogs;
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using SelveVik.UserInterface.Image;
using SelveVik.ViewModels.DocumentPage.PurchasePage;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using System.Threading.Tasks;
using SelveVik.Services.Models.Revisions;
using SelveVik.Services.Models.Revisions.Enums;
using SelveVik.Helpers.Fonts;
using System.Collections.Generic;
using System.Linq;

namespace SelveVik.Views.Base
{
    public class RevisionItemDetailedPage : BaseItemDetailedPage
    {
        #region private members

        /// <summary>
        /// Kept as a field, unlike the other controls, because LoadEvents and the refocus callback
        /// in OnAppearing both need this same instance. Its initializer reads
        /// Application.Current.Resources, so the application and its colorAccentLightBlue resource
        /// must exist before the page is constructed.
        /// </summary>
        private CustomEntry enMarkQty = new CustomEntry
        {
            FontSize = 17,
            TextColor = Color.FromHex("#898e91"),
            CornerRadius = 6,
            Keyboard = Keyboard.Numeric,
            IsCurvedCornersEnabled = true,
            BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
            HorizontalTextAlignment = TextAlignment.Center,
            HeightRequest = 38,
            PlaceholderColor = Color.Gray,
            FontAttributes = FontAttributes.Bold
        };
        private RevisionItemDetailedPageViewModel vm;
        private RevisionHeader revisionHeader;
        private ItemForRevision currentItemForRevision;
        private RevisionTypes revisionType;
        /// <summary>
        /// Both OnAppearing and OnDisappearing increment this counter. After its awaits, an
        /// OnAppearing call compares its own snapshot with it to tell whether the page was hidden
        /// or shown again in the meantime.
        /// </summary>
        private int appearanceVersion;

        #endregion

        #region ctor, lifecycle

        /// <summary>
        /// The three arguments are stored before LoadViewModel runs because it passes them straight
        /// to the view model constructor. No null checks are made here.
        /// </summary>
        public RevisionItemDetailedPage(RevisionHeader revisionHeader, ItemForRevision currentItemForRevision, RevisionTypes revisionType)
        {
            this.revisionHeader = revisionHeader;
            this.currentItemForRevision = currentItemForRevision;
            this.revisionType = revisionType;

            LoadViewModel();
        }

        protected override async void OnAppearing()
        {
            // Takes this appearance's number first, so that a later OnDisappearing or another
            // OnAppearing during the awaits below makes it stale.
            var version = ++appearanceVersion;

            // The two view-model loads run one after the other, before this call has registered
            // any handler, so messages sent during them are not handled by the subscriptions
            // below.
            await vm.CheckOrderMultiple();

            await vm.LoadImage();

            // The page was hidden (or shown again) while loading; subscriptions are not registered here.
            if (version != appearanceVersion)
            {
                // base.OnAppearing still runs on the stale path, but only after the awaits,
                // because this override is async void.
                base.OnAppearing();
                return;
            }

            // Each scanned code goes to the same ScannerBarcodeOperations that handles
            // caret-prefixed text typed into the entry.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
            {
                await vm.ScannerBarcodeOperations(param);
            });

            //------Колбек за да слагаме фокуса на ентри-то за брой
            MessagingCenter.Subscribe<object>(this, "MessagingCallback_EntryMarkQtySetFocus_RevisionItemDetailedPage", (obj) =>
            {
                // Runs on the UI thread because Focus and Unfocus touch the native control.
                // Unfocus followed by Focus, each after a 250 ms delay (about half a second in
                // all), forces a fresh focus cycle instead of calling Focus on an entry that may
                // already hold focus.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(250);
                    enMarkQty.Unfocus();
                    await Task.Delay(250);
                    enMarkQty.Focus();
                });
            });


            //------Колбек за да мапваме ентър от барсканер статуса, когато сме на ентри, че се оказва винаги че сме на ентри
            MessagingCenter.Subscribe<object>(this, "MessagingCallback_PressedButton_Enter", async (obj) =>
            {
                // The Completed handler in LoadEvents passes true as the second argument of
                // MarkQuantity, but this Enter path passes false.
                await vm.MarkQuantity(null, false);
            });

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Incremented before unsubscribing so that an OnAppearing still awaiting its loads
            // sees a changed version and returns without subscribing. Otherwise it could register
            // handlers after these Unsubscribe calls and leave them active on a hidden page.
            appearanceVersion++;
            // Each message name and its type arguments here must match the corresponding Subscribe
            // call in OnAppearing exactly, or that handler stays registered.
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");
            MessagingCenter.Unsubscribe<object>(this, "MessagingCallback_EntryMarkQtySetFocus_RevisionItemDetailedPage");
            MessagingCenter.Unsubscribe<object>(this, "MessagingCallback_PressedButton_Enter");

            base.OnDisappearing();
        }

        #endregion

        #region protected methods

        protected void LoadViewModel()
        {
            // Sets the field and the BindingContext in one step, and the string-based bindings in
            // LoadPageMainContent resolve against this object. The nameof(vm.X) expressions there
            // are evaluated at compile time, so those calls do not depend on vm being assigned.
            BindingContext = vm = new RevisionItemDetailedPageViewModel(Navigation, revisionHeader, currentItemForRevision, revisionType);
        }

        protected override void LoadPageMainContent()
        {
            // In the item header, a 20/80 star split puts the image beside the item id in row 0,
            // while both descriptions span the two columns in rows 1 and 2.
            var infoGroupGrid = new Grid
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // Convert.ToInt32 needs the mediumCornerRadius resource to be convertible to an
            // integer. The same value rounds all three groups.
            RoundCornersEffect.SetCornerRadius(infoGroupGrid, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            var img = new ImageCustom { };
            // Binds the CachedImage source property, so the picture comes from vm.ImageSource,
            // which OnAppearing fills by awaiting LoadImage.
            img.SetBinding(CachedImage.SourceProperty, nameof(vm.ImageSource));

            var lblItemId = new Label
            {
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                FontAttributes = FontAttributes.Bold,
                TextTransform = TextTransform.Uppercase,
                FontSize = 20
            };
            lblItemId.SetBinding(Label.TextProperty, nameof(vm.ItemId));

            var lblDescription = new Label
            {
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                FontSize = 17,
            };
            lblDescription.SetBinding(Label.TextProperty, nameof(vm.Description));

            var lblDescription2 = new Label
            {
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                FontSize = 17,
            };
            lblDescription2.SetBinding(Label.TextProperty, nameof(vm.Description2));
            // The view model shows or hides the second description through its own flag, not
            // according to whether the text is empty.
            lblDescription2.SetBinding(Label.IsVisibleProperty, nameof(vm.IsVisibleDescription2));


            infoGroupGrid.Children.Add(img, 0, 0);
            infoGroupGrid.Children.Add(lblItemId, 1, 0);

            infoGroupGrid.Children.Add(lblDescription, 0, 1);
            Grid.SetColumnSpan(lblDescription, 2);

            infoGroupGrid.Children.Add(lblDescription2, 0, 2);
            Grid.SetColumnSpan(lblDescription2, 2);

            //-------Grid за рафтовете
            var gridShelfs = new Grid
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
                    new RowDefinition { Height = GridLength.Auto },
                }
            };

            RoundCornersEffect.SetCornerRadius(gridShelfs, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            // The whole shelf block is hidden through IsVisibleShelfs. Its shelf details use
            // IsVisibleShelfControls and the not-found message uses IsVisibleShelfNotFoundMsg, so
            // the view model can show the details or the message inside a visible block.
            gridShelfs.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleShelfs));

            var lblRaftLabel = new Label
            {
                Text = "Рафт :",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };
            lblRaftLabel.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleShelfControls));

            var lblShelfCode = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };
            lblShelfCode.SetBinding(Label.TextProperty, nameof(vm.ShelfCode));
            lblShelfCode.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleShelfControls));

            var iconOk = new Image
            {
                Source = FAOperations.GetFontImageSource("\uF058", Color.Green, 35),
                HorizontalOptions = LayoutOptions.Start,
            };
            // The icon in the last column of row 0 appears only while the view model reports the
            // shelf as confirmed.
            iconOk.SetBinding(IsVisibleProperty, nameof(vm.IsConfirmedShelf));

            var lblTitleDescription = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };
            lblTitleDescription.SetBinding(Label.TextProperty, nameof(vm.ShelfDescription));
            lblTitleDescription.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleShelfControls));

            var lblShelfStockLabel = new Label
            {
                Text = "Наличност рафт :",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };
            lblShelfStockLabel.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleShelfControls));

            var lblShelfQuantity = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };
            lblShelfQuantity.SetBinding(Label.TextProperty, nameof(vm.ShelfQuantity));
            lblShelfQuantity.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleShelfControls));

            var btnOpenItemShelfs = new Button
            {
                Text = "Всички",
                TextTransform = TextTransform.Uppercase,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                Padding = new Thickness { Top = 2, Left = 2, Right = 2, Bottom = 2 },
                BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                TextColor = Color.White,
                CornerRadius = 6,
                HeightRequest = 25
            };
            btnOpenItemShelfs.SetBinding(Button.CommandProperty, nameof(vm.OpenItemShelfsCommand));
            // This button has its own visibility flag, independent of the shelf controls beside
            // it.
            btnOpenItemShelfs.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleBtnAllShelfs));


            var lblWarehouseCellMsg = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };
            lblWarehouseCellMsg.SetBinding(Label.TextProperty, nameof(vm.ShelfNotFoundMsg));
            lblWarehouseCellMsg.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleShelfNotFoundMsg));


            // The shelf block uses four equal columns. Row 0 holds the label (columns 0–1), the
            // code (2) and the icon (3). Row 1 holds the description across all four. Row 2 holds
            // the stock label (0–1), the quantity (2) and the button (3). Row 3 holds the
            // not-found message across all four.
            gridShelfs.Children.Add(lblRaftLabel, 0, 0);
            Grid.SetColumnSpan(lblRaftLabel, 2);

            gridShelfs.Children.Add(lblShelfCode, 2, 0);
            gridShelfs.Children.Add(iconOk, 3, 0);

            gridShelfs.Children.Add(lblTitleDescription, 0, 1);
            Grid.SetColumnSpan(lblTitleDescription, 4);

            gridShelfs.Children.Add(lblShelfStockLabel, 0, 2);
            Grid.SetColumnSpan(lblShelfStockLabel, 2);

            gridShelfs.Children.Add(lblShelfQuantity, 2, 2);
            gridShelfs.Children.Add(btnOpenItemShelfs, 3, 2);

            gridShelfs.Children.Add(lblWarehouseCellMsg, 0, 3);
            Grid.SetColumnSpan(lblWarehouseCellMsg, 4);

            //-------Grid за Количестви
            var gridQty = new Grid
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

            RoundCornersEffect.SetCornerRadius(gridQty, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            var lblLabelQuantities = new Label
            {
                Text = "Налично/Свободно",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };
            // The stock and free quantities share one visibility flag with their caption and are
            // shown as one preformatted string.
            lblLabelQuantities.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleQty));

            var lblQuantities = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };
            lblQuantities.SetBinding(Label.TextProperty, nameof(vm.QtyInStockAndFreeQtyFormatted));
            lblQuantities.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleQty));


            var lblMarkedQuantity = new Label
            {
                FontSize = 17,
                Text = "Маркирани",
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            var lblMarkedQty = new Label
            {
                FontSize = 17,
                TextColor = Color.FromHex("#898e91"),
            };
            // The marked-quantity row has no visibility binding, so it stays visible whenever the
            // quantity block is shown.
            lblMarkedQty.SetBinding(Label.TextProperty, nameof(vm.MarkedQtyFormatted));

            var lblQty = new Label
            {
                FontSize = 17,
                Text = "Брой :",
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };
            lblQty.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleEntryMarkQty));

            // TwoWay, so text typed into the entry flows back into vm.MarkedQuantity and
            // view-model changes update the entry. The Completed handler in LoadEvents reads the
            // entry's Text directly instead.
            enMarkQty.SetBinding(Entry.TextProperty, new Binding(nameof(vm.MarkedQuantity), BindingMode.TwoWay));
            enMarkQty.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleEntryMarkQty));

            var btnMarkQuantity = new Button
            {
                Text = "Маркирай",
                TextTransform = TextTransform.Uppercase,
                FontSize = 14,
                Padding = new Thickness { Top = 5, Left = 5, Right = 5, Bottom = 5 },
                BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                TextColor = Color.White,
                CornerRadius = 6,
                HeightRequest = 38
            };
            // The button and the entry's Completed handler are two separate routes into marking;
            // the button goes through MarkQuantityCommand.
            btnMarkQuantity.SetBinding(Button.CommandProperty, nameof(vm.MarkQuantityCommand));

            gridQty.Children.Add(lblLabelQuantities, 0, 0);
            Grid.SetColumnSpan(lblLabelQuantities, 2);

            gridQty.Children.Add(lblQuantities, 2, 0);
            Grid.SetColumnSpan(lblQuantities, 2);


            gridQty.Children.Add(lblMarkedQuantity, 0, 1);
            Grid.SetColumnSpan(lblMarkedQuantity, 2);

            gridQty.Children.Add(lblMarkedQty, 2, 1);
            Grid.SetColumnSpan(lblMarkedQty, 2);

            // Row 2 packs the label, entry and button into columns 0, 1 and 2–3.
            gridQty.Children.Add(lblQty, 0, 2);

            gridQty.Children.Add(enMarkQty, 1, 2);

            gridQty.Children.Add(btnMarkQuantity, 2, 2);
            Grid.SetColumnSpan(btnMarkQuantity, 2);

            // The three groups are stacked top to bottom inside the inherited scrollView,
            // replacing any content it held before.
            scrollView.Content = new StackLayout()
            {
                Children = {
                    infoGroupGrid,
                    gridShelfs,
                    gridQty,
                }

            };

        }

        protected override void LoadArrowButtons()
        {
            // This page hides the inherited arrow-button grid instead of filling it.
            gridArrowBtn.IsVisible = false;
        }

        protected override void LoadEvents()
        {
            // Handles text completed in the quantity entry, which may carry a scanned code marked
            // by a caret. Null text and empty text match neither caret branch and fall through to
            // MarkQuantity.
            enMarkQty.Completed += async (object sender, EventArgs e) =>
            {
                var enteredParam = ((Entry)sender).Text;

                if (enteredParam != null && enteredParam.StartsWith("^"))
                {
                    // Resets the entry to the view model's quantity so that the scanned code does
                    // not stay in the box. The whole text, caret included, is then processed as a
                    // barcode.
                    enMarkQty.Text = vm.MarkedQuantity;

                    await vm.ScannerBarcodeOperations(enteredParam);
                }
                else if (enteredParam != null && enteredParam.Contains("^"))
                {
                    // Only the first caret splits the text, so for "5^A^B" the quantity is "5" and
                    // the barcode is "^A^B".
                    var positionSymbol = enteredParam.IndexOf("^");

                    // Worked example for "12^ABC": positionSymbol = 2, barcodePart = "^ABC" (the
                    // barcode, keeping its "^"), quantityPart = "12" (the quantity).
                    var barcodePart = enteredParam.Remove(0, positionSymbol);
                    var quantityPart = enteredParam.Remove(positionSymbol,enteredParam.Length - positionSymbol);

                    // The quantity part goes back into the entry before the barcode is processed,
                    // and through the TwoWay binding it also reaches vm.MarkedQuantity.
                    enMarkQty.Text = quantityPart;

                    await vm.ScannerBarcodeOperations(barcodePart);
                }
                else
                {
                    // Text with no caret is taken as the quantity itself, and true is passed as
                    // the second argument.
                    await vm.MarkQuantity(null, true);
                }
            };
        }

        #endregion
    }
}

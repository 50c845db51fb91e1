/*
 * Shows one sale document line as a detail page. The page lays out item data, shelf location, the
 * document and marked quantities, a quantity entry with a mark button, and previous/next arrows,
 * all built in code and bound by property name to a SaleItemDetailedPageViewModel that the
 * constructor sets as BindingContext. Input reaches the view model along three paths:
 * MessagingCenter messages (barcode scans, an Enter press, a request to refocus the quantity
 * entry), the mark button's command, and the entry's Completed event, which splits caret-prefixed
 * scanner text from a typed quantity. Subscriptions are added in the constructor and on appearing,
 * and the three shown are removed on disappearing. An appearance counter stops a stale OnAppearing
 * from subscribing after the page has gone.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using SelveVik.Helpers.Fonts;
using SelveVik.Services;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.ViewModels.DocumentPage.SalePage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelveVik.Views.Base
{
    /// <summary>
    /// Fills the layout hooks of BaseItemDetailedPage (main content, arrow buttons, events) with
    /// controls whose values all come from bindings. scrollView and gridArrowBtn belong to that
    /// base class and are only filled in here.
    /// </summary>
    public class SaleItemDetailedPage : BaseItemDetailedPage
    {
        // Created with the page, before the base constructor lays out and binds them.
        public CustomEntry enMarkQty = new CustomEntry()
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

        /// <summary>
        /// The entry, its label and the mark button are public fields rather than locals, so
        /// derived pages can reach them, for example from ShowHideElements.
        /// </summary>
        public Label qtyText = new Label()
        {
            Text = "Брой :",
            FontSize = 17,
            TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            VerticalOptions = LayoutOptions.Center
        };
        public Button btnMarkQty = new Button()
        {
            Text = "Маркирай",
            TextTransform = TextTransform.Uppercase,
            FontSize = 14,
            Padding = new Thickness() { Top = 5, Left = 5, Right = 5, Bottom = 5 },
            BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
            TextColor = (Color)Color.White,
            CornerRadius = 6,
            HeightRequest = 38
        };
        /// <summary>
        /// View model and BindingContext, assigned in LoadViewModel, which the constructor calls
        /// only after MessagingCenterEvents has subscribed; OnAppearing, the message handlers and
        /// MarkQty all go through it.
        /// </summary>
        public SaleItemDetailedPageViewModel vm;
        /// <summary>
        /// Copies of the constructor arguments, kept so LoadViewModel (including an override) can
        /// hand them to the view model.
        /// </summary>
        public Document documentHeader;
        public GetDocumentLinesResultModel documentLines;
        public GetItemShelfLocationResultModel itemShelfLocations;
        public DocumentLine currentDocumentLine;
        public DocumentForCheckTypes documentForCheckType;
        public string currentShelfCodeCollection;
        // Set once the page has disappeared, so the next appearance subscribes again.
        bool hasDisappeared;
        /// <summary>
        /// Incremented by every OnAppearing and every OnDisappearing, so an OnAppearing that
        /// resumes after its awaits can tell whether it is still the latest lifecycle event.
        /// </summary>
        int appearanceVersion;

        public SaleItemDetailedPage(DocumentForCheckTypes documentForCheckType, Document documentHeader, GetDocumentLinesResultModel documentLines, DocumentLine currentDocumentLine,
            GetItemShelfLocationResultModel itemShelfLocations, string currentShelfCodeCollection) : base(documentForCheckType, documentHeader, documentLines, currentDocumentLine,
                itemShelfLocations, currentShelfCodeCollection)
        {
            // These fields are set only after the base constructor has already received the same
            // values, so code that runs inside the base constructor cannot read them from here
            // yet.
            this.documentHeader = documentHeader;
            this.currentDocumentLine = currentDocumentLine;
            this.documentLines = documentLines;
            this.itemShelfLocations = itemShelfLocations;
            this.documentForCheckType = documentForCheckType;
            this.currentShelfCodeCollection = currentShelfCodeCollection;

            // Order matters: messages are subscribed first, then the view model is created, then
            // ShowHideElements runs, so an override of ShowHideElements can already read vm.
            MessagingCenterEvents();
            LoadViewModel();
            ShowHideElements();
        }

        /// <summary>
        /// Bumps the counter, restores the subscriptions removed on disappearing, waits for the
        /// view model's order and image checks, and only then subscribes to scanner messages.
        /// Example: appearing takes version 1; if the page disappears during the awaits the counter
        /// becomes 2, and 1 != 2 skips the subscription. If the page instead reappears during the
        /// awaits, the newer call takes version 3 and subscribes, while the older one skips it, so
        /// only one of them registers.
        /// </summary>
        protected override async void OnAppearing()
        {
            var version = ++appearanceVersion;

            // OnDisappearing removed the focus and Enter subscriptions when a page opened on top.
            if (hasDisappeared)
                MessagingCenterEvents();

            // Scanner input is not subscribed until both loads finish, so scans that arrive while
            // loading are not handled by this page.
            await vm.CheckOrderMultiple();

            await vm.LoadImage();

            // The page was hidden (or shown again) while loading; subscriptions are not registered here.
            if (version != appearanceVersion)
            {
                // base.OnAppearing still runs on the early-exit path, so base behaviour does not
                // depend on whether loading was overtaken.
                base.OnAppearing();
                return;
            }
            
            // The scanner subscription lives here and not in MessagingCenterEvents, so it is
            // registered only after each appearance's loading completes; OnDisappearing removes it
            // again.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
            {
                await vm.ScannerBarcodeOperations(param);
            });

            base.OnAppearing();
        }

        /// <summary>
        /// Virtual so derived pages can change which messages they listen to. These subscriptions
        /// are made in the constructor and again on each reappearance, and OnDisappearing
        /// unsubscribes them.
        /// </summary>
        public virtual void MessagingCenterEvents()
        {
            // The refocus request runs on the main thread because it changes focus on a UI
            // control. It waits 250 ms, drops focus, waits 250 ms more and focuses again, so about
            // half a second passes before the entry holds focus. Dropping focus first turns Focus
            // into a fresh focus change even when the entry already had it.
            MessagingCenter.Subscribe<object>(this, "MessagingCallback_EntryMarkQtySetFocus_SaleItemDetailedPage", (obj) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(250);
                    enMarkQty.Unfocus();
                    await Task.Delay(250);
                    enMarkQty.Focus();
                });
            });

            // Enter goes straight to vm.MarkQuantity(null); unlike the entry's Completed event, it
            // does not pass through MarkQty, so no caret splitting happens on this path.
            MessagingCenter.Subscribe<object>(this, "MessagingCallback_PressedButton_Enter", async (obj) =>
            {
                await vm.MarkQuantity(null);
            });
        }

        /// <summary>
        /// Incrementing the counter makes any OnAppearing still awaiting its loads skip its scanner
        /// subscription. All three messages are then unsubscribed, and hasDisappeared is set so the
        /// next appearance subscribes the focus and Enter messages again.
        /// </summary>
        protected override void OnDisappearing()
        {
            appearanceVersion++;
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");
            MessagingCenter.Unsubscribe<object>(this, "MessagingCallback_EntryMarkQtySetFocus_SaleItemDetailedPage");
            MessagingCenter.Unsubscribe<object>(this, "MessagingCallback_PressedButton_Enter");
            hasDisappeared = true;

            base.OnDisappearing();
        }

        /// <summary>
        /// Virtual and called from the constructor, so an override runs before a derived class's
        /// own constructor body and can rely only on the fields assigned above. Bindings made in
        /// LoadPageMainContent resolve against whatever BindingContext is assigned here.
        /// </summary>
        public virtual void LoadViewModel()
        {
            BindingContext = vm = new SaleItemDetailedPageViewModel(Navigation, documentForCheckType, documentHeader, documentLines, currentDocumentLine, itemShelfLocations, currentShelfCodeCollection);
        }

        protected override void LoadPageMainContent()
        {
            // Item header: a 20/80 split puts the image left of the item id in row 0, and rows 1
            // to 5 hold text spanning both columns. Each optional row is hidden until its view
            // model flag shows it, so an Auto row whose only child is hidden takes no height apart
            // from row spacing.
            var InfoGrid = new Grid()
            {
                RowSpacing = 1,
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = new GridLength(0.2, GridUnitType.Star) },
                    new ColumnDefinition{Width = new GridLength (0.8, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            RoundCornersEffect.SetCornerRadius(InfoGrid, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            var itemImage = new UserInterface.Image.ImageCustom();
            itemImage.SetBinding(CachedImage.SourceProperty, "ImageSource");

            var lblItemId = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                TextTransform = TextTransform.Uppercase,
                FontSize = 20
            };
            lblItemId.SetBinding(Label.TextProperty, "ItemId");

            var lblDescription = new Label()
            {
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                FontSize = 17
            };
            lblDescription.SetBinding(Label.TextProperty, "Description");

            var lblDescription2 = new Label()
            {
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                FontSize = 17,
                IsVisible = false
            };
            lblDescription2.SetBinding(Label.TextProperty, "Description2");
            lblDescription2.SetBinding(Label.IsVisibleProperty, "IsVisibleDescription2");

            var lblPartNo = new Label()
            {
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                FontSize = 17,
                IsVisible = false
            };
            lblPartNo.SetBinding(Label.TextProperty, "PartNo");
            lblPartNo.SetBinding(Label.IsVisibleProperty, "IsVisiblePartNo");

            var lblProducerName = new Label()
            {
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                FontSize = 17,
                IsVisible = false
            };
            lblProducerName.SetBinding(Label.TextProperty, "ProducerName");
            lblProducerName.SetBinding(Label.IsVisibleProperty, "IsVisibleProducerName");

            var lblCatalogNo = new Label()
            {
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                FontSize = 17,
                IsVisible = false
            };
            lblCatalogNo.SetBinding(Label.TextProperty, "CatalogNo");
            lblCatalogNo.SetBinding(Label.IsVisibleProperty, "IsVisibleCatalogNo");


            InfoGrid.Children.Add(itemImage, 0, 0);
            InfoGrid.Children.Add(lblItemId, 1, 0);

            InfoGrid.Children.Add(lblDescription, 0, 1);
            Grid.SetColumnSpan(lblDescription, 2);

            InfoGrid.Children.Add(lblDescription2, 0, 2);
            Grid.SetColumnSpan(lblDescription2, 2);

            InfoGrid.Children.Add(lblPartNo, 0, 3);
            Grid.SetColumnSpan(lblPartNo, 2);

            InfoGrid.Children.Add(lblProducerName, 0, 4);
            Grid.SetColumnSpan(lblProducerName, 2);

            InfoGrid.Children.Add(lblCatalogNo, 0, 5);
            Grid.SetColumnSpan(lblCatalogNo, 2);


            // Four equal quarter columns. Row 0 holds label, shelf code and confirmation icon; row
            // 1 the description; row 2 stock label, value and the all-shelves button; row 3 the
            // not-found message; row 4 the package text. The sixth defined row stays empty.
            var itemShelfControlsLayout = new Grid()
            {
                RowSpacing = 1,
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition{Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition{Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition{Width = new GridLength(0.25, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            RoundCornersEffect.SetCornerRadius(itemShelfControlsLayout, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            // Two levels of visibility: IsVisibleShelfs hides the whole block, and inside it
            // IsVisibleShelfControls and IsVisibleShelfNotFoundMsg let the view model show either
            // the shelf details or the not-found message.
            itemShelfControlsLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleShelfs");

            var lblShelf = new Label()
            {
                Text = "Рафт :",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                IsVisible = false
            };
            lblShelf.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleShelfControls");

            var lblShelfCodeValue = new Label()
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                IsVisible = false
            };
            lblShelfCodeValue.SetBinding(Label.TextProperty, "ShelfCode");
            lblShelfCodeValue.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleShelfControls");

            var imgCheckShelf = new Image()
            {
                Source = FAOperations.GetFontImageSource("\uF058", Color.Green, 35),
                HorizontalOptions = LayoutOptions.Start,
                IsVisible = false
            };
            // The check icon shows only when the view model reports the shelf as confirmed,
            // independently of the other shelf controls.
            imgCheckShelf.SetBinding(VisualElement.IsVisibleProperty, "IsConfirmedShelf");

            var lblShelfDescription = new Label()
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                IsVisible = false
            };
            lblShelfDescription.SetBinding(Label.TextProperty, "ShelfDescription");
            lblShelfDescription.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleShelfControls");

            var lblShelfQuantity = new Label()
            {
                Text = "Наличност рафт :",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                IsVisible = false
            };
            lblShelfQuantity.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleShelfControls");

            var lblShelfQuantityValue = new Label()
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                IsVisible = false
            };
            lblShelfQuantityValue.SetBinding(Label.TextProperty, "ShelfQuantity");
            lblShelfQuantityValue.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleShelfControls");

            var openAllItemShelfsBtn = new Button()
            {
                Text = "Всички",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextTransform = TextTransform.Uppercase,
                FontSize = 14,
                Padding = new Thickness() { Top = 2, Left = 2, Right = 2, Bottom = 2 },
                BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                TextColor = (Color)Color.White,
                CornerRadius = 6,
                HeightRequest = 25
            };
            openAllItemShelfsBtn.SetBinding(Button.CommandProperty, "OpenItemShelfsCommand");
            openAllItemShelfsBtn.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleShelfControls");

            var notFoundMsgLbl = new Label()
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                IsVisible = false
            };
            notFoundMsgLbl.SetBinding(Label.TextProperty, "ShelfNotFoundMsg");
            notFoundMsgLbl.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleShelfNotFoundMsg");

            var packageLbl = new Label()
            {
                TextColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                FontAttributes = FontAttributes.Bold,
                TextTransform = TextTransform.Uppercase,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End
            };

            packageLbl.SetBinding(Label.TextProperty, "PackageText");
            packageLbl.SetBinding(VisualElement.IsVisibleProperty, "IsVisiblePackageLabel");

            itemShelfControlsLayout.Children.Add(lblShelf, 0, 0);
            Grid.SetColumnSpan(lblShelf, 2);

            itemShelfControlsLayout.Children.Add(lblShelfCodeValue, 2, 0);
            itemShelfControlsLayout.Children.Add(imgCheckShelf, 3, 0);

            itemShelfControlsLayout.Children.Add(lblShelfDescription, 0, 1);
            Grid.SetColumnSpan(lblShelfDescription, 4);

            itemShelfControlsLayout.Children.Add(lblShelfQuantity, 0, 2);
            Grid.SetColumnSpan(lblShelfQuantity, 2);

            itemShelfControlsLayout.Children.Add(lblShelfQuantityValue, 2, 2);
            itemShelfControlsLayout.Children.Add(openAllItemShelfsBtn, 3, 2);

            itemShelfControlsLayout.Children.Add(notFoundMsgLbl, 0, 3);
            Grid.SetColumnSpan(notFoundMsgLbl, 4);

            itemShelfControlsLayout.Children.Add(packageLbl, 0, 4);
            Grid.SetColumnSpan(packageLbl, 4);

            // Quantity block: document quantity in row 0, already marked quantity in row 1, and in
            // row 2 the label, the entry and the mark button, which spans the last two columns.
            var markQtyLayout = new Grid()
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition{Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition{Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition{Width = new GridLength(0.25, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            RoundCornersEffect.SetCornerRadius(markQtyLayout, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            var lblDocumentQty = new Label()
            {
                Text = "Документ",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };

            var lblDocumentQtyInfo = new Label()
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            lblDocumentQtyInfo.SetBinding(Label.TextProperty, "DocumentQuantityFormatted");

            var lblCollectedQty = new Label()
            {
                Text = "Маркирани",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };

            var lblCollectedQtyInfo = new Label()
            {
                FontSize = 17,
                TextColor = Color.FromHex("#898e91")
            };

            lblCollectedQtyInfo.SetBinding(Label.TextProperty, "CollectedQuantityFormatted");

            qtyText.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleEntryMarkQty");
            // TwoWay, so text typed into the entry is pushed to MarkedQuantity and changes the
            // view model makes appear in the entry; MarkQty depends on this when it writes to
            // enMarkQty.Text.
            enMarkQty.SetBinding(Entry.TextProperty, new Binding("MarkedQuantity", BindingMode.TwoWay));
            enMarkQty.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleEntryMarkQty");

            // The bound text replaces the fixed caption once the view model supplies
            // BtnMarkQtyMsg; the button marks through MarkQuantityCommand, not through MarkQty.
            btnMarkQty.SetBinding(Button.TextProperty, "BtnMarkQtyMsg");
            btnMarkQty.SetBinding(Button.CommandProperty, "MarkQuantityCommand");

            markQtyLayout.Children.Add(lblDocumentQty, 0, 0);
            Grid.SetColumnSpan(lblDocumentQty, 2);

            markQtyLayout.Children.Add(lblDocumentQtyInfo, 2, 0);
            Grid.SetColumnSpan(lblDocumentQtyInfo, 2);

            markQtyLayout.Children.Add(lblCollectedQty, 0, 1);
            Grid.SetColumnSpan(lblCollectedQty, 2);

            markQtyLayout.Children.Add(lblCollectedQtyInfo, 2, 1);
            Grid.SetColumnSpan(lblCollectedQtyInfo, 2);

            markQtyLayout.Children.Add(qtyText, 0, 2);
            markQtyLayout.Children.Add(enMarkQty, 1, 2);
            markQtyLayout.Children.Add(btnMarkQty, 2, 2);
            Grid.SetColumnSpan(btnMarkQty, 2);

            // The three blocks are stacked top to bottom inside the base page's scrollView.
            scrollView.Content = new StackLayout()
            {
                Children = { InfoGrid, itemShelfControlsLayout, markQtyLayout }
            };
        }

        /// <summary>
        /// Fills the base page's gridArrowBtn with previous, counter and next in columns 0 to 2,
        /// and binds the whole grid's visibility so the view model can hide navigation.
        /// </summary>
        protected override void LoadArrowButtons()
        {
            gridArrowBtn.SetBinding(VisualElement.IsVisibleProperty, "IsVisiblePrevNextButtons");

            var previousBtn = new ImageButton()
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                Source = FAOperations.GetFontImageSource("\uF0A8", (Color)Application.Current.Resources["colorAccentLightBlue"], 32)
            };
            previousBtn.SetBinding(ImageButton.CommandProperty, "BtnArrowPreviousCommand");

            var itemCountLbl = new Label()
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            itemCountLbl.SetBinding(Label.TextProperty, "ItemsCount");

            var nextBtn = new ImageButton()
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                Source = FAOperations.GetFontImageSource("\uF0A9", (Color)Application.Current.Resources["colorAccentLightBlue"], 32)
            };
            nextBtn.SetBinding(ImageButton.CommandProperty, "BtnArrowNextCommand");

            gridArrowBtn.Children.Add(previousBtn, 0, 0);
            gridArrowBtn.Children.Add(itemCountLbl, 1, 0);
            gridArrowBtn.Children.Add(nextBtn, 2, 0);
        }

        /// <summary>
        /// Completed fires when the entry's input is finished (keyboard Done/Enter), and routes the
        /// text through MarkQty so scanner text typed into the entry is split off.
        /// </summary>
        protected override void LoadEvents()
        {
            enMarkQty.Completed += async (sender, e) => await MarkQty(sender, enMarkQty);
        }

        /// <summary>
        /// Empty hook, called last in the constructor after vm exists, for derived pages to hide or
        /// show controls.
        /// </summary>
        protected virtual void ShowHideElements()
        {
        }

        /// <summary>
        /// Decides between scanner input and a typed quantity by the caret. Text starting with "^"
        /// is a whole scan: the entry is set back to vm.MarkedQuantity and the text goes to the
        /// scanner handler. Text with a caret later on is a quantity followed by a scan:
        /// "12^4006381" gives index 2, itemBarcode "^4006381" (caret kept) and quantity "12". Null
        /// or caret-free text falls through to MarkQuantity. The sender must be an Entry, or the
        /// cast throws.
        /// </summary>
        protected async Task MarkQty<T>(object sender, T entry) where T : CustomEntry
        {
            string currentQuantity = ((Entry)sender).Text;

            if (currentQuantity != null && currentQuantity.StartsWith("^"))
            {
                enMarkQty.Text = vm.MarkedQuantity;
                await vm.ScannerBarcodeOperations(currentQuantity);
            }
            else if (currentQuantity != null && currentQuantity.Contains("^"))
            {
                int index = currentQuantity.IndexOf("^");
                string itemBarcode = currentQuantity.Remove(0, index);
                string quantity = currentQuantity.Remove(index, currentQuantity.Length - index);

                // The quantity part is written back to the entry, and through the TwoWay binding
                // to MarkedQuantity, before the scan is processed.
                enMarkQty.Text = quantity;

                await vm.ScannerBarcodeOperations(itemBarcode);
            }
            else
            {
                await MarkQuantity();
            }
        }

        /// <summary>
        /// Virtual so derived pages can change the marking step; the Completed path reaches it only
        /// when no caret is present.
        /// </summary>
        protected virtual async Task MarkQuantity()
        {
            await vm.MarkQuantity(null);
        }
    }
}

/*
 * Shows the detail screen for one purchase document line and connects its controls and input
 * events to a PurchaseItemDetailedPageViewModel. The constructor stores the document data,
 * subscribes to a focus request and builds the view model, which then becomes the binding context
 * for every control. The overridden Load methods build the layout: an item header, a shelf
 * section, two alternative quantity sections and previous/next arrows. Each section's visibility,
 * text and commands come from view model properties. OnAppearing and OnDisappearing add and remove
 * MessagingCenter subscriptions for scanner codes, the Enter key and entry focus, and a version
 * counter stops a load that finishes late from subscribing. Text confirmed in either quantity
 * entry goes through MarkQty, which splits an optional caret-prefixed code from a typed quantity
 * before calling the view model.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using Xamarin.Essentials;

using SelveVik.ViewModels.Base;

using SelveVik;
using SelveVik.Helpers;
using SelveVik.Helpers.Fonts;

using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Models.Documents.Enums;

using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;

using SelveVik.ViewModels.DocumentPage.PurchasePage;
using SelveVik.UserInterface.Image;

namespace SelveVik.Views.Base
{
    /// <summary>
    /// Builds on BaseItemDetailedPage, which provides scrollView and gridArrowBtn, and fills them
    /// through the LoadPageMainContent, LoadArrowButtons and LoadEvents overrides.
    /// </summary>
    public class PurchaseItemDetailedPage : BaseItemDetailedPage
    {
        #region Controls

        /// <summary>
        /// The quantity entry for the regular quantities section. It is the only entry that the
        /// focus message targets. As a field initializer it runs before any constructor body,
        /// including the base one, so the entry exists whenever the overrides reference it.
        /// </summary>
        CustomEntry enMarkQty = new CustomEntry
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
        /// The quantity entry for the allocate-received section, styled the same as enMarkQty. It
        /// is bound to the same MarkedQuantity property, so the two entries always show the same
        /// value.
        /// </summary>
        CustomEntry enAllocateReceivedQtyMarkQty = new CustomEntry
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

        #endregion

        /// <summary>
        /// Created in LoadViewModel from the constructor. OnAppearing, the message handlers and
        /// MarkQty all call into it, so it must be set before the page appears.
        /// </summary>
        PurchaseItemDetailedPageViewModel vm;

        /// <summary>
        /// Copies of the constructor arguments, kept so LoadViewModel can pass them to the view
        /// model.
        /// </summary>
        Document documentHeader;
        GetDocumentLinesResultModel documentLines;
        GetItemShelfLocationResultModel itemShelfLocations;

        DocumentLine currentDocumentLine;

        DocumentForCheckTypes documentForCheckType;

        /// <summary>
        /// Passed through unchanged to both the base page and the view model.
        /// </summary>
        string tmpShelfCode;

        // Set once the page has disappeared, so the next appearance subscribes the focus again.
        bool hasDisappeared;
        /// <summary>
        /// Incremented by each OnAppearing and OnDisappearing. An OnAppearing call compares its own
        /// captured value after its awaits to find out whether the page changed state in the
        /// meantime.
        /// </summary>
        int appearanceVersion;

        /// <summary>
        /// Takes the same six arguments as the base page and forwards all of them to it.
        /// </summary>
        public PurchaseItemDetailedPage(DocumentForCheckTypes documentForCheckType, Document documentHeader, GetDocumentLinesResultModel documentLines,
            DocumentLine currentDocumentLine, GetItemShelfLocationResultModel itemShelfLocations, string tmpShelfCode)
            : base(documentForCheckType, documentHeader, documentLines, currentDocumentLine, itemShelfLocations, tmpShelfCode)
        {
            // These are assigned before LoadViewModel runs, because that method reads the fields
            // and not the parameters.
            this.documentHeader = documentHeader;
            this.currentDocumentLine = currentDocumentLine;
            this.documentLines = documentLines;
            this.itemShelfLocations = itemShelfLocations;
            this.documentForCheckType = documentForCheckType;
            this.tmpShelfCode = tmpShelfCode;

            // Subscribed in the constructor, so the view model's first focus request is handled,
            // and again when the page reappears after OnDisappearing removed it.
            SubscribeEntryMarkQtySetFocus();

            // Runs last, so vm and BindingContext are set once construction finishes and before
            // OnAppearing can use vm.
            LoadViewModel();
        }

        /// <summary>
        /// Registers the handler that refocuses enMarkQty. The message name contains the class
        /// name, so only senders using this exact name reach this page. OnDisappearing removes the
        /// handler by the same name.
        /// </summary>
        void SubscribeEntryMarkQtySetFocus()
        {
            MessagingCenter.Subscribe<object>(this, $"MessagingCallback_EntryMarkQtySetFocus_{nameof(PurchaseItemDetailedPage)}", (obj) =>
            {
                // The message can be sent from any thread, but Unfocus and Focus act on UI
                // elements, so the work is queued on the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Each step waits 250 ms, so focus returns about half a second after the
                    // message. Unfocusing first makes the later Focus call a new focus change even
                    // when the entry already had focus.
                    await Task.Delay(250);

                    enMarkQty.Unfocus();

                    await Task.Delay(250);

                    enMarkQty.Focus();
                });
            });
        }

        /// <summary>
        /// async void, as a lifecycle override must be. The awaits below let OnDisappearing or
        /// another OnAppearing run before this method finishes, which is why the version is
        /// captured here.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Example: the first appearance sets version to 1. If the page disappears during the
            // awaits, the counter becomes 2, and the check below sees 1 ≠ 2.
            var version = ++appearanceVersion;

            // The first appearance relies on the subscription made in the constructor.
            // hasDisappeared is never cleared, so every appearance after a disappearance
            // subscribes again. The Unsubscribe in OnDisappearing keeps one registration at a
            // time.
            if (hasDisappeared)
                SubscribeEntryMarkQtySetFocus();

            // Both view model calls finish in order before the scanner and Enter subscriptions
            // exist, so those messages are not handled by this page while loading.
            await vm.CheckOrderMultiple();

            await vm.LoadImage();

            // The page was hidden (or shown again) while loading; subscriptions are not registered here.
            if (version != appearanceVersion)
            {
                // base.OnAppearing is still called on the early-exit path, so the base class runs
                // its own appearance logic whether or not the subscriptions are added.
                base.OnAppearing();
                return;
            }

            // Each scanned code goes directly to the view model. Unlike MarkQty, this path does no
            // caret splitting.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (object obj, string param) =>
            {
                await vm.ScannerBarcodeOperations(param);
            });

            // The Enter-key message marks the quantity already held in MarkedQuantity. It does not
            // read the entry text.
            MessagingCenter.Subscribe<object>(this, "MessagingCallback_PressedButton_Enter", async (object obj) =>
            {
                await vm.MarkQuantity();
            });

            base.OnAppearing();
        }

        /// <summary>
        /// Undoes what OnAppearing and the constructor registered, so a hidden page does not react
        /// to scans, Enter or focus requests.
        /// </summary>
        protected override void OnDisappearing()
        {
            // Invalidates any OnAppearing that is still awaiting, so it will skip its
            // subscriptions when it resumes.
            appearanceVersion++;
            // Unsubscribe has to use the same type arguments as Subscribe: <object, string> for
            // the scanner message and <object> for the other two, or the registration is not
            // found.
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");
            MessagingCenter.Unsubscribe<object>(this, $"MessagingCallback_EntryMarkQtySetFocus_{nameof(PurchaseItemDetailedPage)}");
            MessagingCenter.Unsubscribe<object>(this, $"MessagingCallback_PressedButton_Enter");
            // Tells the next OnAppearing that the constructor's focus subscription has been
            // removed and must be added again.
            hasDisappeared = true;

            base.OnDisappearing();
        }

        /// <summary>
        /// Gives the view model the page's Navigation and all the stored document data. Assigning
        /// BindingContext makes every path-based binding on the page resolve against this instance.
        /// </summary>
        protected void LoadViewModel()
        {
            vm = new PurchaseItemDetailedPageViewModel(Navigation, documentForCheckType, documentHeader, documentLines, currentDocumentLine, itemShelfLocations, tmpShelfCode);
            BindingContext = vm;
        }

        /// <summary>
        /// Builds four white, rounded grids and stacks them inside scrollView. Whole sections are
        /// shown or hidden by view model flags, so the regular quantities section and the
        /// allocate-received section can each be switched on.
        /// </summary>
        protected override void LoadPageMainContent()
        {
            #region PageContent

            #region ItemHeader

            Grid gridHeader = new Grid
            {
                RowSpacing = 1,
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // Star widths of 0.2 and 0.8 give the image one fifth of the header width and the item
            // id four fifths.
            gridHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
            gridHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });

            // There are six auto-height rows: image and item id share the first row, and each of
            // the five text labels below gets its own row.
            gridHeader.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridHeader.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridHeader.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridHeader.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridHeader.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridHeader.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Convert.ToInt32 accepts the resource whatever numeric type it is stored as, and
            // rounds a double to the nearest whole number.
            RoundCornersEffect.SetCornerRadius(gridHeader, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            var imageItemLine = new ImageCustom();

            // The image source is bound by path, so it updates whenever the view model raises a
            // change for ImageSource.
            imageItemLine.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding { Path = "ImageSource" });

            var labelItemId = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextTransform = TextTransform.Uppercase,
                FontSize = 20,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };

            labelItemId.SetBinding(Label.TextProperty, new Binding { Path = "ItemId" });

            var labelDescription = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };

            labelDescription.SetBinding(Label.TextProperty, new Binding { Path = "Description" });

            // The optional labels start hidden. They appear only when their IsVisible… property
            // resolves to true, so a missing or false flag keeps the row empty, and its
            // auto-height row collapses.
            var labelDescription2 = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                IsVisible = false
            };

            labelDescription2.SetBinding(Label.TextProperty, new Binding { Path = "Description2" });
            labelDescription2.SetBinding(Label.IsVisibleProperty, new Binding { Path = "IsVisibleDescription2" });

            var labelItemNo = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                IsVisible = false
            };

            labelItemNo.SetBinding(Label.TextProperty, new Binding { Path = "PartNo" });
            labelItemNo.SetBinding(Label.IsVisibleProperty, new Binding { Path = "IsVisiblePartNo" });

            var labelProducerName = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                IsVisible = false
            };

            labelProducerName.SetBinding(Label.TextProperty, new Binding { Path = "ProducerName" });
            labelProducerName.SetBinding(Label.IsVisibleProperty, new Binding { Path = "IsVisibleProducerName" });

            var labelCatalogNo = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                IsVisible = false
            };

            labelCatalogNo.SetBinding(Label.TextProperty, new Binding { Path = "CatalogNo" });
            labelCatalogNo.SetBinding(Label.IsVisibleProperty, new Binding { Path = "IsVisibleCatalogNo" });

            // Children.Add takes the column and then the row. Only the image and item id sit side
            // by side. Every label below spans both columns.
            gridHeader.Children.Add(imageItemLine, 0, 0);
            gridHeader.Children.Add(labelItemId, 1, 0);
            gridHeader.Children.Add(labelDescription, 0, 1);
            Grid.SetColumnSpan(labelDescription, 2);
            gridHeader.Children.Add(labelDescription2, 0, 2);
            Grid.SetColumnSpan(labelDescription2, 2);
            gridHeader.Children.Add(labelItemNo, 0, 3);
            Grid.SetColumnSpan(labelItemNo, 2);
            gridHeader.Children.Add(labelProducerName, 0, 4);
            Grid.SetColumnSpan(labelProducerName, 2);
            gridHeader.Children.Add(labelCatalogNo, 0, 5);
            Grid.SetColumnSpan(labelCatalogNo, 2);

            #endregion

            #region ItemShelfs

            // Four equal columns of one quarter width each. The whole section depends on
            // IsVisibleShelfs, and the controls inside it have their own flags, so the section can
            // show either the shelf details or the not-found message.
            Grid gridItemShelfNosContainer = new Grid
            {
                RowSpacing = 1,
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            gridItemShelfNosContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            gridItemShelfNosContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            gridItemShelfNosContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            gridItemShelfNosContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });

            gridItemShelfNosContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridItemShelfNosContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridItemShelfNosContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridItemShelfNosContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridItemShelfNosContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            RoundCornersEffect.SetCornerRadius(gridItemShelfNosContainer, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            gridItemShelfNosContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsVisibleShelfs" });

            // The caption is static text. Only its visibility is bound, and it uses the same
            // IsVisibleShelfControls flag as the shelf code, description and quantity.
            var labelShelfCodeText = new Label
            {
                Text = "Рафт :",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                IsVisible = false,
            };

            labelShelfCodeText.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsVisibleShelfControls" });

            var labelShelfCode = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                IsVisible = false,
                FontAttributes = FontAttributes.Bold
            };

            labelShelfCode.SetBinding(Label.TextProperty, new Binding { Path = "ShelfCode" });
            labelShelfCode.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsVisibleShelfControls" });

            // FAOperations.GetFontImageSource builds the icon from a glyph code, a colour and a
            // size (35). The icon is shown only when IsConfirmedShelf is true.
            var imageConfirmShelf = new Image
            {
                Source = FAOperations.GetFontImageSource("\uF058", Color.Green, 35),
                HorizontalOptions = LayoutOptions.Start,
                IsVisible = false
            };

            imageConfirmShelf.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsConfirmedShelf" });

            var labelShelfDescription = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            labelShelfDescription.SetBinding(Label.TextProperty, new Binding { Path = "ShelfDescription" });
            labelShelfDescription.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsVisibleShelfControls" });

            var labelOnShelfQuantityText = new Label
            {
                Text = "Наличност рафт :",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            labelOnShelfQuantityText.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsVisibleShelfControls" });

            var labelOnShelfQuantity = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            labelOnShelfQuantity.SetBinding(Label.TextProperty, new Binding { Path = "ShelfQuantity" });
            labelOnShelfQuantity.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsVisibleShelfControls" });

            // This button opens the item's shelf list through OpenItemShelfsCommand. It has its
            // own visibility flag, separate from the other shelf controls.
            var btnAllShelfs = new Button
            {
                Text = "Всички",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                Padding = new Thickness { Top = 2, Left = 2, Right = 2, Bottom = 2 },
                BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                TextColor = Color.White,
                CornerRadius = 6,
                TextTransform = TextTransform.Uppercase,
                HeightRequest = 25
            };

            btnAllShelfs.SetBinding(Button.CommandProperty, new Binding { Path = "OpenItemShelfsCommand" });
            btnAllShelfs.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsVisibleBtnAllShelfs" });

            // This label uses the darker text colour and appears only when
            // IsVisibleShelfNotFoundMsg is true.
            var labelShelfNotFoundMsg = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
            };

            labelShelfNotFoundMsg.SetBinding(Label.TextProperty, new Binding { Path = "ShelfNotFoundMsg" });
            labelShelfNotFoundMsg.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsVisibleShelfNotFoundMsg" });

            var labelItemLastShelfNo = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            labelItemLastShelfNo.SetBinding(Label.TextProperty, new Binding { Path = "ItemLastShelfNo" });
            labelItemLastShelfNo.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsVisibleItemLastShelfNo" });

            // Row 0 holds the caption, the shelf code and the confirmation icon in column 3. Row 2
            // puts the quantity caption over columns 0–1, the value in column 2 and the "all
            // shelves" button in column 3. The remaining rows span all four columns.
            gridItemShelfNosContainer.Children.Add(labelShelfCodeText, 0, 0);
            Grid.SetColumnSpan(labelShelfCodeText, 2);
            gridItemShelfNosContainer.Children.Add(labelShelfCode, 1, 0);
            Grid.SetColumnSpan(labelShelfCode, 2);
            gridItemShelfNosContainer.Children.Add(imageConfirmShelf, 3, 0);
            gridItemShelfNosContainer.Children.Add(labelShelfDescription, 0, 1);
            Grid.SetColumnSpan(labelShelfDescription, 4);
            gridItemShelfNosContainer.Children.Add(labelOnShelfQuantityText, 0, 2);
            Grid.SetColumnSpan(labelOnShelfQuantityText, 2);
            gridItemShelfNosContainer.Children.Add(labelOnShelfQuantity, 2, 2);
            gridItemShelfNosContainer.Children.Add(btnAllShelfs, 3, 2);
            gridItemShelfNosContainer.Children.Add(labelShelfNotFoundMsg, 0, 3);
            Grid.SetColumnSpan(labelShelfNotFoundMsg, 4);
            gridItemShelfNosContainer.Children.Add(labelItemLastShelfNo, 0, 4);
            Grid.SetColumnSpan(labelItemLastShelfNo, 4);

            #endregion

            #region DocumentQuantities

            // The regular marking section: the document quantity, the marked quantity, and an
            // entry with a button for adding more.
            Grid gridQuantities = new Grid
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            gridQuantities.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            gridQuantities.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            gridQuantities.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            gridQuantities.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });

            gridQuantities.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridQuantities.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridQuantities.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            RoundCornersEffect.SetCornerRadius(gridQuantities, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            gridQuantities.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsVisibleGridQuantities" });

            var labelDocumentQuantityText = new Label
            {
                Text = "Документ",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            var labelDocumentQuantity = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            // The document and marked totals come preformatted from the view model, so the page
            // does no number formatting.
            labelDocumentQuantity.SetBinding(Label.TextProperty, new Binding { Path = "DocumentQuantityFormatted" });

            var labelCollectedQuantityText = new Label
            {
                Text = "Маркирани",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            var labelCollectedQuantity = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            labelCollectedQuantity.SetBinding(Label.TextProperty, new Binding { Path = "CollectedQuantityFormatted" });

            var labelMarkedQty1 = new Label
            {
                Text = "Брой :",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                VerticalOptions = LayoutOptions.Center
            };

            // The caption and the entry share IsVisibleEntryMarkQty. The button has no visibility
            // binding, so it stays visible whenever the section itself is visible.
            labelMarkedQty1.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsVisibleEntryMarkQty" });

            // TwoWay: typing updates MarkedQuantity, and the view model's prefill and reset after
            // each receipt show in the field.
            enMarkQty.SetBinding(Entry.TextProperty, new Binding { Path = "MarkedQuantity", Mode = BindingMode.TwoWay });
            // The visibility binding replaces the entry's default visible state as soon as the
            // context is set.
            enMarkQty.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsVisibleEntryMarkQty" });

            var btnMarkQty1 = new Button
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

            // The caption comes from BtnMarkQtyMsg and replaces the static text once the binding
            // resolves. The command is the same one the allocate section's button uses.
            btnMarkQty1.SetBinding(Button.TextProperty, new Binding { Path = "BtnMarkQtyMsg" });
            btnMarkQty1.SetBinding(Button.CommandProperty, new Binding { Path = "MarkQuantityCommand" });

            // The quantity rows split the width half and half between caption and value. The last
            // row uses one quarter for the caption, one quarter for the entry and one half for the
            // button.
            gridQuantities.Children.Add(labelDocumentQuantityText, 0, 0);
            Grid.SetColumnSpan(labelDocumentQuantityText, 2);
            gridQuantities.Children.Add(labelDocumentQuantity, 2, 0);
            Grid.SetColumnSpan(labelDocumentQuantity, 2);
            gridQuantities.Children.Add(labelCollectedQuantityText, 0, 1);
            Grid.SetColumnSpan(labelCollectedQuantityText, 2);
            gridQuantities.Children.Add(labelCollectedQuantity, 2, 1);
            Grid.SetColumnSpan(labelCollectedQuantity, 2);
            gridQuantities.Children.Add(labelMarkedQty1, 0, 2);
            gridQuantities.Children.Add(enMarkQty, 1, 2);
            gridQuantities.Children.Add(btnMarkQty1, 2, 2);
            Grid.SetColumnSpan(btnMarkQty1, 2);

            #endregion

            #region AllocateReceivedQuantities

            // The alternative marking section, shown through
            // IsVisibleGridAllocateReceivedQuantities. It adds a receiver line and a needed
            // quantity to the same document and collected totals.
            Grid gridAllocateReceivedQuantities = new Grid
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            gridAllocateReceivedQuantities.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            gridAllocateReceivedQuantities.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            gridAllocateReceivedQuantities.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            gridAllocateReceivedQuantities.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });

            gridAllocateReceivedQuantities.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridAllocateReceivedQuantities.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridAllocateReceivedQuantities.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            RoundCornersEffect.SetCornerRadius(gridAllocateReceivedQuantities, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            gridAllocateReceivedQuantities.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsVisibleGridAllocateReceivedQuantities" });

            // The static caption is only an initial value. The binding to ReceiverNameFormatted
            // replaces it.
            var labelReceiverName = new Label
            {
                Text = "Получател:",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["TextColorPrimaryDark"],
            };

            labelReceiverName.SetBinding(Label.TextProperty, new Binding { Path = "ReceiverNameFormatted" });

            var labelAllocateReceivedQuantityText = new Label
            {
                Text = "Документ",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };

            var labelAllocateReceivedQuantity = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            // These bind to the same DocumentQuantityFormatted and CollectedQuantityFormatted
            // paths as the regular section, so both sections show identical totals.
            labelAllocateReceivedQuantity.SetBinding(Label.TextProperty, new Binding { Path = "DocumentQuantityFormatted" });

            var labelAllocateReceivedCollectedQuantityText = new Label
            {
                Text = "Събрани",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            var labelAllocateReceivedCollectedQuantity = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            labelAllocateReceivedCollectedQuantity.SetBinding(Label.TextProperty, new Binding { Path = "CollectedQuantityFormatted" });

            var labelNeededQuantityText = new Label
            {
                Text = "Необходими",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            var labelNeededQuantity = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            // NeededQuantityFormatted appears only in this section.
            labelNeededQuantity.SetBinding(Label.TextProperty, new Binding { Path = "NeededQuantityFormatted" });

            var labelMarkAllocateReceivedQty1 = new Label
            {
                Text = "Брой :",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                VerticalOptions = LayoutOptions.Center
            };

            // Unlike btnMarkQty1, this button keeps its static caption and has no visibility
            // binding of its own. It appears whenever the section does.
            var btnAllocateReceivedMarkQty1 = new Button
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

            btnAllocateReceivedMarkQty1.SetBinding(Button.CommandProperty, new Binding { Path = "MarkQuantityCommand" });

            // The entry follows the section's visibility flag, so it cannot stay visible on its
            // own while the section is hidden.
            enAllocateReceivedQtyMarkQty.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsVisibleGridAllocateReceivedQuantities" });
            enAllocateReceivedQtyMarkQty.SetBinding(Entry.TextProperty, new Binding { Path = "MarkedQuantity", Mode = BindingMode.TwoWay });

            // Children are placed in rows 0 to 4, with the receiver line spanning all four columns
            // and the entry row laid out like the regular section.
            gridAllocateReceivedQuantities.Children.Add(labelReceiverName, 0, 0);
            Grid.SetColumnSpan(labelReceiverName, 4);
            gridAllocateReceivedQuantities.Children.Add(labelAllocateReceivedQuantityText, 0, 1);
            Grid.SetColumnSpan(labelAllocateReceivedQuantityText, 2);
            gridAllocateReceivedQuantities.Children.Add(labelAllocateReceivedQuantity, 2, 1);
            Grid.SetColumnSpan(labelAllocateReceivedQuantity, 2);
            gridAllocateReceivedQuantities.Children.Add(labelAllocateReceivedCollectedQuantityText, 0, 2);
            Grid.SetColumnSpan(labelAllocateReceivedCollectedQuantityText, 2);
            gridAllocateReceivedQuantities.Children.Add(labelAllocateReceivedCollectedQuantity, 2, 2);
            Grid.SetColumnSpan(labelAllocateReceivedCollectedQuantity, 2);
            gridAllocateReceivedQuantities.Children.Add(labelNeededQuantityText, 0, 3);
            Grid.SetColumnSpan(labelNeededQuantityText, 2);
            gridAllocateReceivedQuantities.Children.Add(labelNeededQuantity, 2, 3);
            Grid.SetColumnSpan(labelNeededQuantity, 2);
            gridAllocateReceivedQuantities.Children.Add(labelMarkAllocateReceivedQty1, 0, 4);
            gridAllocateReceivedQuantities.Children.Add(enAllocateReceivedQtyMarkQty, 1, 4);
            gridAllocateReceivedQuantities.Children.Add(btnAllocateReceivedMarkQty1, 2, 4);
            Grid.SetColumnSpan(btnAllocateReceivedMarkQty1, 2);

            #endregion

            // Top to bottom: header, shelves, regular quantities, allocate-received quantities.
            // Hidden grids take no space in the StackLayout.
            scrollView.Content = new StackLayout { Children = { gridHeader, gridItemShelfNosContainer, gridQuantities, gridAllocateReceivedQuantities } };

            #endregion
        }

        /// <summary>
        /// Fills the inherited gridArrowBtn with three cells: previous, item count and next. The
        /// whole row is shown or hidden through IsVisiblePrevNextButtons.
        /// </summary>
        protected override void LoadArrowButtons()
        {
            gridArrowBtn.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsVisiblePrevNextButtons" });

            #region PreviousBtn

            // The arrow icons are glyphs from FAOperations.GetFontImageSource, drawn in the accent
            // colour at size 32.
            ImageButton btnArrowPrevious = new ImageButton
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                Source = FAOperations.GetFontImageSource("\uF0A8", (Color)Application.Current.Resources["colorAccentLightBlue"], 32),
            };

            btnArrowPrevious.SetBinding(ImageButton.CommandProperty, new Binding { Path = "BtnArrowPreviousCommand" });

            #endregion

            #region ItemsCount

            // Shows ItemsCount exactly as the view model formats it, centred between the arrows.
            Label labelItemsCount = new Label
            {
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            labelItemsCount.SetBinding(Label.TextProperty, new Binding { Path = "ItemsCount" });

            #endregion

            #region NextBtn

            ImageButton btnArrowNext = new ImageButton
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                Source = FAOperations.GetFontImageSource("\uF0A9", (Color)Application.Current.Resources["colorAccentLightBlue"], 32),
            };

            btnArrowNext.SetBinding(ImageButton.CommandProperty, new Binding { Path = "BtnArrowNextCommand" });

            #endregion

            // Columns 0, 1 and 2 of gridArrowBtn hold previous, count and next, from left to
            // right.
            gridArrowBtn.Children.Add(btnArrowPrevious, 0, 0);
            gridArrowBtn.Children.Add(labelItemsCount, 1, 0);
            gridArrowBtn.Children.Add(btnArrowNext, 2, 0);
        }

        /// <summary>
        /// Completed fires when the user confirms the entry. Both entries pass themselves to
        /// MarkQty, so sender and entry refer to the same control.
        /// </summary>
        protected override void LoadEvents()
        {
            enMarkQty.Completed += async (object sender, EventArgs e) =>
            {
                await MarkQty(sender, enMarkQty);
            };

            enAllocateReceivedQtyMarkQty.Completed += async (object sender, EventArgs e) =>
            {
                await MarkQty(sender, enAllocateReceivedQtyMarkQty);
            };
        }

        /// <summary>
        /// Decides what the confirmed text means. Text starting with a caret is a scanned code.
        /// Text with a caret later on is a typed quantity followed by a code. Text without a caret
        /// is a plain quantity.
        /// </summary>
        private async Task MarkQty<T>(object sender, T entry) where T : CustomEntry
        {
            // Null text fails both caret checks and ends in the plain MarkQuantity branch. Empty
            // text does the same.
            var scannedCode = ((Entry)sender).Text;

            // Example "^ABC": the whole text is a code, so it goes to ScannerBarcodeOperations
            // unchanged, caret included.
            if (scannedCode != null && scannedCode.StartsWith("^"))
            {
                // MarkedQuantity is bound TwoWay. Writing entry.Text pushes this value straight
                // back into the view model, and that happens before the scan is processed.
                entry.Text = vm.MarkedQuantity;

                await vm.ScannerBarcodeOperations(scannedCode);
            }
            else if (scannedCode != null && scannedCode.Contains("^"))
            {
                // IndexOf returns the first caret only. Because the branch above handled position
                // 0, positionChar is at least 1 here.
                int positionChar = scannedCode.IndexOf("^");

                // Example "12^ABC": positionChar = 2. Remove(0, 2) leaves "^ABC", and Remove(2, 4)
                // leaves "12". The code keeps its caret and any later carets, so it has the same
                // shape as in the first branch.
                var barcodePart = scannedCode.Remove(0, positionChar);
                var quantityPart = scannedCode.Remove(positionChar, scannedCode.Length - positionChar);

                // The typed prefix goes back into the field. Through the TwoWay binding it
                // becomes MarkedQuantity before the code is handled, so the scan sees that
                // quantity.
                entry.Text = quantityPart;

                // The code is handled only after MarkedQuantity holds the typed quantity. The
                // order of these two statements matters.
                await vm.ScannerBarcodeOperations(barcodePart);
            }
            else
            {
                // No caret means a plain quantity. This is the same view model call the Enter-key
                // message makes, and the typed value is already in MarkedQuantity through the
                // TwoWay binding.
                await vm.MarkQuantity();
            }
        }
    }
}

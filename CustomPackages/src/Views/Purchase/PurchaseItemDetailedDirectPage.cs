/*
 * Shows one purchase document line so the user can mark quantities into packages, with item
 * details, required and marked counts, a client distribution list, and a row for the mark
 * quantity, package creation and scanning. The constructor stores the document data and hands it
 * to a view model that becomes the binding context, so every string binding and toolbar command
 * resolves on that view model. The view model must exist before the controls are built, because
 * the list view takes its items from it. Each time the page appears it awaits view model checks
 * and image loading, then subscribes to messaging callbacks that forward scanned codes to
 * ScannerBarcodeOperations and move focus to the scan entry. Leaving the page unsubscribes them
 * and bumps a version counter so that a load still running when the page leaves does not
 * subscribe.
 */
using System;
using CustomPackages.Resources;
using CustomPackages.UserInterface.ListViews;
using CustomPackages.UserInterface.ListViews.Models;
using CustomPackages.ViewModels.Purchase;
using FFImageLoading.Forms;
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using SelveVik.UserInterface.Image;
using SelveVik.Services.Models.Custom.VelvaLix.ResultModels;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Views.Base;
using Xamarin.Forms;
using SelveVik.Helpers.Fonts;
using System.Threading.Tasks;
using SelveVik.Views.Login;

namespace CustomPackages.Views.Purchase
{
    /// <summary>
    /// Content page that owns its controls and its view model, and reacts to scanner input while it
    /// is on screen.
    /// </summary>
    public class PurchaseItemDetailedDirectPage : BaseContentPage
    {
        public Grid gridArrowBtn;
        StackLayout slListView;
        DistributionPurchListView lvClients;

        /// <summary>
        /// Secondary toolbar items created in LoadToolBarItems; two are bound to view model
        /// commands and one opens the login page.
        /// </summary>
        protected ToolbarItem tbAddCheckForPrint, tbAddBarcode, tbExit;

        CustomEntry enMarkQty;
        ScanEntry enScan;
        /// <summary>
        /// Counter that OnAppearing and OnDisappearing both increment; an OnAppearing run keeps its
        /// own value and compares it after its awaits to learn whether the page left or reappeared
        /// meanwhile.
        /// </summary>
        int appearanceVersion;
        PurchaseItemDetailedDirectPageViewModel vm;

        /// <summary>
        /// Document data received by the constructor; the page only passes these on to the view
        /// model and does not read them elsewhere, apart from the title.
        /// </summary>
        Document documentHeader;
        GetDocumentLinesResultModel documentLines;
        GetItemShelfLocationResultModel itemShelfLocations;
        GetItemDistributionResultModel distributionList;
        DocumentLine currentDocumentLine;
        DocumentForCheckTypes documentForCheckType;
        string tmpShelfCode;

        public PurchaseItemDetailedDirectPage(DocumentForCheckTypes documentForCheckType, Document documentHeader, GetDocumentLinesResultModel documentLines, DocumentLine currentDocumentLine, GetItemShelfLocationResultModel itemShelfLocations, string tmpShelfCode, GetItemDistributionResultModel distributionList)
        {
            this.documentHeader = documentHeader;
            this.currentDocumentLine = currentDocumentLine;
            this.documentLines = documentLines;
            this.itemShelfLocations = itemShelfLocations;
            this.documentForCheckType = documentForCheckType;

            this.tmpShelfCode = tmpShelfCode;
            this.distributionList = distributionList;

            // The title is the item id, so currentDocumentLine and its Item must not be null or
            // the constructor throws here.
            Title = currentDocumentLine.Item.Id;
            #region Инициализиране на бутони
            // Three columns in a 1:2:1 star ratio with one auto-height row.
            this.gridArrowBtn = new Grid
            {
                Padding = new Thickness(5, 5),
                BackgroundColor = Color.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.50, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
            };
            #endregion
            #region DocLines, TakenInfo, AvailableStock и Bins
            // Horizontal stack that later receives the framed client list view from
            // LoadDocumentsListViewControls.
            this.slListView = new StackLayout { Orientation = StackOrientation.Horizontal };
            #endregion

            #region Инициализиране на бутони & entry & label
            this.lvClients = new DistributionPurchListView
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
            };

            // Quantity entry with a numeric keyboard; its text is bound two-way to MarkedQuantity
            // in LoadMainControls, and its Completed event goes through MarkQty.
            this.enMarkQty = new CustomEntry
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
                FontAttributes = FontAttributes.Bold,
            };

            // Scan entry that takes focus whenever FocusScanEntry runs, on appearance and whenever
            // the quantity entry loses focus.
            this.enScan = new ScanEntry();
            #endregion

            // Order matters: LoadMainControls reads vm.DistributionPurchLVCollection through
            // LoadDocumentsListViewControls, so the view model must be created first, and
            // LoadEvents attaches handlers to controls already placed in the layout.
            LoadViewModel();
            LoadMainControls();
            LoadEvents();
            LoadToolBarItems();
        }

        private void LoadToolBarItems()
        {
            this.tbAddCheckForPrint = new ToolbarItem
            {
                Text = "Принтиране на етикет",
                Order = ToolbarItemOrder.Secondary,
                Priority = 0,
                IsEnabled = true,
                IconImageSource = FAOperations.GetFontImageSource("\uF02F"),
            };
            // The command is bound by name, so it resolves to AddCheckForPrintCommand on the view
            // model that is the page's binding context.
            this.tbAddCheckForPrint.SetBinding(MenuItem.CommandProperty, new Binding("AddCheckForPrintCommand"));

            this.tbAddBarcode = new ToolbarItem
            {
                Text = "Добавяне на баркод",
                Order = ToolbarItemOrder.Secondary,
                Priority = 1,
                IsEnabled = true,
            };
            this.tbAddBarcode.SetBinding(MenuItem.CommandProperty, new Binding("InsertBarcodeCommand"));

            this.tbExit = new ToolbarItem
            {
                Text = "Изход",
                Order = ToolbarItemOrder.Secondary,
                Priority = 3,
                IsEnabled = true,
            };
            // Exit pushes a new login page onto the navigation stack instead of popping this page.
            this.tbExit.Clicked += async (sender, e) =>
            {
                await this.Navigation.PushAsync(new GoToLogin());
            };

            ToolbarItems.Add(tbAddCheckForPrint);
            ToolbarItems.Add(tbAddBarcode);
            ToolbarItems.Add(tbExit);
        }

        //Първо извикване
        protected override async void OnAppearing()
        {
            // Captures the version for this appearance before any await, so a later OnDisappearing
            // or OnAppearing can make it stale.
            var version = ++appearanceVersion;

            #region Проверка на артиукулрният код
            // Both awaits yield to the UI thread, so the page can be hidden before they finish.
            await this.vm.CheckOrderMultiple();
            #endregion
            #region Зареждане на изоброжение
            await this.vm.LoadImage();
            #endregion

            // The page was hidden (or shown again) while loading; subscriptions are not registered here.
            if (version != appearanceVersion)
            {
                base.OnAppearing();
                return;
            }
            #region SubsRegion
            // Each barcode string published under this message name goes straight to the view
            // model's scan handling; OnDisappearing removes this subscription, so scans are
            // handled only while the page is shown.
            MessagingCenter.Subscribe<object, string>(
            this, "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
            {
                #region Scan Operations - Shelf/NOR/Package/Chest/Item
                 await this.vm.ScannerBarcodeOperations(param);
                #endregion
            });
            // Although the message name mentions the mark-quantity entry, the handler moves focus
            // to the scan entry.
            MessagingCenter.Subscribe<object>(this, "MessagingCallback_EntryMarkQtySetFocus_PurchaseItemDetailedDirectPage", (obj) =>
            {
                this.FocusScanEntry();
            });
            #endregion
            // After subscribing, the scan entry gets focus so the first scan lands there.
            this.FocusScanEntry();

            base.OnAppearing();
        }
        //При напускане на страницата
        protected override void OnDisappearing()
        {
            // Makes any OnAppearing still awaiting stale. Example: appearing sets the counter to
            // 1, the page is hidden during LoadImage so the counter becomes 2, and the check 1 !=
            // 2 skips the subscriptions.
            appearanceVersion++;
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");

            MessagingCenter.Unsubscribe<object>(this, "MessagingCallback_EntryMarkQtySetFocus_PurchaseItemDetailedDirectPage");
            base.OnDisappearing();
        }

        protected void LoadViewModel()
        {
            // Assigns the view model to both the field and BindingContext, so code calls and
            // string bindings reach the same instance; it also gets Navigation for its own page
            // changes.
            this.BindingContext = this.vm = new PurchaseItemDetailedDirectPageViewModel(this.Navigation, this.documentForCheckType, this.documentHeader, this.documentLines, this.currentDocumentLine, this.itemShelfLocations, this.tmpShelfCode, this.distributionList);
        }
        //Инициализира главните контроли
        private void LoadMainControls()
        {
            #region Item info
            // Two columns in a 1:4 ratio and six auto rows: the image and item id share row 0, and
            // each later label takes its own row across both columns.
            Grid gridItemInfo = new Grid { RowSpacing = 1, Padding = new Thickness(8, 8), BackgroundColor = Color.White, VerticalOptions = LayoutOptions.StartAndExpand, ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(0.20d, GridUnitType.Star) },
                                                                                               new ColumnDefinition { Width = new GridLength(0.80d, GridUnitType.Star) }
                        },
            RowDefinitions = {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto }
                        }
            };
            // The corner radius comes from the application resource "mediumCornerRadius" and is
            // converted to int for the effect.
            RoundCornersEffect.SetCornerRadius(gridItemInfo, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));
            ImageCustom imageItem = new ImageCustom();
            // Binds the cached image source to the view model's ImageSource, which LoadImage fills
            // when the page appears.
            imageItem.SetBinding(CachedImage.SourceProperty, "ImageSource");
            Label lbItemIdInfo = new Label { FontAttributes = FontAttributes.Bold, TextTransform = TextTransform.Uppercase, FontSize = 20, TextColor = (Color)Application.Current.Resources["textColorPrimary"] };
            lbItemIdInfo.SetBinding(Label.TextProperty, "ItemId");
            Label lbDescriptionInfo = new Label { FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"] };
            lbDescriptionInfo.SetBinding(Label.TextProperty, "Description");
            // The optional labels start hidden and show only when their IsVisible* flag on the
            // view model is true, so empty fields take no row height.
            Label lbDescription2 = new Label { FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"], IsVisible = false };
            lbDescription2.SetBinding(Label.TextProperty, "Description2");
            lbDescription2.SetBinding(IsVisibleProperty, "IsVisibleDescription2");
            Label lbPartNo = new Label { FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"], IsVisible = false };
            lbPartNo.SetBinding(Label.TextProperty, "PartNo");
            lbPartNo.SetBinding(IsVisibleProperty, "IsVisiblePartNo");
            Label lbProducer = new Label { FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"], IsVisible = false };
            lbProducer.SetBinding(Label.TextProperty, "ProducerName");
            lbProducer.SetBinding(IsVisibleProperty, "IsVisibleProducerName");
            Label lbCatalogNo = new Label { FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"], IsVisible = false };
            lbCatalogNo.SetBinding(Label.TextProperty, "CatalogNo");
            lbCatalogNo.SetBinding(IsVisibleProperty, "IsVisibleCatalogNo");

            gridItemInfo.Children.Add(imageItem, 0, 0);
            gridItemInfo.Children.Add(lbItemIdInfo, 1, 0);
            gridItemInfo.Children.Add(lbDescriptionInfo, 0, 1);
            Grid.SetColumnSpan(lbDescriptionInfo, 2);
            gridItemInfo.Children.Add(lbDescription2, 0, 2);
            Grid.SetColumnSpan(lbDescription2, 2);
            gridItemInfo.Children.Add(lbPartNo, 0, 3);
            Grid.SetColumnSpan(lbPartNo, 2);
            gridItemInfo.Children.Add(lbProducer, 0, 4);
            Grid.SetColumnSpan(lbProducer, 2);
            gridItemInfo.Children.Add(lbCatalogNo, 0, 5);
            Grid.SetColumnSpan(lbCatalogNo, 2);
            #endregion

            #region Quantity
            // Four equal columns; each caption spans the first two and each value the last two, in
            // rows 0 and 1.
            Grid gridQty = new Grid { Padding = new Thickness(8, 8), BackgroundColor = Color.White, VerticalOptions = LayoutOptions.StartAndExpand, ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(0.25d, GridUnitType.Star) },
                                                                                               new ColumnDefinition { Width = new GridLength(0.25d, GridUnitType.Star) },
                                                                                               new ColumnDefinition { Width = new GridLength(0.25d, GridUnitType.Star) },
                                                                                               new ColumnDefinition { Width = new GridLength(0.25d, GridUnitType.Star) }
                        },
                RowDefinitions = {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto }
                        }
            };
            RoundCornersEffect.SetCornerRadius(gridQty, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));
            // The whole quantity block is shown or hidden by one view model flag.
            gridQty.SetBinding(IsVisibleProperty, "IsVisibleGridQuantities");
            Label lbQtyName = new Label { Text = "Необходим брой:", FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"] };
            Label lbDocQuantity = new Label { FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"] };
            lbDocQuantity.SetBinding(Label.TextProperty, "DocumentQuantityFormatted");
            Label lbCollectedQuantity = new Label { Text = "Маркирани:", FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"] };
            Label lbCollectedQty = new Label { FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"] };
            lbCollectedQty.SetBinding(Label.TextProperty, "CollectedQuantityFormatted");
            #endregion
            gridQty.Children.Add(lbQtyName, 0, 0);
            Grid.SetColumnSpan(lbQtyName, 2);
            gridQty.Children.Add(lbDocQuantity, 2, 0);
            Grid.SetColumnSpan(lbDocQuantity, 2);
            gridQty.Children.Add(lbCollectedQuantity, 0, 1);
            Grid.SetColumnSpan(lbCollectedQuantity, 2);
            gridQty.Children.Add(lbCollectedQty, 2, 1);
            Grid.SetColumnSpan(lbCollectedQty, 2);

            // Adds the client list view between the quantity block and the mark row; it reads the
            // view model's collection, so it must run after LoadViewModel.
            LoadDocumentsListViewControls();

            #region Mark Qty
            // Four equal columns: row 0 holds the package caption and its value across three
            // columns, and row 1 holds the quantity caption, the quantity entry, the
            // create-package button and the scan entry.
            Grid gridDocLineMarkQty = new Grid { Padding = new Thickness(8, 8), BackgroundColor = Color.White, VerticalOptions = LayoutOptions.StartAndExpand, ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(0.25d, GridUnitType.Star) },
                                                                                               new ColumnDefinition { Width = new GridLength(0.25d, GridUnitType.Star) },
                                                                                               new ColumnDefinition { Width = new GridLength(0.25d, GridUnitType.Star) },
                                                                                               new ColumnDefinition { Width = new GridLength(0.25d, GridUnitType.Star) }
                        },
                RowDefinitions = {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto }
                        }
            };
            RoundCornersEffect.SetCornerRadius(gridDocLineMarkQty, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));
            Label lblPackage = new Label { Text = "Пакет:", FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"] };
            Label lblPackageValue = new Label { FontSize = 17, FontAttributes = FontAttributes.Bold, TextColor = (Color)Application.Current.Resources["textColorPrimary"] };
            lblPackageValue.SetBinding(Label.TextProperty, "PackageValue");
            Label lblQty = new Label { Text = "Брой :", FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"], VerticalOptions = LayoutOptions.Center };
            // Only the caption's visibility is bound here; the entry's own visibility is not
            // bound.
            lblQty.SetBinding(IsVisibleProperty, "IsVisibleEntryMarkQty");
            // Two-way binding, so text typed or set in code also updates MarkedQuantity on the
            // view model.
            enMarkQty.SetBinding(Entry.TextProperty, new Binding("MarkedQuantity", BindingMode.TwoWay));

            Button btnSaveMarkQty = new Button
            {
                Text = PackagesResource.CreatePackageBtn,
                TextTransform = TextTransform.Uppercase,
                FontSize = 14,
                Padding = new Thickness { Top = 5, Left = 5, Right = 5, Bottom = 5 },
                BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                TextColor = Color.White,
                CornerRadius = 6,
                HeightRequest = 38
            };
            // The button runs the view model's CreatePackageCommand, which receives the quantity
            // through the MarkedQuantity binding.
            btnSaveMarkQty.SetBinding(Button.CommandProperty, "CreatePackageCommand");

            gridDocLineMarkQty.Children.Add(lblPackage, 0, 0);
            Grid.SetColumnSpan(lblPackage, 1);
            gridDocLineMarkQty.Children.Add(lblPackageValue, 1, 0);
            Grid.SetColumnSpan(lblPackageValue, 3);
            gridDocLineMarkQty.Children.Add(lblQty, 0, 1);
            gridDocLineMarkQty.Children.Add(enMarkQty, 1, 1);
            gridDocLineMarkQty.Children.Add(btnSaveMarkQty, 2, 1);
            Grid.SetColumnSpan(btnSaveMarkQty, 2);
            gridDocLineMarkQty.Children.Add(enScan, 3, 1);
            #endregion

            // The mark row sits in a nested stack with EndAndExpand, which pushes it to the bottom
            // of the page below the list.
            Content = new StackLayout
            {
                Margin = 5,
                Children =
                {
                    gridItemInfo,
                    gridQty,
                    slListView,
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        Children =
                        {
                            gridDocLineMarkQty
                        }
                    }
                }
            };
        }
        //Инициализира event-и
        private void LoadEvents()
        {
            // Completed fires when the user confirms the entry; the raw text is passed to MarkQty
            // for package-code detection.
            enMarkQty.Completed += async (sender, e) => await this.MarkQty((sender), enMarkQty);
            // Whenever the quantity entry loses focus, focus goes back to the scan entry.
            enMarkQty.Unfocused += async (sender, e) => this.FocusScanEntry();
        }

        /// <summary>
        /// Splits the entry text at the first '^'. Text starting with '^' is treated as a whole
        /// code: the entry is reset to vm.MarkedQuantity and the text is passed to scan handling.
        /// Otherwise, for "5^ABC" the index is 1, Remove(0, 1) gives the code "^ABC", Remove(1, 4)
        /// gives the quantity "5", the entry shows "5", and "^ABC" is passed on. Text without '^',
        /// or null text, does nothing.
        /// </summary>
        private async Task MarkQty<T>(object sender, T entry) where T : CustomEntry
        {
            // Reads the text from the event sender, which must be an Entry or the cast throws.
            var entryText = ((Entry)sender).Text;
            if (entryText != null && entryText.StartsWith("^"))
            {
                var quantity = vm.MarkedQuantity;
                // Setting the text also updates MarkedQuantity through the two-way binding before
                // the code is processed.
                enMarkQty.Text = quantity;
                await this.vm.ScannerBarcodeOperations(entryText);
            }
            else if (entryText != null && entryText.Contains("^"))
            {
                var index = entryText.IndexOf("^");
                var packageCode = entryText.Remove(0, index);
                var quantity = entryText.Remove(index, entryText.Length - index);
                
                // The digits before '^' become the entry text, and through the binding the view
                // model's MarkedQuantity, before ScannerBarcodeOperations runs.
                enMarkQty.Text= quantity;

                await this.vm.ScannerBarcodeOperations(packageCode);
            }
        }
        //Инициализира DocumentsListViewControls
        private void LoadDocumentsListViewControls()
        {
            // The list shows the view model's collection directly, so changes the view model makes
            // to it appear in the list.
            this.lvClients.ItemsSource = vm.DistributionPurchLVCollection;
            this.lvClients.ItemSelected += LvClients_ItemSelected;

            Frame frameListView = new Frame { Style = (Style)Application.Current.Resources["frameListViewStyle"], Content = this.lvClients };

            slListView.Children.Add(frameListView);
        }


        /// <summary>
        /// Copies the tapped row to the view model; a null selection, raised when the selection is
        /// cleared, is ignored, so SelectedClient keeps its last value.
        /// </summary>
        private void LvClients_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Direct cast: any selected item that is not a DistributionPurchLVModel throws here.
            var selectedClientArrowBtn = (DistributionPurchLVModel)e.SelectedItem;

            if (selectedClientArrowBtn == null)
            {
                return;
            }

            vm.SelectedClient = selectedClientArrowBtn;
        }

        /// <summary>
        /// Focus is posted to the main thread and applied 100 ms later, so calls from messaging
        /// callbacks or the Unfocused handler set focus on the UI thread, after the event that
        /// triggered them.
        /// </summary>
        private void  FocusScanEntry() =>   
        Device.BeginInvokeOnMainThread(async () =>
        {
            await Task.Delay(100);
            this.enScan.Focus();
            
        });


    }
}

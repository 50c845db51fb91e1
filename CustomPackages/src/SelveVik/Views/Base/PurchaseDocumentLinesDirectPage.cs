/*
 * Builds a Xamarin.Forms page that lists the lines of one purchase document, with a code search
 * bar, a package label, a paged list of lines and a message panel. The constructor stores the
 * document and check-type arguments, empties the shared CheckedItems list, creates the view model
 * and then builds controls, bindings and toolbar items. All text, visibility and commands are
 * bound by property name to PurchaseDocumentLinesDirectPageViewModel. While the page is on screen,
 * barcode scanner messages go to vm.ScannerBarcodeOperations, and row taps go to
 * vm.OpenItemDetails. When the list scrolls to its last loaded row, vm.UpdatePageCollection loads
 * the next page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CustomPackages;
using CustomPackages.ViewModels.Purchase;
using Xamarin.Forms;
using SelveVik.CustomControls.Effects;
using SelveVik.Views.Base;
using SelveVik.Models.Documents;
using SelveVik.Models;
using SelveVik.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.UserInterface.ListViews;
using SelveVik.Services.Models.Documents;

namespace SelveVik.Views.Base
{
    public class PurchaseDocumentLinesDirectPage : BaseContentPage
    {
        /// <summary>
        /// Its text is bound to SearchText, and the search command receives the bar's own current
        /// text as its parameter.
        /// </summary>
        readonly SearchBar _sbSearchBar;

        protected StackLayout _slButtons;

        protected StackLayout _slListView;

        protected StackLayout _slGrid;

        ToolbarItem tbExit;
        ToolbarItem tbReference;
        ToolbarItem tbEndingWithDifferences;
        ToolbarItem tbOpenClientsPackage;

        Label lblShelfCart;
        Label lblPackage;

        DocumentLinesListView _lvDocumentLines;

        protected PurchaseDocumentLinesDirectPageViewModel vm;

        protected Document documentHeader;
        protected DocumentForCheckTypes documentForCheckType;
        protected DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType;

        protected string currentShelfCodeCollection;

        public PurchaseDocumentLinesDirectPage(DocumentForCheckTypes documentForCheckType, DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType, string currentShelfCodeCollection, Document documentHeader)
        {
            _sbSearchBar = new SearchBar { Placeholder = "Търсене по код", BackgroundColor = (Color)Application.Current.Resources["BackgroundColorPrimary"] };

            _slButtons = new StackLayout { Orientation = StackOrientation.Horizontal };

            // Starts hidden; LoadDocumentsListViewControls later binds its visibility to
            // IsVisibleSlListView.
            _slListView = new StackLayout { IsVisible = false, Orientation = StackOrientation.Horizontal };

            // Starts hidden; LoadLinesFinishedMessage later binds its visibility to
            // IsVisibleGridLinesFinished, so the view model decides whether the list or the
            // message shows.
            _slGrid = new StackLayout { IsVisible = false, Orientation = StackOrientation.Horizontal };

            lblShelfCart = new Label { FontAttributes = FontAttributes.Bold, TextTransform = TextTransform.Uppercase, FontSize = 14, TextColor = (Color)Application.Current.Resources["textColorPrimary"] };
            lblPackage = new Label { FontAttributes = FontAttributes.Bold, TextTransform = TextTransform.Uppercase, FontSize = 14, TextColor = (Color)Application.Current.Resources["colorAccentLightBlue"], HorizontalOptions = LayoutOptions.End };

            _lvDocumentLines = new DocumentLinesListView();

            this.documentHeader = documentHeader;
            this.documentForCheckType = documentForCheckType;
            this.documentForCheckSendReceiveType = documentForCheckSendReceiveType;
            this.currentShelfCodeCollection = currentShelfCodeCollection;

            // Replaces the static list with a new empty one on every construction, so entries
            // added while an earlier instance of this page was open are not in it.
            VelvaLixData.LocalData.CheckedItems = new List<Services.Models.Custom.VelvaLix.DocumentLineItem>();

            // Must run before LoadMainControls, because LoadDocumentsListViewControls reads
            // vm.DocumentLinesCollection; in the other order vm is still null and that read
            // throws.
            LoadViewModel();

            LoadMainControls();

            // The bindings set here resolve against the BindingContext that LoadViewModel
            // assigned.
            LoadEvents();

            LoadToolBarItems();

            Title = documentHeader.DocumentNo;
        }

        protected override async void OnAppearing()
        {
            // Scanner codes arrive through MessagingCenter under this key. The subscription is
            // removed in OnDisappearing, so repeated appearances do not stack handlers and a
            // hidden page does not react to scans.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
            {
                await vm.ScannerBarcodeOperations(param);
            });

            // The line collection is rebuilt on every appearance, including when the user comes
            // back from an item details page.
            await vm.CreatePageCollection();

            // Text is bound two-way to SearchText, so clearing it here after the reload also
            // clears the view model's filter text.
            _sbSearchBar.Text = null;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");

            base.OnDisappearing();
        }

        /// <summary>
        /// Virtual so a derived page can build another view model; an override must still set vm,
        /// because the list, paging and scanner handlers all use it.
        /// </summary>
        protected virtual void LoadViewModel()
        {
            BindingContext = vm = new PurchaseDocumentLinesDirectPageViewModel(Navigation, documentForCheckType, documentForCheckSendReceiveType, currentShelfCodeCollection, documentHeader);
        }

        void LoadMainControls()
        {
            LoadDocumentsListViewControls();

            LoadLinesFinishedMessage();


            var mainContent = new StackLayout
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"]
            };

            mainContent.Children.Add(_sbSearchBar);
            mainContent.Children.Add(lblPackage);
            mainContent.Children.Add(_slListView);
            mainContent.Children.Add(_slGrid);


            Content = mainContent;
        }

        protected virtual void LoadEvents()
        {
            _sbSearchBar.SetBinding(SearchBar.TextProperty, "SearchText");
            _sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, "SearchCommand");
            // The parameter binding uses the search bar itself as its source, so SearchCommand
            // always receives the text currently typed.
            _sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding { Source = _sbSearchBar, Path = "Text" });

            lblShelfCart.SetBinding(Label.TextProperty, "ShelfCartText");

            lblPackage.SetBinding(Label.TextProperty, "PackageText");
            lblPackage.SetBinding(Label.IsVisibleProperty, "IsVisiblePackageLabel");
        }

        void LoadToolBarItems()
        {
            tbReference = new ToolbarItem { Text = "Справка", Order = ToolbarItemOrder.Secondary, Priority = 1, IsEnabled = true };
            tbReference.SetBinding(MenuItem.CommandProperty, "OpenReferenceCommand");
            ToolbarItems.Add(tbReference);

            // No fixed text; the label comes from EndingWithDifferenceText, so the view model can
            // change it.
            tbEndingWithDifferences = new ToolbarItem { Order = ToolbarItemOrder.Secondary, Priority = 3, IsEnabled = true };
            tbEndingWithDifferences.SetBinding(MenuItem.TextProperty, "EndingWithDifferenceText");
            tbEndingWithDifferences.SetBinding(MenuItem.CommandProperty, "EndingWithDifferenceCommand");
            ToolbarItems.Add(tbEndingWithDifferences);

            tbOpenClientsPackage = new ToolbarItem { Text = "Клиенти", Order = ToolbarItemOrder.Secondary, Priority = 5, IsEnabled = true };
            tbOpenClientsPackage.SetBinding(MenuItem.CommandProperty, "OpenClientsPageCommand");
            ToolbarItems.Add(tbOpenClientsPackage);

            // Unlike the other items this has no command binding; the Clicked handler below awaits
            // ReturnToLoginPage instead.
            tbExit = new ToolbarItem { Text = "Изход", Order = ToolbarItemOrder.Secondary, Priority = 5, IsEnabled = true};
            ToolbarItems.Add(tbExit);
            tbExit.Clicked += async (sender, e) => await ReturnToLoginPage();
        }


        /// <summary>
        /// Builds a one-cell white grid with rounded corners holding a fixed message. The grid is
        /// placed inside _slGrid, and _slGrid's visibility follows IsVisibleGridLinesFinished.
        /// </summary>
        void LoadLinesFinishedMessage()
        {
            var contentFrameFrom = new Grid
            {
                Padding = new Thickness(5, 5),
                BackgroundColor = Color.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            RoundCornersEffect.SetCornerRadius(contentFrameFrom, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            var lbl2 = new Label
            {
                Text = "Всички редове в документа са маркирани.",
                FontSize = 15,
                TextColor = Color.FromHex("#898e91"),
                HorizontalOptions = LayoutOptions.Start
            };

            contentFrameFrom.Children.Add(lbl2, left: 0, top: 0);

            _slGrid.SetBinding(StackLayout.IsVisibleProperty, "IsVisibleGridLinesFinished");

            _slGrid.Children.Add(contentFrameFrom);

        }

        /// <summary>
        /// Virtual so a derived page can supply different list controls. ItemsSource is the view
        /// model's collection itself, so pages added to it appear without resetting the source.
        /// </summary>
        protected virtual void LoadDocumentsListViewControls()
        {
            _lvDocumentLines.ItemsSource = vm.DocumentLinesCollection;
            _lvDocumentLines.ItemTapped += LvDocumentLines_ItemTapped;
            // Loads more rows as the user scrolls. With 20 rows loaded, only the appearance of the
            // row at index 19 passes both checks, and the next page is then fetched only while
            // vm.loadMorePages is true.
            _lvDocumentLines.ItemAppearing += async (sender, e) =>
            {
                var collection = _lvDocumentLines.ItemsSource as IList;
                // A source that is not an IList, or is empty, stops the check here.
                if (collection == null || collection.Count == 0)
                    return;

                // Compares object references, so only the very instance that is the current last
                // element counts as the end of the list.
                if (e.Item != collection[collection.Count - 1])
                    return;

                if (vm.loadMorePages)
                    await vm.UpdatePageCollection();
            };

            var frame = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = _lvDocumentLines
            };

            _slListView.Children.Add(frame);
            _slListView.SetBinding(StackLayout.IsVisibleProperty, "IsVisibleSlListView");

        }

        /// <summary>
        /// Taps on anything that is not a DocumentLineModel are ignored. Otherwise the selection
        /// highlight is cleared before the view model opens the details for the tapped line.
        /// </summary>
        private async void LvDocumentLines_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as DocumentLineModel;

            if (item == null)
                return;

            _lvDocumentLines.SelectedItem = null;

            await vm.OpenItemDetails(item);


        }
    }
}

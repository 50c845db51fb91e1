/*
 * Shows a paged, searchable list of outgoing documents and switches it among sales, collections
 * and transfers with three tab-like buttons, each carrying a count badge bound to the view model.
 * The page fills the hook methods of BaseDocumentListPage: LoadViewModel creates the view model,
 * and LoadButtonsControls, LoadDocumentsListViewControls and LoadEvents then bind to it, so vm
 * must exist before they run. While the page is visible, it listens on MessagingCenter for a code
 * string, which it hands to the view model's SearchOperations, and for requests to show a given
 * document kind. Each switch restyles the buttons, sets the kind on the view model, clears the
 * search text and reloads the collection.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Xamarin.Forms;

using SelveVik.ViewModels.DocumentPage.SalePage;
using SelveVik.Models.Documents.Sale;
using SelveVik.Views.Base;
using SelveVik.UserInterface.ListViews;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.UserInterface;
using SelveVik.Models.Documents.Enums;

namespace SelveVik.Views.Documents.Sale
{
    public class SaleDocumentListPage : BaseDocumentListPage
    {
        /// <summary>
        /// Starts with the active style because the view model is created with the Sale kind; the
        /// load methods below move the active style among the three buttons.
        /// </summary>
        private Button _btnSales = new Button
        {
            Text = SelveVik.Resources.Resx.DocumentResources.Sales,
            Style = (Style)Application.Current.Resources["btnMenuPrimaryActive"],
        };
        private Button _btnCollection = new Button
        {
            Text = SelveVik.Resources.Resx.DocumentResources.Collection,
            Style = (Style)Application.Current.Resources["btnMenuPrimary"],
        };
        private Button _btnTransferSend = new Button
        {
            Text = SelveVik.Resources.Resx.DocumentResources.Transfers,
            Style = (Style)Application.Current.Resources["btnMenuPrimary"],
        };
        

        private DocumentsListView lvDocuments = new DocumentsListView()
        {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Start,
        };

        protected SaleDocumentListPageViewModel vm;

        public SaleDocumentListPage() : base()
        {
        }

        /// <summary>
        /// The subscriptions are made on every appearance and dropped in OnDisappearing, so
        /// messages reach this page only while it is shown; base.OnAppearing runs only after the
        /// initial load has been awaited.
        /// </summary>
        protected override async void OnAppearing()
        {
            MessagingCenter.Subscribe<object, string>(this,
                "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
                {
                    await vm.SearchOperations(param);
                });

            MessagingCenter.Subscribe<object, DocumentForCheckTypes>(this,
                "MessagingCallback_UpdateDocument_SaleDocumentListPage", async (obj, param) =>
                {
                    // Maps the requested kind to its load method; any kind not listed here is
                    // ignored.
                    switch (param)
                    {
                        case DocumentForCheckTypes.Sale:
                            {
                                await LoadSale();
                                break;
                            }
                        case DocumentForCheckTypes.TransferSend:
                            {
                                await LoadTransferSend();
                                break;
                            }
                        case DocumentForCheckTypes.Collection:
                            {
                                await LoadCollection();
                                break;
                            }
                    }
                });

            // Clearing the search bar afterwards also clears the view model's SearchText through
            // the two-way binding made in LoadEvents.
            await vm.GetDocumentsForCheckSetCountAndLoadDocument();
            this._sbSearchBar.Text = null;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // The keys and type arguments must match the Subscribe calls in OnAppearing for the
            // handlers to be removed.
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");
            MessagingCenter.Unsubscribe<object, DocumentForCheckTypes>(this, "MessagingCallback_UpdateDocument_SaleDocumentListPage");

            base.OnDisappearing();
        }

        protected override void LoadViewModel()
        {
            this.BindingContext = vm = new SaleDocumentListPageViewModel(this.Navigation, DocumentForCheckTypes.Sale, DocumentForCheckSendReceiveTypes.Send);
        }

        protected override void LoadButtonsControls()
        {
            // Each tab is a grid holding the button and its badge in the same cell, so the badge
            // is drawn over the button.
            var gridSales = new GridButtonWithBadgeCustom();
            var badgeSales = new BadgeInButtonCustom();
            badgeSales.SetBinding(BadgeInButtonCustom.TextProperty, nameof(SaleDocumentListPageViewModel.SaleCountText));
            gridSales.Children.Add(_btnSales, 0, 0);
            gridSales.Children.Add(badgeSales, 0, 0);
            slButtons.Children.Add(gridSales);

            var gridCollection = new GridButtonWithBadgeCustom();
            var badgeCollection = new BadgeInButtonCustom();
            badgeCollection.SetBinding(BadgeInButtonCustom.TextProperty, nameof(SaleDocumentListPageViewModel.CollectionCountText));
            gridCollection.Children.Add(_btnCollection, 0, 0);
            gridCollection.Children.Add(badgeCollection, 0, 0);
            // Hides the whole collection tab, badge included, when IsVisibleCollection is false;
            // LoadEvents also binds the button itself to that property.
            gridCollection.SetBinding(GridButtonWithBadgeCustom.IsVisibleProperty, nameof(SaleDocumentListPageViewModel.IsVisibleCollection));
            slButtons.Children.Add(gridCollection);

            var gridTransfer = new GridButtonWithBadgeCustom();
            var badgeTransfer = new BadgeInButtonCustom();
            badgeTransfer.SetBinding(BadgeInButtonCustom.TextProperty, nameof(SaleDocumentListPageViewModel.TransferCountText));
            gridTransfer.Children.Add(_btnTransferSend, 0, 0);
            gridTransfer.Children.Add(badgeTransfer, 0, 0);
            slButtons.Children.Add(gridTransfer);
        }

        protected override void LoadDocumentsListViewControls()
        {

            lvDocuments.ItemsSource = vm.DocumentsCollection;
            lvDocuments.ItemTapped += LvDocument_ItemTapped;
            // Loads the next page when the last item scrolls into view and vm.loadMorePages is
            // true, and passes the current search text so the new page keeps the same filter. For
            // example, with 20 items loaded, only the item at index 19 triggers a load.
            lvDocuments.ItemAppearing += async (sender, e) =>
            {
                //hit bottom!
                if (!(lvDocuments.ItemsSource is IList collection) || collection.Count == 0)
                    return;

                if (e.Item != collection[collection.Count - 1])
                    return;
                
                if (vm.loadMorePages)
                {
                    await vm.UpdateDocumentsCollectionOnScroll(this._sbSearchBar.Text);
                }
            };

            var listViewFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = lvDocuments
            };

            slListView.Children.Add(listViewFrame);
        }

        protected override void LoadEvents()
        {
            // Two-way, so the load methods can reset the view model's search text by clearing the
            // bar from code.
            this._sbSearchBar.SetBinding(SearchBar.TextProperty, nameof(SaleDocumentListPageViewModel.SearchText), BindingMode.TwoWay);
            this._sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, nameof(SaleDocumentListPageViewModel.SearchCommand));
            // The search command receives the search bar's own current text.
            this._sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding { Source = this._sbSearchBar, Path = "Text" });


            this._btnSales.Clicked += async (sender, e) =>
            {
                await LoadSale();
            };
            this._btnCollection.Clicked += async (sender, e) =>
            {
                await LoadCollection();
            };
            this._btnCollection.SetBinding(Button.IsVisibleProperty, nameof(SaleDocumentListPageViewModel.IsVisibleCollection));
            this._btnTransferSend.Clicked += async (sender, e) =>
            {
                await LoadTransferSend();
            };
        }

        /// <summary>
        /// Sets the kind before reloading so the reload fetches transfers, and clears the search
        /// text so the old filter does not carry over.
        /// </summary>
        private async Task LoadTransferSend()
        {
            this._btnSales.Style = (Style)Application.Current.Resources["btnMenuPrimary"];
            this._btnCollection.Style = (Style)Application.Current.Resources["btnMenuPrimary"];
            this._btnTransferSend.Style = (Style)Application.Current.Resources["btnMenuPrimaryActive"];

            vm.SetDocumentForCheckType(DocumentForCheckTypes.TransferSend);
            this._sbSearchBar.Text = string.Empty;
            await vm.UpdateDocumentsCollection();
        }
        private async Task LoadCollection()
        {
            this._btnSales.Style = (Style)Application.Current.Resources["btnMenuPrimary"];
            this._btnCollection.Style = (Style)Application.Current.Resources["btnMenuPrimaryActive"];
            this._btnTransferSend.Style = (Style)Application.Current.Resources["btnMenuPrimary"];

            vm.SetDocumentForCheckType(DocumentForCheckTypes.Collection);
            this._sbSearchBar.Text = string.Empty;
            await vm.UpdateDocumentsCollection();
        }
        private async Task LoadSale()
        {
            this._btnSales.Style = (Style)Application.Current.Resources["btnMenuPrimaryActive"];
            this._btnCollection.Style = (Style)Application.Current.Resources["btnMenuPrimary"];
            this._btnTransferSend.Style = (Style)Application.Current.Resources["btnMenuPrimary"];

            vm.SetDocumentForCheckType(DocumentForCheckTypes.Sale);
            this._sbSearchBar.Text = string.Empty;
            await vm.UpdateDocumentsCollection();
        }

        /// <summary>
        /// Ignores taps on anything that is not a DocumentModel, and clears the selection so the
        /// row does not stay highlighted before the view model opens the document.
        /// </summary>
        private async void LvDocument_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!(e.Item is DocumentModel documentData))
                return;

            lvDocuments.SelectedItem = null;
            await vm.OpenDocumentLine(documentData);
        }
    }
}

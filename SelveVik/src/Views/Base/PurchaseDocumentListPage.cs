/*
 * Shows purchase documents in a Xamarin.Forms page with two tabs, incoming purchases and received
 * transfers, and a count badge on each tab button. When the page appears, it subscribes to barcode
 * scans and to a document-update message, then has the view model refresh the counts and load the
 * documents. When it disappears, it removes both subscriptions. The base class hooks create the
 * view model, the buttons, the list and the search bindings. Switching tabs restyles the buttons,
 * changes the document type in the view model, clears the search and reloads the list, and
 * scrolling to the last row fetches the next page.
 */
using SelveVik.Models.Documents.Sale;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.UserInterface;
using SelveVik.UserInterface.ListViews;
using SelveVik.ViewModels.DocumentPage;
using System;
using System.Collections;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.Views.Base
{
    public class PurchaseDocumentListPage : BaseDocumentListPage
    {
        #region -- Protected attributes --
        /// <summary>
        /// Assigned in LoadViewModel and read by every handler and by the list hook, so it must be
        /// set before those run.
        /// </summary>
        protected ViewModels.DocumentPage.SalePage.PurchaseDocumentListPageViewModel vm;
        #endregion


        #region -- Private attributes --
        /// <summary>
        /// Starts with the active style to match the Incoming type that LoadViewModel passes to the
        /// view model.
        /// </summary>
        Button _btnPurchase = new Button { Text = DocumentResources.Purchases, Style = (Style)Application.Current.Resources["btnMenuPrimaryActive"] };
        Button _btnTransferReceive = new Button { Text = DocumentResources.Transfers, Style = (Style)Application.Current.Resources["btnMenuPrimary"] };

        DocumentsListView lvDocuments = new DocumentsListView
        {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Start
        };
        #endregion

        #region -- Overrides --
        protected override async void OnAppearing()
        {
            #region - barcode scanner -
            // Subscribed with this page as the subscriber and removed in OnDisappearing, so scans
            // only reach the view model while the page is visible.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (sender, param) =>
            {
                await vm.ScannerBarcodeOperations(param);
            });
            #endregion - barcode scanner -

            #region - UpdateDocument_PurchaseDocumentListPage callback -
            // The payload picks which tab to reload; values other than Incoming and TransferRecive
            // fall through the switch and do nothing.
            MessagingCenter.Subscribe<object, DocumentForCheckTypes>(this, "MessagingCallback_UpdateDocument_PurchaseDocumentListPage", async (sender, param) =>
            {
                switch (param)
                {
                    case DocumentForCheckTypes.Incoming:
                        await LoadPurchase();
                        break;

                    case DocumentForCheckTypes.TransferRecive:
                        await LoadTransferRecive();
                        break;
                }
            });
            #endregion - UpdateDocument_PurchaseDocumentListPage callback -

            // Runs on every appearance and is awaited before base.OnAppearing, so the base logic
            // runs after the counts and documents have been reloaded.
            await vm.GetDocumentsForCheckSetCountAndLoadDocument();

            _sbSearchBar.Text = null;


            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");
            MessagingCenter.Unsubscribe<object, DocumentForCheckTypes>(this, "MessagingCallback_UpdateDocument_PurchaseDocumentListPage");

            base.OnDisappearing();
        }

        protected override void LoadViewModel()
        {
            BindingContext = vm = new ViewModels.DocumentPage.SalePage.PurchaseDocumentListPageViewModel(Navigation, DocumentForCheckTypes.Incoming, Models.Documents.Enums.DocumentForCheckSendReceiveTypes.Receive);
        }

        protected override void LoadButtonsControls()
        {
            var gridButton = new GridButtonWithBadgeCustom();

            var badge = new BadgeInButtonCustom();
            // Bound by name to PurchaseCountText on the binding context, which LoadViewModel sets
            // to the view model.
            badge.SetBinding(CustomControls.BadgeView.TextProperty, "PurchaseCountText");

            // The button and the badge share cell (0,0), so the badge is drawn over the button.
            gridButton.Children.Add(_btnPurchase, 0, 0);
            gridButton.Children.Add(badge, 0, 0);
            slButtons.Children.Add(gridButton);


            var gridButtonTransferReceive = new GridButtonWithBadgeCustom();

            var badgeTransferReceive = new BadgeInButtonCustom();
            badgeTransferReceive.SetBinding(CustomControls.BadgeView.TextProperty, "TransferCountText");

            gridButtonTransferReceive.Children.Add(_btnTransferReceive, 0, 0);
            gridButtonTransferReceive.Children.Add(badgeTransferReceive, 0, 0);
            slButtons.Children.Add(gridButtonTransferReceive);
        }


        protected override void LoadDocumentsListViewControls()
        {
            lvDocuments.ItemsSource = vm.DocumentsCollection;
            lvDocuments.ItemTapped += LvDocument_ItemTapped;

            // Paging on scroll: with 20 rows loaded, only the row at index 19 passes the check,
            // and loadMorePages decides whether a fetch happens. The current search text is passed
            // so the next page keeps the same filter.
            lvDocuments.ItemAppearing += async (sender, e) =>
            {
                if (!(lvDocuments.ItemsSource is IList collection) ||
                    collection.Count == 0)
                    return;

                if (e.Item != collection[collection.Count - 1])
                    return;

                if (vm.loadMorePages)
                    await vm.UpdateDocumentsCollectionOnScroll(_sbSearchBar.Text);
            };

            var frame = new Frame { Style = (Style)Application.Current.Resources["frameListViewStyle"] };
            frame.Content = lvDocuments;
            slListView.Children.Add(frame);
        }

        protected override void LoadEvents()
        {
            // The two-way binding keeps the view model's SearchText in step with the box, and the
            // command parameter is read from the bar's own Text.
            _sbSearchBar.SetBinding(SearchBar.TextProperty, "SearchText", BindingMode.TwoWay);
            _sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, "SearchCommand", BindingMode.Default);
            _sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding { Source = _sbSearchBar, Path = "Text" });


            _btnPurchase.Clicked += async (sender, e) => { await LoadPurchase(); };
            _btnTransferReceive.Clicked += async (sender, e) => { await LoadTransferRecive(); };
        }
        #endregion


        #region -- Private helpers --
        private async Task LoadPurchase()
        {
            _btnPurchase.Style = (Style)Application.Current.Resources["btnMenuPrimaryActive"];
            _btnTransferReceive.Style = (Style)Application.Current.Resources["btnMenuPrimary"];


            // The type is changed before the reload so that UpdateDocumentsCollection works on the
            // newly chosen tab.
            vm.ChangeDocumentForCheckType(DocumentForCheckTypes.Incoming);

            // Through the two-way binding, clearing the box also clears SearchText; the reload
            // itself receives null instead of this text.
            _sbSearchBar.Text = string.Empty;
            await vm.UpdateDocumentsCollection(null);
        }

        private async Task LoadTransferRecive()
        {
            _btnPurchase.Style = (Style)Application.Current.Resources["btnMenuPrimary"];
            _btnTransferReceive.Style = (Style)Application.Current.Resources["btnMenuPrimaryActive"];

            vm.ChangeDocumentForCheckType(DocumentForCheckTypes.TransferRecive);

            _sbSearchBar.Text = string.Empty;
            await vm.UpdateDocumentsCollection(null);
        }

        private async void LvDocument_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on items that are not DocumentModel are ignored.
            if (!(e.Item is DocumentModel item))
                return;

            // Clearing the selection removes the row highlight and lets the same row be tapped
            // again.
            lvDocuments.SelectedItem = null;

            await vm.OpenDocumentLine(item);
        }
        #endregion
    }
}

/*
 * Shows a searchable, paged list of purchase documents and opens the one the user taps. The view
 * model is created for the Purchase type with no send/receive type. While the page is visible,
 * barcode scanner codes arriving through MessagingCenter are passed to
 * vm.ScannerBarcodeOperations. The search bar is two-way bound to vm.SearchText, and its search
 * command receives the bar's own text. When the last loaded row appears, the next page is fetched
 * with the current search text. A toolbar exit item returns to the login page.
 */
using System;
using CustomPackages.ViewModels;
using CustomPackages.ViewModels.Purchase;
using SelveVik.Models.Documents.Sale;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.UserInterface.ListViews;
using SelveVik.Views.Base;
using Xamarin.Forms;

namespace CustomPackages.Views.Purchase
{
    public class PurchaseDocumentListDirectPage : BaseContentPage
    {
        protected SearchBar sbSearchBar = new SearchBar()
        { Placeholder = SelveVik.Resources.Resx.SharedResources.SearchByDocumentNumber, BackgroundColor = (Color)Application.Current.Resources["BackgroundColorPrimary"] };
        protected StackLayout slListView = new StackLayout()
        { Orientation = StackOrientation.Horizontal };
        private DocumentsListView lvDocuments = new DocumentsListView()
        { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };

        ToolbarItem tbExit;

        protected PurchaseDocumentListDirectPageViewModel vm;

        public PurchaseDocumentListDirectPage(string pageTitle)
        {
            Title = pageTitle;

            LoadViewModel();
            LoadMainControls();
            LoadEvents();

            LoadToolBarItems();
        }

        protected async override void OnAppearing()
        {
            // Keyed by this page and the exact message name, so a sender must publish with
            // object/string types and the same name to reach the view model.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
            {
                await vm.ScannerBarcodeOperations(param);
            });

            // The collection is reloaded with no filter, then the search text is cleared. The text
            // is two-way bound, so this also sets vm.SearchText to null, keeping the bar
            // consistent with the unfiltered list.
            await vm.UpdatePageCollection(null);
            sbSearchBar.Text = null;

            base.OnAppearing();
        }

        private void LoadToolBarItems()
        {
            // Secondary order puts Exit in the overflow menu rather than on the bar.
            tbExit = new ToolbarItem
            {
                Text = "Изход",
                Order = ToolbarItemOrder.Secondary,
                Priority = 1,
                IsEnabled = true
            };
            ToolbarItems.Add(tbExit);

            tbExit.Clicked += async (sender, e) =>
            {
                await ReturnToLoginPage();
            };
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing when the page is hidden stops scanner codes from reaching this view
            // model while another page is on top.
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");
            base.OnDisappearing();
        }

        void LoadMainControls()
        {
            LoadDocumentsListViewControls();

            Content = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                Children = {
                    sbSearchBar, slListView
                }
            };
        }

        void LoadViewModel()
        {
            BindingContext = vm = new PurchaseDocumentListDirectPageViewModel(Navigation, DocumentForCheckTypes.Purchase,
                SelveVik.Models.Documents.Enums.DocumentForCheckSendReceiveTypes.NoType);
        }

        #region ListViews
        private void LoadDocumentsListViewControls()
        {
            lvDocuments.ItemsSource = vm.DocumentsCollection;
            lvDocuments.ItemTapped += LvDocument_ItemTapped;
            // Scrolling to the end loads more rows: each appearing row is checked against the last
            // item of the current source.
            lvDocuments.ItemAppearing += async (sender, e) =>
            {
                // The source is null when it is not an IList, and then no paging happens.
                var d = lvDocuments.ItemsSource as System.Collections.IList;

                if (d == null || d.Count == 0)
                    return;

                // Reference check against the final element: with 20 loaded rows, only the row at
                // index 19 triggers a load.
                if (e.Item == d[d.Count - 1])
                {
                    if (vm.loadMorePages)
                    {
                        // The next page uses the search bar's current text, so paging continues
                        // within the active filter.
                        await vm.UpdateDocumentsCollectionOnScroll(sbSearchBar.Text);
                    }
                }
            };

            Frame lvDocumentFrame = new Frame { Style = (Style)Application.Current.Resources["frameListViewStyle"] };
            lvDocumentFrame.Content = lvDocuments;

            slListView.Children.Add(lvDocumentFrame);
        }

        void LoadEvents()
        {
            sbSearchBar.SetBinding(SearchBar.TextProperty, nameof(vm.SearchText), BindingMode.TwoWay);
            sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, nameof(vm.SearchCommand));
            // The parameter's Source is the search bar itself, so the command receives the text as
            // typed at that moment.
            sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding { Source = sbSearchBar, Path = "Text" });
        }


        private async void LvDocument_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            DocumentModel doc = e.Item as DocumentModel;
            if (doc == null)
            {
                return;
            }

            // Clearing the selection stops the tapped row from staying highlighted after returning
            // to this page.
            lvDocuments.SelectedItem = null;
            await vm.OpenDocumentLine(doc);
        }
        #endregion
    }
}

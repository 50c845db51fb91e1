/*
 * Lists the revision headers of one revision type in a searchable, paged list, titled by whether
 * the type is Article or shelf-based. Each appearance subscribes to scanner messages, which feed
 * the view model's SearchOperations, and reloads the collection. Scrolling to the last row fetches
 * the next page for the current search text, and tapping a header asks the view model to open its
 * lines.
 */
using SelveVik.Models.Revision;
using SelveVik.Services.Models.Revisions.Enums;
using SelveVik.UserInterface.ListViews;
using SelveVik.ViewModels.DocumentPage.SalePage;

using System;

using Xamarin.Forms;

namespace SelveVik.Views.Base
{
    public class RevisionDocumentListPage : BaseDocumentListPage
    {
        RevisionDocumentListPageViewModel vm;

        RevisionsListView lvRevisions = new RevisionsListView()
        {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Start
        };

        public RevisionDocumentListPage(RevisionTypes revisionType)
        {
            // Any type other than Article gets the shelf title.
            if (revisionType == RevisionTypes.Article)
            {
                Title = "Ревизия по артикул";
            }
            else
            {
                Title = "Ревизия по рафт";
            }
            // Requires LoadViewModel to have set vm before this constructor body runs; otherwise
            // this line would throw.
            vm.revisionType = revisionType;
        }

        protected override async void OnAppearing()
        {

            // Paired with the Unsubscribe in OnDisappearing, so each scan is handled once while
            // the page is visible.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
            {
                await vm.SearchOperations(param);
            });

            await vm.UpdatePageCollection();

            // Because the text binding is TwoWay, clearing the bar also clears the view model's
            // SearchText.
            _sbSearchBar.Text = null;

            base.OnAppearing();
        }


        protected override void OnDisappearing()
        {

            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");

            base.OnDisappearing();
        }

        protected override void LoadViewModel()
        {
            BindingContext = vm = new RevisionDocumentListPageViewModel(Navigation);
        }

        /// <summary>
        /// Left empty, so this page adds no buttons.
        /// </summary>
        protected override void LoadButtonsControls() { }

        protected override void LoadDocumentsListViewControls()
        {
            lvRevisions.ItemsSource = vm.RevisionsCollection;
            lvRevisions.ItemTapped += LvRevision_ItemTapped;
            lvRevisions.ItemAppearing += async (sender, e) =>
            {
                if (!(lvRevisions.ItemsSource is System.Collections.IList collection) || collection.Count == 0)
                {
                    return;
                }

                //hit bottom!
                if (e.Item != collection[collection.Count - 1])
                {
                    return;
                }

                // Passing the current search text keeps the next page within the same filtered
                // query. As on the lines page, this runs only for the last row, compared by
                // reference.
                if (vm.loadMorePages)
                {
                    await vm.UpdatePageCollectionOnScroll(_sbSearchBar.Text);
                }
            };

            Frame frame = new Frame() { Style = (Style)Application.Current.Resources["frameListViewStyle"] };
            frame.Content = lvRevisions;

            slListView.Children.Add(frame);
        }
        protected override void LoadEvents()
        {
            _sbSearchBar.SetBinding(SearchBar.TextProperty, nameof(vm.SearchText), BindingMode.TwoWay);
            _sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, nameof(vm.SearchCommand));
            _sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding() { Source = _sbSearchBar, Path = "Text" });
        }

        async void LvRevision_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!(e.Item is RevisionHeaderModel revisionModel))
            {
                return;
            }

            // Clears the selection highlight before opening the header's lines.
            lvRevisions.SelectedItem = null;

            await vm.OpenRevisionLine(revisionModel);
        }
    }
}

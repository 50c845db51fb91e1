/*
 * Shows a paged list of document lines under a fixed four-column header, backed by a
 * ReferencePageViewModel built from the constructor arguments. The view model is created first
 * because building the list reads its DocumentLinesCollection; the layout, the tap handler and the
 * exit item follow. Each time the page appears the view model builds its collection again, and
 * more pages are requested when the last row scrolls into view. Tapping a row hands it to one of
 * two view-model methods, chosen by the row's ItemTracking flag.
 */
using SelveVik.Models.Documents;
using SelveVik.Models.Documents.Enums;
using SelveVik.Models.References.Enums;
using SelveVik.UserInterface.ListViews;
using SelveVik.ViewModels.DocumentPage;
using SelveVik.Views.Login;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.Views.Base
{
    public class BaseReferenceDocumentPage : BaseContentPage
    {
        #region Fields
        private ToolbarItem _tbExit;

        /// <summary>
        /// Horizontal container that receives the framed list. It is protected so subclasses
        /// overriding the list-building method can add to it.
        /// </summary>
        protected StackLayout _slListView = new StackLayout() { Orientation = StackOrientation.Horizontal };

        private ReferenceListView _lvReference = new ReferenceListView();

        private Services.Models.Documents.Document documentHeader;

        private Services.Models.Documents.Enums.DocumentForCheckTypes documentForCheckType;

        /// <summary>
        /// Protected so derived pages can read the send/receive mode passed to the constructor.
        /// </summary>
        protected DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType;

        private ReferencesType differences;

        /// <summary>
        /// Assigned in LoadViewModel and also set as the BindingContext. Every other method
        /// dereferences it, so it must be set before they run.
        /// </summary>
        private ReferencePageViewModel vm;

        private string currentShelfCodeCollection;
        #endregion

        /// <summary>
        /// These virtual calls run from the constructor, so overrides in a subclass execute before
        /// that subclass's constructor body. LoadViewModel must stay first because
        /// LoadDocumentsListViewControls reads vm.
        /// </summary>
        public BaseReferenceDocumentPage(Services.Models.Documents.Enums.DocumentForCheckTypes documentForCheckType,
                                        DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType,
                                        Services.Models.Documents.Document documentHeader,
                                        ReferencesType differences,
                                        string currentShelfCodeCollection)
        {
            this.documentHeader = documentHeader;

            this.documentForCheckType = documentForCheckType;

            this.documentForCheckSendReceiveType = documentForCheckSendReceiveType;

            this.differences = differences;

            this.currentShelfCodeCollection = currentShelfCodeCollection;

            LoadViewModel();
            LoadMainControls();
            LoadEvents();
            LoadToolBarItems();
        }

        protected override async void OnAppearing()
        {
            // The collection is awaited before base.OnAppearing, so base behaviour runs only after
            // the rebuild finishes. Because the method is async void, an exception here is not
            // returned to the caller.
            await vm.CreatePageCollection();
            base.OnAppearing();
        }

        private void LoadToolBarItems()
        {
            _tbExit = new ToolbarItem()
            {
                Text = "Изход",
                Order = ToolbarItemOrder.Secondary,
                Priority = 0,
                IsEnabled = true
            };
            ToolbarItems.Add(_tbExit);

            _tbExit.Clicked += async (sender, e) =>
            {
                await Navigation.PushAsync(new GoToLogin());
            };

        }

        protected virtual void LoadViewModel()
        {
            // One assignment sets both the field and the binding source, so bindings and
            // code-behind share the same view model instance.
            BindingContext = vm = new ReferencePageViewModel(Navigation, documentForCheckType, documentForCheckSendReceiveType, documentHeader, differences, currentShelfCodeCollection);
        }

        private void LoadMainControls()
        {
            // Column weights 0.61 plus three times 0.13 add up to 1.0. The article-number column
            // takes about 61% of the width and each count column about 13%.
            Grid gridHeader = new Grid()
            {
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                ColumnSpacing = 0,
                RowSpacing = 0,
                ColumnDefinitions = {
                     new ColumnDefinition { Width = new GridLength(0.61, GridUnitType.Star) } ,
                     new ColumnDefinition { Width = new GridLength(0.13, GridUnitType.Star) },
                     new ColumnDefinition { Width = new GridLength(0.13, GridUnitType.Star) },
                     new ColumnDefinition { Width = new GridLength(0.13, GridUnitType.Star) }
                   },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            gridHeader.Children.Add(new Label
            {
                Text = "Арт. №",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(3, 6, 0, 6)
            }, 0, 0);

            gridHeader.Children.Add(new Label
            {
                Text = "Док.",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 6, 0, 6)
            }, 1, 0);

            gridHeader.Children.Add(new Label
            {
                Text = "Мар.",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 6, 0, 6)

            }, 2, 0);

            gridHeader.Children.Add(new Label
            {
                Text = "Раз.",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 6, 0, 6)

            }, 3, 0);

            // The header gets the same frame style as the list so that the columns visually line
            // up with the rows.
            Frame frameGridHeader = new Frame()
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = gridHeader
            };

            // Must run before Content is built, because _slListView is placed into the layout
            // already holding the list frame.
            LoadDocumentsListViewControls();

            Content = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                Children =
                {
                    frameGridHeader, _slListView
                }
            };
        }

        protected virtual void LoadDocumentsListViewControls()
        {
            // ItemsSource is assigned once here, so the view model must update this same
            // collection rather than replace it for new rows to show.
            _lvReference.ItemsSource = vm.DocumentLinesCollection;

            // Infinite scrolling: only the appearance of the last row can trigger loading. For
            // example, with 20 rows, only the row at index 19 passes the checks, and the next page
            // is fetched if vm.loadMorePages is true.
            _lvReference.ItemAppearing += async (sender, e) =>
            {
                // A source that is not an IList, or that is empty, gives no last row to compare
                // against, so nothing is loaded.
                if (!(_lvReference.ItemsSource is System.Collections.IList collection) || collection.Count == 0)
                {
                    return;
                }
                else if (e.Item != collection[collection.Count - 1])
                {
                    // The != comparison is on object, so it is reference equality with the last
                    // element.
                    return;
                }
                else
                {
                    if (vm.loadMorePages)
                    {
                        await vm.UpdatePageCollection();
                    }
                }
            };

            Frame frameListView = new Frame()
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = _lvReference
            };

            // The frame goes into the protected container, which LoadMainControls places under the
            // header.
            _slListView.Children.Add(frameListView);
        }

        protected virtual void LoadEvents()
        {
            // The lambda awaits the Task-returning handler so that the work runs asynchronously
            // after the tap.
            _lvReference.ItemTapped += async (sender, e) =>
            {
                await LvReference_ItemTapped(sender, e);
            };
        }

        private async Task LvReference_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on anything that is not a DocumentLineModel are ignored.
            if (!(e.Item is DocumentLineModel selectedItem))
            {
                return;
            }
            // Clearing the selection removes the highlight and lets the same row be tapped again.
            _lvReference.SelectedItem = null;

            // Rows with item tracking go through the serial-number path; all other rows go
            // straight to the detail-page call.
            if (selectedItem.ItemTracking)
            {
                await vm.ChooseSerialNumbersOrDetailedPage(selectedItem);

            }
            else
            {
                await vm.ClickedItemOpenDetailedPage(selectedItem);
            }
        }
    }
}

/*
 * Displays one document line's item id, description and marked quantity above a searchable list of
 * the serial numbers marked for it, with data and actions held in a SerialNumbersPageViewModel.
 * While the page is visible, scanned codes go to the view model's MarkItemSerialNo and delete
 * requests from the list go to DeleteItemSerialNo through MessagingCenter. A caller awaits the
 * task from ReturnBaseSerialNumbersPageResult, which completes with the fixed string
 * "BaseSerialNumbersPage" when the page disappears. The constructor stores its arguments, then
 * creates the view model, then builds controls and binds events, because the controls read the
 * view model.
 */
using SelveVik.CustomControls.Effects;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Services;
using SelveVik.UserInterface.ListViews;
using SelveVik.ViewModels.DocumentPage.Base;
using SelveVik.Views.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.Views.Documents.BasePage
{
    public class BaseItemSerialNumbersPage : BaseContentPage
    {
        #region PageControls

        /// <summary>
        /// Control for searching in SerialNumbersListView
        /// </summary>
        protected SearchBar _sbSearchBar;

        /// <summary>
        /// Serial numbers list container
        /// </summary>
        protected StackLayout slListView;

        /// <summary>
        /// Quantities control
        /// </summary>
        protected Grid gridQuantities;

        #endregion

        #region PageViewModel

        /// <summary>
        /// PageViewModel
        /// </summary>
        protected SerialNumbersPageViewModel vm;

        #endregion

        #region PageData

        /// <summary>
        /// Task completion source
        /// </summary>
        private TaskCompletionSource<string> _taskCompletionSource;

        /// <summary>
        /// Stores the currently selected document
        /// </summary>
        protected Document documentHeader;
        
        /// <summary>
        /// Stores the currently selected document line
        /// </summary>
        protected DocumentLine documentLine;
        
        /// <summary>
        /// Stores the currently selected document line's serial numbers result model
        /// </summary>
        protected GetSerialNumbersResultModel serialNumbers;
        
        /// <summary>
        /// Stores the currently selected document line's item shelf
        /// </summary>
        protected Shelf currentItemShelf;

        /// <summary>
        /// Stores the currect document for check type
        /// </summary>
        protected DocumentForCheckTypes documentForCheckType;

        /// <summary>
        /// Stores the currently selected shelfCode collection. Will be used
        /// in a movement document inbound location control
        /// </summary>
        protected string currentShelfCodeCollection;

        #endregion

        #region Methods

        /// <summary>
        /// Constructor of BaseItemSerialNumbersPage
        /// </summary>
        public BaseItemSerialNumbersPage(DocumentForCheckTypes documentForCheckType, Document documentHeader, DocumentLine currentDocumentLine, GetSerialNumbersResultModel serialNumbers, Shelf currentItemShelf, string currentShelfCodeCollection)
        {
            //Управление - Controls
            _sbSearchBar = new SearchBar { Placeholder = SharedResources.SearchBySerialNumber, BackgroundColor = (Color)Application.Current.Resources["BackgroundColorPrimary"] };
            // Holds only the framed serial number list added by LoadDocumentsListViewControls; it
            // is the last child of the page layout.
            slListView = new StackLayout { Orientation = StackOrientation.Vertical };

            // Shows the item id, description and marked quantity; its corners are rounded in
            // LoadMainControls.
            gridQuantities = new Grid
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // Star widths 0.7 and 0.3 split the grid 70/30, so the marked caption gets 70% of the
            // width and the marked count 30%.
            gridQuantities.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) });
            gridQuantities.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });

            // Four auto-height rows: item id, description and the marked row fill rows 0 to 2, and
            // no child in this class is placed in the fourth.
            gridQuantities.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridQuantities.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridQuantities.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridQuantities.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Title = $"Серийни номера";
            // These fields must be set before LoadViewModel, which passes each of them to the view
            // model.
            this.documentHeader = documentHeader;
            this.documentLine = currentDocumentLine;
            this.documentForCheckType = documentForCheckType;
            this.serialNumbers = serialNumbers;
            this.currentItemShelf = currentItemShelf;
            this.currentShelfCodeCollection = currentShelfCodeCollection;

            LoadViewModel();

            // LoadMainControls runs after LoadViewModel because the list view takes
            // vm.ItemSerialNumbersCollection as its items source.
            LoadMainControls();

            LoadEvents();
        }

        protected override void OnAppearing()
        {
            // Subscriptions are added on each appearance and removed on each disappearance, so
            // handlers do not pile up across visits.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
            {
                // The handlers are async lambdas, so MessagingCenter does not wait for
                // MarkItemSerialNo or DeleteItemSerialNo to finish, and a new scan can arrive
                // while the previous call is still running.
                await vm.MarkItemSerialNo(param);
            });

            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_DeleteItemSerialNumber_SerialNumbersListView", async (obj, param) =>
            {
                await vm.DeleteItemSerialNo(param);
            });

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing stops scans and deletes from reaching the view model once the page
            // leaves; the page result is completed right after.
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_DeleteItemSerialNumber_SerialNumbersListView");

            //Finish and return the page result
            SerialNumbersPageTaken("BaseSerialNumbersPage");

            base.OnDisappearing();
        }

        protected virtual void LoadViewModel()
        {
            // The same instance is kept in vm for direct calls and set as BindingContext, which
            // the label and search bar bindings resolve against.
            BindingContext = vm = new SerialNumbersPageViewModel(Navigation, documentForCheckType, documentHeader, documentLine, serialNumbers, currentItemShelf, currentShelfCodeCollection);
        }

        public Task<string> ReturnBaseSerialNumbersPageResult()
        {
            // A new source is made per call; only the task from the latest call is completed when
            // the page next disappears.
            _taskCompletionSource = new TaskCompletionSource<string>();
            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// Finishes current task when page has been taken and returns the result
        /// </summary>
        /// <param name="result"></param>
        private void SerialNumbersPageTaken(string result)
        {
            // Disappearing can happen more than once; the null check and reset let only the first
            // completion after each ReturnBaseSerialNumbersPageResult call take effect.
            if (_taskCompletionSource != null)
            {
                _taskCompletionSource.SetResult(result);
                _taskCompletionSource = null;
            }
        }

        /// <summary>
        /// Builds the page top to bottom: search bar, quantity grid, caption frame and list
        /// container, in that order in Content.
        /// </summary>
        private void LoadMainControls()
        {
            RoundCornersEffect.SetCornerRadius(gridQuantities, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));        
            
            //CellTemplate for Quantities            
            var labelItemId = new Label { FontAttributes = FontAttributes.Bold, TextTransform = TextTransform.Uppercase, FontSize = 20, TextColor = Color.FromHex("#898e91") };
            // nameof only supplies the property name; the path is resolved against the inherited
            // BindingContext, the view model, not against a DocumentLine instance.
            labelItemId.SetBinding(Label.TextProperty, nameof(DocumentLine.ItemId));

            var labelItemDesc = new Label { FontSize = 17, TextColor = Color.FromHex("#898e91") };
            labelItemDesc.SetBinding(Label.TextProperty, nameof(DocumentLine.Description));

            var labelMarkedType = new Label { Text = "Маркирани:", FontSize = 17, TextColor = Color.FromHex("#898e91") };

            var labelMarkedQty = new Label { FontSize = 17, TextColor = Color.FromHex("#898e91") };
            labelMarkedQty.SetBinding(Label.TextProperty, nameof(DocumentLine.MarkedQuantityFormatted));

            //Add Controls
            gridQuantities.Children.Add(labelItemId, 0, 0);
            // A column span of 2 lets the id and the description use the full width instead of the
            // 70% column.
            Grid.SetColumnSpan(labelItemId, 2);

            gridQuantities.Children.Add(labelItemDesc, 0, 1);
            Grid.SetColumnSpan(labelItemDesc, 2);

            gridQuantities.Children.Add(labelMarkedType, 0, 2);
            // Row 2 pairs the fixed caption in column 0 with the bound marked quantity in column
            // 1.
            gridQuantities.Children.Add(labelMarkedQty, 1, 2);

            // CustomTest is an empty virtual hook run during construction, after the quantity grid
            // is filled and before the list is built; an override runs before a derived
            // constructor body.
            CustomTest();

            LoadDocumentsListViewControls();

            //LinesGrid
            var linesCaptionGrid = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            linesCaptionGrid.Children.Add(new Label { Text = "Маркирани серийни номера:", TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"], FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(3, 6, 0, 6 )
            }, 0, 0);

            // The caption grid is wrapped in a frame with the same style as the list frame below
            // it.
            var linesGrid = new Frame { Style = (Style)Application.Current.Resources["frameListViewStyle"], Content = linesCaptionGrid };

            //Layout
            Content = new StackLayout
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                Children =
                {
                    _sbSearchBar,
                    gridQuantities,
                    linesGrid,
                    slListView,           
                }
            };
        }

        public virtual void CustomTest()
        {

        }

        /// <summary>
        /// Loads document items listview controls
        /// </summary>
        protected void LoadDocumentsListViewControls()
        {
            // ItemsSource is assigned once from the view model's collection, so vm must already
            // exist when this method is called.
            var listView = new SerialNumbersListView
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                ItemsSource = vm.ItemSerialNumbersCollection,
            };
            var listFrame = new Frame { Style = (Style)Application.Current.Resources["frameListViewStyle"], Content = listView };
            slListView.Children.Add(listFrame);
        }

        protected virtual void LoadEvents()
        {
            _sbSearchBar.SetBinding(SearchBar.TextProperty, nameof(SerialNumbersPageViewModel.SearchText));
            _sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, nameof(SerialNumbersPageViewModel.SearchCommand));
            // The command parameter is bound to the search bar's own Text through Source, so
            // SearchCommand receives the text currently shown in the bar.
            _sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding { Source = _sbSearchBar, Path = "Text" });
        }

        #endregion
    }
}

/*
 * Lets the user search for one receiver and returns the chosen one to the caller as an awaitable
 * result. The receiverType passed to the constructor sets the title (0 means contragent, any other
 * value means business group) and is also passed to SearchReceiverPageViewModel. The caller gets a
 * Task from ReturnPageResult, and that Task completes when a row in the list is tapped. Typed
 * searches and barcode scanner codes both go to the view model. The view model can also ask for
 * the search bar to be focused through its FocusSearchBar event.
 */
using CustomPackages.Resources;
using CustomPackages.UserInterface.ListViews;
using CustomPackages.UserInterface.ListViews.Models;
using CustomPackages.ViewModels.LoadPackages;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Views.Base;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CustomPackages.Views.LoadPackages
{
    public partial class SearchReceiverPage : BaseContentPage
    {
        private SearchBar sbSearchBar;

        /// <summary>
        /// This holds the pending result between ReturnPageResult and the first row tap, and is
        /// null at all other times.
        /// </summary>
        private TaskCompletionSource<ReceiverModel> taskCompletionSource;

        private SearchReceiverPageViewModel vm;

        private byte receiverType;

        /// <summary>
        /// These readonly controls are created by field initializers, so they already exist when
        /// the constructor calls LoadViewModel and LoadMainControls.
        /// </summary>
        readonly StackLayout slListView = new StackLayout { Orientation = StackOrientation.Vertical };

        readonly SearchReceiverListView lvReceivers = new SearchReceiverListView();
        #region Constructors
        public SearchReceiverPage(byte receiverType)
        {
            if (receiverType == 0)
                Title = PackagesResource.SearchByContragent;
            else
                Title = PackagesResource.SearchByBusinessGroup;

            this.receiverType = receiverType;

            // The view model has to exist before LoadMainControls, because the list setup reads
            // vm.ReceiversLVCollection.
            LoadViewModel();
            LoadMainControls();
            LoadEvents();
        }
        #endregion

        protected override void OnAppearing()
        {
            // Scanned codes are sent to vm.SearchOperations until OnDisappearing unsubscribes.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async(obj, param) =>
            {
                await vm.SearchOperations(param);
            });

            sbSearchBar.Text = string.Empty;
            // The handler is attached on every appearance; a call with true focuses the search
            // bar, and false does nothing.
            vm.FocusSearchBar += FocusSearchBar;
            FocusSearchBar(true);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");

            base.OnDisappearing();
        }



        private void LoadViewModel() => BindingContext = vm = new SearchReceiverPageViewModel(Navigation, receiverType);

        private void LoadMainControls()
        {
            // The search bar is created here, not at field initialization, so LoadEvents has to
            // run after LoadMainControls or its bindings would hit a null sbSearchBar.
            sbSearchBar = new SearchBar { BackgroundColor = (Color)Application.Current.Resources["BackgroundColorPrimary"] };

            Grid grParent = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                ColumnSpacing = 2,
                RowSpacing = 2,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width=new GridLength(.5, GridUnitType.Star)  },
                    new ColumnDefinition {Width=new GridLength(.5, GridUnitType.Star)  }
                },
                RowDefinitions =
                {
                    new RowDefinition{Height=GridLength.Auto }                   
                }
            };

            LoadDocumentsListViewControls();

            StackLayout slMainContent = new StackLayout { Style = (Style)Application.Current.Resources["mainContentStackLayout"] };
            slMainContent.Children.Add(sbSearchBar);
            slMainContent.Children.Add(slListView);

            Content = slMainContent;
        }

        private void LoadDocumentsListViewControls()
        {
            lvReceivers.ItemsSource = vm.ReceiversLVCollection;

            lvReceivers.ItemTapped += LvItemsLines_ItemTapped;

            Frame frReceiversLVFrame = new Frame { Style = (Style)Application.Current.Resources["frameListViewStyle"] };
            frReceiversLVFrame.Content = lvReceivers;

            slListView.Children.Add(frReceiversLVFrame);

            // The whole list container is shown or hidden by vm.IsVisibleReceiversLV.
            slListView.SetBinding(StackLayout.IsVisibleProperty, nameof(vm.IsVisibleReceiversLV), BindingMode.Default, null, null);
        }

        private void LoadEvents()
        {
            sbSearchBar.SetBinding(SearchBar.TextProperty, nameof(vm.SearchText));
            // The placeholder comes from the view model and is not set directly on the control.
            sbSearchBar.SetBinding(SearchBar.PlaceholderProperty, nameof(vm.SearchBarPlaceholder));
            sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, nameof(vm.SearchCommand), BindingMode.Default, null, null);
            // The search bar's own Text is passed as the SearchCommand parameter.
            sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding { Source = sbSearchBar, Path = "Text" });
        }

        /// <summary>
        /// A tapped ReceiverLVModel is turned into a ReceiverModel, with model.Id copied into both
        /// Id and ReceiverId, and then completes the pending result.
        /// </summary>
        private void LvItemsLines_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is ReceiverLVModel model)
            {
                lvReceivers.SelectedItem = default;

                SetPageResult(new ReceiverModel()
                {
                    Id = model.Id,
                    ReceiverId = model.Id,
                    Name = model.Name,
                    Code = model.Code,
                    Type = model.Type,
                    BgId = model.BgId,
                    UserId = model.UserId,
                    PackageId = model.PackageId                   
                });
            }
        }


        /// <summary>
        /// Call this before a row is tapped, otherwise SetPageResult finds no source and drops the
        /// choice. Each call replaces the source, so a Task returned by an earlier call never
        /// completes.
        /// </summary>
        public Task<ReceiverModel> ReturnPageResult()
        {
            taskCompletionSource = new TaskCompletionSource<ReceiverModel>();
            return taskCompletionSource.Task;
        }

        private void SetPageResult(ReceiverModel result)
        {
            // Nulling the source after SetResult makes later taps do nothing and prevents a second
            // SetResult, which would throw InvalidOperationException.
            if (taskCompletionSource != null)
            {
                taskCompletionSource.SetResult(result);
                taskCompletionSource = null;
            }
        }

        private void FocusSearchBar(bool obj)
        {
            if (obj)
            {
                // Focus is requested on the UI thread after waiting 250 ms, not synchronously.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(250);
                    sbSearchBar.Focus();
                });
            }
        }
    }
}

/*
 * Lists the items in one box, lets the user search them by typed text or by scanned barcode, and
 * opens a detail view for a tapped item. The constructor creates the view model, builds the search
 * bar and list, binds the search command and adds the toolbar items, then titles the page with the
 * box number. On each appearance the page subscribes to scanner codes, which go to
 * vm.SearchOperations, awaits vm.CreateUpdatePageCollection, clears the search text and focuses
 * the search bar. A tapped row is copied into a new ItemInBox and handed to vm.OpenItemDetails.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CustomPackages.Resources;
using CustomPackages.UserInterface.ListViews;
using CustomPackages.UserInterface.ListViews.Models;
using CustomPackages.ViewModels.Packages;
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Views.Base;
using Xamarin.Forms;

namespace CustomPackages.Views.Packages
{
    public class RevisionPackageLinesPage : BaseContentPage
    {
        private SearchBar sbSearchBar = new SearchBar
        {
            Placeholder = PackagesResource.SearchByItem,
            BackgroundColor = (Color)Application.Current.Resources["BackgroundColorPrimary"],
        };

        /// <summary>
        /// Holds the framed list; hidden at first and later shown or hidden by the
        /// IsVisibleSlListView binding.
        /// </summary>
        protected StackLayout slListView = new StackLayout
        {
            IsVisible = false,
            Orientation = StackOrientation.Horizontal
        };

        protected StackLayout slGrid = new StackLayout
        {
            IsVisible = false,
            Orientation = StackOrientation.Horizontal
        };

        private ToolbarItem tbReference;
        private ToolbarItem tbExit;
        private RevisionPackageLinesListView lvItemsLineLV = new RevisionPackageLinesListView();

        protected CustomPackages.ViewModels.Packages.RevisionPackageLinesPageViewModel vm;
        protected BoxVelvaLix currentBox;

        /// <summary>
        /// LoadViewModel must run before LoadMainControls because the list's ItemsSource is read
        /// from vm.ItemsCollection; a null box throws when the title reads BoxNo.
        /// </summary>
        public RevisionPackageLinesPage(BoxVelvaLix currentBox)
        {
            this.currentBox = currentBox;

            LoadViewModel();
            LoadMainControls();
            LoadEvents();
            LoadToolBarItems();

            Title = $"{PackagesResource.Package}: {currentBox.BoxNo}";
        }


        /// <summary>
        /// The scanner subscription is made before awaiting the collection load, so a code scanned
        /// during loading is still forwarded to the view model.
        /// </summary>
        protected override async void OnAppearing()
        {
            MessagingCenter.Subscribe<Object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
            {
                await vm.SearchOperations(param);
            });

            await vm.CreateUpdatePageCollection();

            // Clearing the text drops any search left from before the page was covered.
            sbSearchBar.Text = null;
            FocusSearchBar(true);
            vm.FocusSearchBar += FocusSearchBar;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Removing the subscription keeps scans made on other pages from searching this list.
            MessagingCenter.Unsubscribe<Object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");
            base.OnDisappearing();
        }


        /// <summary>
        /// Virtual so a derived page can supply another view model; it gets the page's Navigation
        /// and the box.
        /// </summary>
        protected virtual void LoadViewModel()
        {
            BindingContext = vm = new RevisionPackageLinesPageViewModel(Navigation, currentBox);
        }

        /// <summary>
        /// The page content is the search bar above the list container.
        /// </summary>
        private void LoadMainControls()
        {
            LoadDocumentsListViewControls();
            LoadLinesFinishedMessage();

            StackLayout scrollViewStack = new StackLayout
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                Children =
                {
                    sbSearchBar,
                    slListView
                }
            };

            Content = scrollViewStack;
        }

        protected virtual void LoadEvents()
        {
            sbSearchBar.SetBinding(SearchBar.TextProperty, "SearchText");
            sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, "SearchCommand");
            // The parameter is bound to the search bar's own Text, so the command receives
            // whatever is typed at the moment of search.
            sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding { Source = sbSearchBar, Path = "Text" });
        }

        private void LoadToolBarItems()
        {
            // Secondary menu entry whose action is whatever the view model's OpenReferenceCommand
            // does.
            tbReference = new ToolbarItem()
            { Text = "Приключи", Order = ToolbarItemOrder.Secondary, Priority = 0, IsEnabled = true };
            tbReference.SetBinding(ToolbarItem.CommandProperty, "OpenReferenceCommand");
            ToolbarItems.Add(tbReference);

            tbExit = new ToolbarItem()
            { Text = "Изход", Order = ToolbarItemOrder.Secondary, Priority = 1, IsEnabled = true };
            ToolbarItems.Add(tbExit);
            // Asks for confirmation first; only a yes pops the whole navigation stack back to the
            // root page, while no leaves the page as it is.
            tbExit.Clicked += async (sender, e) =>
            {
                var _confirmDialogResult = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = "Внимание!",
                    Message = "Желаете ли да излезете от AWMS?",
                    OkText = "Да",
                    CancelText = "Не"
                });
                if (_confirmDialogResult)
                {
                    await Navigation.PopToRootAsync();
                }
            };
        }

        private void LoadLinesFinishedMessage()
        {
            var gridFinishedLinesMsg = new Grid
            {
                Padding = new Thickness(5, 5),
                BackgroundColor = Color.White,
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto } },
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto }
                },
            };
            RoundCornersEffect.SetCornerRadius(gridFinishedLinesMsg, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));
        }

        /// <summary>
        /// ItemsSource is set once to the view model's collection, and the list sits inside a Frame
        /// styled by frameListViewStyle.
        /// </summary>
        protected virtual void LoadDocumentsListViewControls()
        {
            //=================== Handle ListView ==================

            lvItemsLineLV.ItemsSource = vm.ItemsCollection;
            lvItemsLineLV.ItemTapped += LvItemsLines_ItemTapped;

            var frameListViewContent = new Frame { Style = (Style)Application.Current.Resources["frameListViewStyle"] };
            frameListViewContent.Content = lvItemsLineLV;

            slListView.Children.Add(frameListViewContent);
            slListView.SetBinding(IsVisibleProperty, "IsVisibleSlListView");

        }

        /// <summary>
        /// Taps on anything other than an ItemInBoxLVModel are ignored; clearing SelectedItem
        /// removes the row highlight before the detail view opens.
        /// </summary>
        private async void LvItemsLines_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ItemInBoxLVModel item = e.Item as ItemInBoxLVModel;

            if (item == null)
                return;

            lvItemsLineLV.SelectedItem = null;
            // Copies id, description, box number, quantity and scanned quantity from the row model
            // into the type the view model expects.
            ItemInBox currentItem = new ItemInBox()
            {
                Item_Id = item.ItemId,
                Item_Desc = item.ItemDesc,
                BoxNo = item.BoxNo,
                Quantity = item.Quantity,
                ScannedQty = item.ScannedQty
            };

            await vm.OpenItemDetails(currentItem);
        }

        /// <summary>
        /// For true it waits 250 ms on the main thread and then focuses the search bar, ready for
        /// the next scan or typed search; false does nothing.
        /// </summary>
        private void FocusSearchBar(Boolean obj)
        {
            if (obj)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(250);
                    sbSearchBar.Focus();
                });
            }
        }
    }
}

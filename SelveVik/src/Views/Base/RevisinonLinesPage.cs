/*
 * Shows the lines of one revision document in a searchable, paged list, with a shelf label and a
 * shelf-scan action only when the revision type is Cell. The constructor creates the view model
 * first, then builds the controls, bindings and toolbar, all of which read that view model. Each
 * time the page appears, it subscribes to barcode-scanner messages and loads the first page of
 * lines, and scrolling to the last row fetches more. Scanned codes and tapped rows both go to the
 * view model's ScannerBarcodeOperations.
 */
using SelveVik.CustomControls.Effects;
using SelveVik.Models.Revision;
using SelveVik.Services.Models.Revisions;
using SelveVik.Services.Models.Revisions.Enums;
using SelveVik.UserInterface.ListViews;
using SelveVik.ViewModels.DocumentPage;
using SelveVik.Views.Login;

using System;

using Xamarin.Forms;

namespace SelveVik.Views.Base
{
    public class RevisinonLinesPage : BaseContentPage
    {
        #region Controls
        /// <summary>
        /// Its Text is bound to the view model's search text in LoadEvents and is cleared each time
        /// the page appears.
        /// </summary>
        SearchBar _sbSearchBar = new SearchBar() { Placeholder = "Търсене по код", BackgroundColor = (Color)Application.Current.Resources["BackgroundColorPrimary"] };

        protected StackLayout _slButtons = new StackLayout() { Orientation = StackOrientation.Horizontal };
        /// <summary>
        /// Starts hidden and is shown through the IsVisibleSlListView binding; it holds the framed
        /// list of revision lines.
        /// </summary>
        protected StackLayout _slListView = new StackLayout { IsVisible = false, Orientation = StackOrientation.Horizontal };
        protected StackLayout _slGrid = new StackLayout { IsVisible = false, Orientation = StackOrientation.Horizontal };

        ToolbarItem tbExit;
        ToolbarItem tbReference;
        ToolbarItem tbCloseRevisionCheck;
        ToolbarItem tbShelf;

        RevisionLinesListView _lvRevisionLines = new RevisionLinesListView();
        /// <summary>
        /// Shown only for Cell revisions, with its text coming from ShelfText; OnAppearing treats
        /// an empty text as meaning that no shelf has been chosen yet.
        /// </summary>
        Label lblShelf = new Label() { FontAttributes = FontAttributes.Bold, TextTransform = TextTransform.Uppercase, FontSize = 14, TextColor = (Color)Application.Current.Resources["textColorPrimary"] };
        #endregion

        RevisionLinesPageViewModel vm;

        RevisionHeader revisionHeader;

        RevisionTypes revisionType;

        public RevisinonLinesPage(RevisionHeader revisionHeader, RevisionTypes revisionType)
        {
            Title = revisionHeader.DocumentNo;

            this.revisionHeader = revisionHeader;
            this.revisionType = revisionType;

            // The view model must exist before LoadMainControls, because the list view takes its
            // ItemsSource from vm.RevisionLinesCollection there; swapping these calls would
            // dereference a null vm.
            LoadViewModel();

            LoadMainControls();

            LoadEvents();

            LoadToolBarItems();
        }

        protected override async void OnAppearing()
        {
            // Subscribed on every appearance and removed in OnDisappearing, so the page handles
            // each scan only once while it is visible; the scanned code arrives as the string
            // argument.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
            {
                await vm.ScannerBarcodeOperations(param);
            });

            // For Cell revisions the lines are loaded only once a shelf is set; with an empty
            // shelf label the shelf selection popup is shown instead, and no lines are loaded
            // here.
            if (revisionType == RevisionTypes.Cell)
            {
                if (!String.IsNullOrEmpty(lblShelf.Text))
                {
                    await vm.CreatePageCollection();
                }
                else
                {
                    await vm.ShowSelectShelfPopUp();
                }
            }
            else
            {
                await vm.CreatePageCollection();
            }

            // Clears any search text left over from a previous visit to the page.
            _sbSearchBar.Text = null;

            base.OnAppearing();
        }


        protected override void OnDisappearing()
        {

            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");

            base.OnDisappearing();
        }
        protected virtual void LoadViewModel()
        {
            // Assigned to both vm and BindingContext, so the name-based bindings set up later
            // resolve against this same instance.
            BindingContext = vm = new RevisionLinesPageViewModel(Navigation, revisionHeader, revisionType);
        }

        void LoadMainControls()
        {
            LoadDocumentsListViewControls();

            LoadLinesFinishedMessage();

            // Cell revisions put the shelf label above the search bar, and other types leave it
            // out.
            if (revisionType == RevisionTypes.Cell)
            {
                Content = new StackLayout
                {
                    Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                    Children =
                    {
                        lblShelf,

                        _sbSearchBar,
                        _slListView,
                        _slGrid,
                    }
                };

            }
            else
            {
                Content = new StackLayout
                {
                    Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                    Children =
                    {
                        _sbSearchBar,
                        _slListView,
                        _slGrid,
                    }
                };
            }
        }

        protected virtual void LoadEvents()
        {
            // The nameof calls only supply property names; the bindings resolve against the page's
            // BindingContext at run time.
            _sbSearchBar.SetBinding(SearchBar.TextProperty, nameof(vm.SearchText));
            _sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, nameof(vm.SearchCommand));
            // The search command receives the search bar's own current text as its parameter.
            _sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding() { Source = _sbSearchBar, Path = "Text" });

            lblShelf.SetBinding(Label.TextProperty, nameof(vm.ShelfText));
        }

        void LoadToolBarItems()
        {
            tbReference = new ToolbarItem() { Text = "Справка", Order = ToolbarItemOrder.Secondary, Priority = 1, IsEnabled = true };
            tbReference.SetBinding(ToolbarItem.CommandProperty, nameof(vm.OpenRevisionStatisticCommand));

            tbCloseRevisionCheck = new ToolbarItem { Text = "Приключи", Order = ToolbarItemOrder.Secondary, Priority = 2, IsEnabled = true };
            tbCloseRevisionCheck.SetBinding(ToolbarItem.CommandProperty, nameof(vm.CloseRevisionCheckCommand));

            // Only Cell revisions get the shelf-scan item, which takes priority 3 and moves Exit
            // to 4; otherwise Exit has priority 3.
            if (revisionType == RevisionTypes.Cell)
            {
                tbShelf = new ToolbarItem() { Text = "Сканирай рафт", Order = ToolbarItemOrder.Secondary, Priority = 3, IsEnabled = true };
                tbShelf.SetBinding(ToolbarItem.CommandProperty, nameof(vm.SelectShelfCommand));

                tbExit = new ToolbarItem { Text = "Изход", Order = ToolbarItemOrder.Secondary, Priority = 4, IsEnabled = true, };
            }
            else
            {
                tbExit = new ToolbarItem { Text = "Изход", Order = ToolbarItemOrder.Secondary, Priority = 3, IsEnabled = true, };
            }


            ToolbarItems.Add(tbReference);
            ToolbarItems.Add(tbCloseRevisionCheck);
            ToolbarItems.Add(tbExit);

            if (revisionType == RevisionTypes.Cell)
            {
                ToolbarItems.Add(tbShelf);
            }


            // Exit pushes the login page onto the navigation stack rather than popping back.
            tbExit.Clicked += async (sender, e) =>
            {
                await Navigation.PushAsync(new GoToLogin());
            };

        }

        void LoadLinesFinishedMessage()
        {
            Grid grid = new Grid()
            {
                Padding = new Thickness(5, 5),
                BackgroundColor = Color.White,
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto } },
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } }
            };

            RoundCornersEffect.SetCornerRadius(grid, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

        }

        protected virtual void LoadDocumentsListViewControls()
        {
            _lvRevisionLines.ItemsSource = vm.RevisionLinesCollection;
            _lvRevisionLines.ItemTapped += LvRevision_ItemTapped;
            _lvRevisionLines.ItemAppearing += async (sender, e) =>
            {
                // Stops when the source is not a list or is empty, which also avoids indexing into
                // an empty list below.
                if (!(_lvRevisionLines.ItemsSource is System.Collections.IList collection) || collection.Count == 0)
                {
                    return;
                }

                //hit bottom!
                if (e.Item != collection[collection.Count - 1])
                {
                    return;
                }

                // Paging runs only when the appearing row is the last one, compared by reference,
                // and only while loadMorePages is set. For example, with 20 rows only the row at
                // index 19 triggers a fetch.
                if (vm.loadMorePages)
                {
                    await vm.UpdatePageCollection();
                }


            };

            Frame frame = new Frame() { Style = (Style)Application.Current.Resources["frameListViewStyle"] };
            frame.Content = _lvRevisionLines;

            _slListView.Children.Add(frame);



            _slListView.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleSlListView));
        }

        async void LvRevision_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!(e.Item is RevisionLineModel revisionModel))
            {
                return;
            }

            // Clears the row highlight after each tap.
            _lvRevisionLines.SelectedItem = null;

            // A tapped row is handled like a scan: its ItemId goes through the same
            // ScannerBarcodeOperations path the scanner uses.
            await vm.ScannerBarcodeOperations(revisionModel.ItemId);
        }
    }
}

/*
 * Shows a list of item shelf locations and hands the row the user picks back to the caller through
 * a TaskCompletionSource. The caller builds the page with the shelf locations, calls
 * ReturnItemShelfPageResult to get a task, and awaits it. A tap on a row runs the view model's
 * revision check, and only a non-negative answer completes the task with that ItemShelfModel. The
 * constructor creates the view model first, because the list's ItemsSource is taken from
 * vm.ItemShelfsCollection. The page completes the task but does not navigate away on its own.
 */
using SelveVik.Models.Documents;
using SelveVik.UserInterface.ListViews;
using SelveVik.Views.Base;
using SelveVik.Views.Login;
using SelveVik.ViewModels.DocumentPage;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using SelveVik.Services.Models.Documents.ResultModels;

namespace SelveVik.Views.Documents.BasePage
{
    public class BaseItemShelfsPage : BaseContentPage
    {
        /// <summary>
        /// Secondary toolbar item whose click pushes a GoToLogin page.
        /// </summary>
        ToolbarItem _tbExit;

        /// <summary>
        /// A local private var that saves the taken item shelf and becomes a result for the task.
        /// </summary>
        private TaskCompletionSource<ItemShelfModel> _taskCompletionSource;

        /// <summary>
        /// Source of the shelf collection and of the revision check used on tap.
        /// </summary>
        ItemShelfsPageViewModel vm;

        GetItemShelfLocationResultModel itemShelfLocations;

        /// <summary>
        /// A horizontal container that holds the framed list. It is filled by
        /// LoadDocumentsListViewControls before it is added to the main layout.
        /// </summary>
        StackLayout _slListView = new StackLayout
        {
            Orientation = StackOrientation.Horizontal
        };

        ItemShelfListView _lvItemShelf = new ItemShelfListView();

        public BaseItemShelfsPage(GetItemShelfLocationResultModel itemShelfLocations)
        {
            Title = "Избери рафт";

            // This has to be stored before LoadViewModel, which passes it to the view model.
            this.itemShelfLocations = itemShelfLocations;

            LoadViewModel();

            LoadMainControls();

            LoadEvents();

            LoadToolBarItems();
        }

        /// <summary>
        /// Returns an awaitable task that is a result of the PopUp.
        /// </summary>
        /// <returns>Returns an awaitable ItemShelfModel.</returns>
        public Task<ItemShelfModel> ReturnItemShelfPageResult()
        {
            // Each call creates a new source, so only the most recently returned task receives a
            // tapped shelf.
            _taskCompletionSource = new TaskCompletionSource<ItemShelfModel>();

            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// Method that sets the result for the TaskCompletion and closes the PopUp.
        /// </summary>
        /// <param name="itemShelf">A selected ItemShelfModel by the user.</param>
        private void ItemShelfTaken(ItemShelfModel itemShelf)
        {
            // The field is null if no task was requested or one was already completed. Later taps
            // are then ignored, and SetResult is never called twice on the same source.
            if (_taskCompletionSource != null)
            {
                _taskCompletionSource.SetResult(itemShelf);

                _taskCompletionSource = null;
            }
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

            this.ToolbarItems.Add(_tbExit);

            // This pushes a new page onto the stack and does not complete the pending result task.
            _tbExit.Clicked += async (sender, e) => await Navigation.PushAsync(new GoToLogin());
        }

        protected virtual void LoadViewModel()
        {
            BindingContext = vm = new ItemShelfsPageViewModel(this.Navigation, itemShelfLocations);
        }

        void LoadMainControls()
        {
            // The star widths are relative, so 0.33 : 0.33 : 0.33 splits the header into three
            // equal columns.
            var controlGrid = new Grid()
            {
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = new GridLength(0.33, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(0.33, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(0.33, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            Label lbShelfHeader = new Label
            {
                Text = "Рафт №",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(3, 6, 0, 6)
            };

            Label lbPriorityHeader = new Label
            {
                Text = "Приоритет",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            };

            Label lbQtyHeader = new Label
            {
                Text = "Количество",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            };

            // Arguments are column then row, so the headers go into columns 0, 1 and 2 of the
            // single row.
            controlGrid.Children.Add(lbShelfHeader, 0, 0);
            controlGrid.Children.Add(lbPriorityHeader, 1, 0);
            controlGrid.Children.Add(lbQtyHeader, 2, 0);

            //Add header grid to frame
            var headerFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = controlGrid
            };

            // This fills _slListView, which is added to mainLayout just below.
            LoadDocumentsListViewControls();

            var mainLayout = new StackLayout { Style = (Style)Application.Current.Resources["mainContentStackLayout"] };

            mainLayout.Children.Add(headerFrame);
            mainLayout.Children.Add(_slListView);

            Content = mainLayout;
        }

        protected virtual void LoadDocumentsListViewControls()
        {
            // Requires vm, so LoadViewModel must already have run.
            _lvItemShelf.ItemsSource = vm.ItemShelfsCollection;
            _lvItemShelf.ItemTapped += LvItemShelf_ItemTapped;

            Frame listFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = this._lvItemShelf
            };

            _slListView.Children.Add(listFrame);
        }

        protected virtual void LoadEvents()
        {
        }

        private async void LvItemShelf_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on anything other than an ItemShelfModel are ignored. The pattern also names
            // the tapped shelf as document.
            if (!(e.Item is ItemShelfModel document))
            {
                return;
            }

            // Checks if item shelf is in revision
            var isShelfInRevision = await vm.CheckIfShelfIsInRevision(document);

            // If there is an error stop
            if (isShelfInRevision < 0)
            {
                // A negative value ends here, leaving the row selected and the task pending. For
                // example, -1 stops, while 0 or 1 goes on.
                return;
            }

            // Clear selection
            _lvItemShelf.SelectedItem = null;

            // Completes the caller's awaited task with the tapped shelf.
            ItemShelfTaken(document);
        }
    }
}

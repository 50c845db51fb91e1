/*
 * Shows the shelf movements for one item as a header row above a list that grows as the user
 * scrolls, and titles the page with the item id from the request. The constructor builds the view
 * model from the request first, because the list setup reads its collection, then lays out the
 * controls, the events hook and a toolbar exit item. The page fetches lines through the view model
 * on every appearance and whenever the last loaded line scrolls into view.
 */
using System;
using System.Collections;
using Xamarin.Forms;

using SelveVik.ViewModels.DocumentPage;
using SelveVik.Views.Login;
using SelveVik.Views.Base;
using SelveVik.UserInterface.ListViews;
using SelveVik.Services.Models.Documents.RequestModels;

namespace SelveVik.Views.Documents
{    
    public class ShelfMovementsPage : BaseContentPage
    {
        private ToolbarItem _tbExit;
        protected StackLayout _slListView = new StackLayout()
        {
            Orientation = StackOrientation.Vertical,
        };
        private ShelfMovementListView _listView = new ShelfMovementListView();

        private ShelfMovementsPageViewModel vm;
        private GetShelfMovementsRequestModel requestModel;
        

        /// <summary>
        /// LoadViewModel, LoadDocumentsListViewControls and LoadEvents are virtual and called from
        /// here, so a subclass override runs before that subclass's own constructor body and cannot
        /// rely on fields set there.
        /// </summary>
        public ShelfMovementsPage(GetShelfMovementsRequestModel shelfMovementRequest)
        {
            this.Title = shelfMovementRequest.ItemId;
            this.requestModel = shelfMovementRequest;


            LoadViewModel();

            LoadMainControls();
            LoadEvents();
            LoadToolBarItems();
        }

        /// <summary>
        /// Asks the view model for lines each time the page appears, including on return from other
        /// pages.
        /// </summary>
        protected override async void OnAppearing()
        {
            await vm.UpdateShelfMovementLinesCollection();

            base.OnAppearing();
        }

        private void LoadToolBarItems()
        {
            // Secondary order places the exit item in the toolbar's secondary menu rather than
            // among the primary items.
            _tbExit = new ToolbarItem
            {
                Text = "Изход",
                Order = ToolbarItemOrder.Secondary,
                Priority = 0,
                IsEnabled = true
            };
            this.ToolbarItems.Add(_tbExit);
            this._tbExit.Clicked += async (sender, e) =>
            {
                // Pushes GoToLogin onto the current navigation stack instead of popping this page.
                await this.Navigation.PushAsync(new GoToLogin());
            };
        }

        protected virtual void LoadViewModel()
        {
            this.BindingContext = vm = new ShelfMovementsPageViewModel(requestModel);            
        }

        private void LoadMainControls()
        {
            var grid = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(0.7, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(0.3, GridUnitType.Star)}
                },
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto}
                }
            };
            var lblShelf = new Label
            {
                Text = SelveVik.Resources.Resx.DocumentResources.ShelfNo,
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(3, 6, 0, 6),
            };
            var lblQuantity = new Label
            {
                Text = SelveVik.Resources.Resx.DocumentResources.Quantity,
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(3, 6, 0, 6),
            };
            var lblDate = new Label
            {
                Text = SelveVik.Resources.Resx.DocumentResources.Date,
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(3, 6, 0, 6),
            };

            grid.Children.Add(lblShelf, 0, 0);
            grid.Children.Add(lblQuantity, 1, 0);
            grid.Children.Add(lblDate, 2, 0);

            var frameHead = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = grid
            };

            // Needs vm, which the constructor creates before calling LoadMainControls.
            LoadDocumentsListViewControls();
            var mainStackLayout = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],

                Children =
                {
                    frameHead, 
                    _slListView,
                }
            };

            this.Content = mainStackLayout;
        }

        protected virtual void LoadDocumentsListViewControls()
        {
            _listView.ItemsSource = vm.ShelfMovementCollection;
            // No more-pages flag is checked here: each time the last item appears, the view model
            // is asked again, and any limit is left to UpdateShelfMovementLinesCollection. An
            // empty or non-list source is skipped.
            _listView.ItemAppearing += async (sender, e) =>
            {
                if (!(_listView.ItemsSource is IList collection) || collection.Count == 0)
                    return;

                if (e.Item != collection[collection.Count - 1])
                    return;

                await vm.UpdateShelfMovementLinesCollection();
            };

            var listViewFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = _listView
            };

            _slListView.Children.Add(listViewFrame);
        }

        /// <summary>
        /// Empty hook that subclasses can override to attach handlers.
        /// </summary>
        protected virtual void LoadEvents()
        {
            
        }
    }
}

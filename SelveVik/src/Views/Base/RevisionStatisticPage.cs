/*
 * Builds a Xamarin.Forms page that lists the statistic lines of one revision header under a fixed
 * two-column caption row. The constructor must create the view model before building the controls,
 * because the list binds to the view model's collection while the controls are built. The
 * collection is refreshed each time the page appears. Further pages are loaded as the user scrolls
 * to the last row. A secondary "Изход" toolbar item pushes the login page.
 */
using SelveVik.Services.Models.Revisions;
using SelveVik.UserInterface.ListViews;
using SelveVik.ViewModels.DocumentPage;
using SelveVik.Views.Login;
using System;
using System.Collections;
using Xamarin.Forms;

namespace SelveVik.Views.Base
{
    public class RevisionStatisticPage : BaseContentPage
    {
        ToolbarItem _tbExit;
        RevisionStatisticPageViewModel vm;

        /// <summary>
        /// Kept so that LoadViewModel can pass it to the view model, since that method takes no
        /// arguments.
        /// </summary>
        RevisionHeader revisionHeader;

        /// <summary>
        /// Horizontal container that LoadDocumentsListViewControls fills with the framed list; it
        /// sits under the caption frame in the main stack.
        /// </summary>
        protected StackLayout _slListView = new StackLayout { Orientation = StackOrientation.Horizontal };
        RevisionStatisticListView _listView = new RevisionStatisticListView();

        public RevisionStatisticPage(RevisionHeader revisionHeader)
        {
            Title = $"Справка - {revisionHeader.DocumentNo}";

            this.revisionHeader = revisionHeader;

            // Must run first: LoadDocumentsListViewControls reads vm.RevisionLinesCollection, and
            // vm is still null before this call.
            LoadViewModel();
            LoadMainControls();
            LoadEvents();
            LoadToolBarItems();
        }

        protected async override void OnAppearing()
        {
            // Because the method is async void, base.OnAppearing runs only after this reload
            // finishes.
            await vm.UpdateRevisionLinesCollection();
            base.OnAppearing();
        }

        void LoadToolBarItems()
        {
            // tbExit
            _tbExit = new ToolbarItem
            {
                Text = "Изход",
                Order = ToolbarItemOrder.Secondary,
                Priority = 0,
                IsEnabled = true
            };

            this.ToolbarItems.Add(_tbExit);

            _tbExit.Clicked += async (sender, e) =>
            {
                // Pushes the login page on top of this one instead of popping back, so this page
                // stays on the stack.
                await this.Navigation.PushAsync(new GoToLogin());
            };
        }

        protected virtual void LoadViewModel()
        {
            BindingContext = vm = new RevisionStatisticPageViewModel(Navigation, revisionHeader);
        }

        /// <summary>
        /// The caption grid splits the width 70/30 into a bold code caption and a centred mark
        /// caption.
        /// </summary>
        void LoadMainControls()
        {
            //MAIN GRID
            Grid grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(0.70, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(0.30, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"]
            };

            var lblCodeCaption = new Label
            {
                Text = "Код. №",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(3, 6, 0, 6)
            };

            var lblMarkCaption = new Label
            {
                Text = "Марк.",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            };

            grid.Children.Add(lblCodeCaption, 0, 0);
            grid.Children.Add(lblMarkCaption, 1, 0);

            Frame frame = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = grid
            };

            LoadDocumentsListViewControls();

            //MAIN STACK
            StackLayout stackLayout = new StackLayout
            { Style = (Style)Application.Current.Resources["mainContentStackLayout"] };
            stackLayout.Children.Add(frame);
            stackLayout.Children.Add(_slListView);

            //PAGE STACK
            this.Content = stackLayout;
        }

        protected virtual void LoadDocumentsListViewControls()
        {
            _listView.ItemsSource = vm.RevisionLinesCollection;

            // Loads the next page only when the row being shown is the last item. For example,
            // with 20 items only index 19 triggers a load, and only while vm.loadMorePages is
            // true. A source that is empty or is not an IList does nothing.
            _listView.ItemAppearing += async (sender, e) =>
            {
                if (!(_listView.ItemsSource is IList collection) || collection.Count == 0)
                    return;

                if (e.Item != collection[collection.Count - 1])
                    return;

                if (vm.loadMorePages)
                    await vm.UpdateRevisionLinesCollection();
            };

            Frame frame = new Frame
            {
                Style = (Style)Application.Current.Resources["frameListViewStyle"],
                Content = _listView
            };

            _slListView.Children.Add(frame);
        }
        /// <summary>
        /// Empty hook for subclasses, called after the controls are built and before the toolbar
        /// items are added.
        /// </summary>
        protected virtual void LoadEvents() { }
    }
}

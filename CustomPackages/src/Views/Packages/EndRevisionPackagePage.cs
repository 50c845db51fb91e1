/*
 * Shows the items with differing quantities for one box in a list bound to the view model's
 * ItemsCollection, with a button bound to EndRevisionCommand. A caller gets the outcome by
 * awaiting the Task from ReturnPageResult. When the view model raises SetPageResult, the handler
 * completes that task with the given bool and clears it. Each time the page appears, it subscribes
 * to that event and awaits the view model building the collection.
 */
using CustomPackages.Resources;
using CustomPackages.UserInterface.ListViews;
using CustomPackages.UserInterface.ListViews.Models;
using CustomPackages.ViewModels.Packages;
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using FAIconOperations = SelveVik.Helpers.Fonts.FAOperations;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Documents;
using SelveVik.Views.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CustomPackages.Views.Packages
{
    public class EndRevisionPackagePage : BaseContentPage
    {
        #region Controls
        /// <summary>
        /// Horizontal container that LoadDocumentsListViewControls fills with the framed list view;
        /// it sits between the info banner and the button in stackMain.
        /// </summary>
        private StackLayout slListView = new StackLayout
        {
            Orientation = StackOrientation.Horizontal
        };
        private EndRevisionPackageListView lvItems = new EndRevisionPackageListView();
        #endregion

        #region Objects
        private EndRevisionPackagePageViewModel vm;
        private List<ItemInBox> itemWithDiffQty;
        protected BoxVelvaLix currentBox;
        #endregion

        #region Fields
        /// <summary>
        /// Null while no caller is waiting. ReturnPageResult creates it, and SetPageResult
        /// completes it and sets it back to null.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;
        #endregion

        #region Constructors
        public EndRevisionPackagePage(BoxVelvaLix currentBox, List<ItemInBox> itemWithDiffQty)
        {
            Title = "Приключи ревизия";
            this.itemWithDiffQty = itemWithDiffQty;
            this.currentBox = currentBox;
            LoadViewModel();
            LoadMainControls();
            LoadEvents();
        }

        private void LoadViewModel()
        {
            // The view model receives the same box and item list that the page shows, and binding
            // paths such as EndRevisionCommand resolve against it.
            BindingContext = vm = new EndRevisionPackagePageViewModel(Navigation, currentBox, itemWithDiffQty);
        }
        #endregion

        #region Methods
        /// <summary>
        /// The handler is attached before the await, so a result raised while the collection is
        /// being built still reaches SetPageResult. base.OnAppearing runs only after
        /// CreateUpdatePageCollection finishes.
        /// </summary>
        protected override async void OnAppearing()
        {
            vm.SetPageResult += SetPageResult;
            await vm.CreateUpdatePageCollection();
            base.OnAppearing();
        }

        private void LoadMainControls()
        {
            Grid grdInfo = new Grid
            {
                Padding = new Thickness(5, 5),
                BackgroundColor = Color.White,
                ColumnDefinitions =
                {
                  new ColumnDefinition { Width = GridLength.Auto },
                  new ColumnDefinition { Width = GridLength.Auto },
                },
                RowDefinitions =
                {
                  new RowDefinition { Height = GridLength.Auto },
                }
            };
            RoundCornersEffect.SetCornerRadius(grdInfo, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));
            Image imgInfo = new Image()
            {
                Source = FAIconOperations.GetFontImageSource("\uF05A", (Color)Application.Current.Resources["colorAccentLightBlue"], 28),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 20,
                HeightRequest = 20,
            };
            // The banner text includes the number of the box under revision.
            Label lblInfo = new Label
            {
                Text = $"Справка за разлики в пакет: {currentBox.BoxNo}",
                LineHeight = 1,
                FontSize = 15,
                LineBreakMode = LineBreakMode.WordWrap
            };
            grdInfo.Children.Add(imgInfo, 0, 0);
            grdInfo.Children.Add(lblInfo, 1, 0);


            Grid grdMain = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                ColumnSpacing = 2,
                RowSpacing = 2,
                ColumnDefinitions =
                {
                  new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                  new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                },
                RowDefinitions =
                {
                  new RowDefinition { Height = GridLength.Auto }
                }
            };


            // Must run after LoadViewModel, because it reads vm.ItemsCollection; the constructor's
            // call order guarantees this.
            LoadDocumentsListViewControls();

            Button btnEndRevision = new Button
            {
                Text = CustomPackages.Resources.PackagesResource.End,
                TextTransform = TextTransform.Uppercase,
                Margin = new Thickness { Bottom = 15 },
                Padding = new Thickness { Top = 5, Left = 5, Right = 5, Bottom = 5 },
                BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                TextColor = Color.White,
                CornerRadius = 6,
                HeightRequest = 38,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontSize = 14,
            };
            btnEndRevision.SetBinding(Button.CommandProperty, "EndRevisionCommand");

            StackLayout stackButton = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children =
                {
                    btnEndRevision
                }
            };

            StackLayout stackMain = new StackLayout
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                Children =
                {
                    grdInfo,
                    slListView,
                    stackButton
                }
            };
            Content = stackMain;
        }

        private void LoadDocumentsListViewControls()
        {
            // Assigned once rather than bound, so the list keeps showing this collection instance;
            // if the view model later replaces ItemsCollection with a new object, the list does
            // not see it.
            lvItems.ItemsSource = vm.ItemsCollection;
            var frameMainListView = new Frame { Style = (Style)Xamarin.Forms.Application.Current.Resources["frameListViewStyle"] };
            frameMainListView.Content = lvItems;
            slListView.Children.Add(frameMainListView);
        }

        private void LoadEvents()
        {
        }

        /// <summary>
        /// Each call replaces any pending source, so only the Task returned by the latest call can
        /// be completed by SetPageResult.
        /// </summary>
        public Task<bool> ReturnPageResult()
        {
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// For example, SetPageResult(true) completes the awaited Task with true. A second call
        /// then finds the field null and does nothing, so SetResult is never called twice on one
        /// source.
        /// </summary>
        private void SetPageResult(bool result)
        {
            if (_taskCompletionSource != null)
            {
                _taskCompletionSource.SetResult(result);
                _taskCompletionSource = null;
            }
        }

        #endregion
    }
}

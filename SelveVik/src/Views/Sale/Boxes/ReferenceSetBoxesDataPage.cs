/*
 * Shows a document's boxes in a framed list under a four-column header of height, width, length
 * and weight, with a Finished button bound to SaveBoxesCommand. The constructor stores the
 * document header, lines, box list and difference-ending type, then builds the view model,
 * controls, event hooks and toolbar in that order. The view model must exist first because the
 * list reads its BoxesCollection. Each appearance rebuilds the boxes collection and lets an
 * Enter-key message save the boxes until the page disappears. The virtual loaders let derived
 * pages replace the view model, list area or events.
 */
using Acr.UserDialogs;
using SelveVik.CustomControls.Effects;
using SelveVik.Models.Documents.Enums;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Boxes;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.UserInterface.ListViews;
using SelveVik.ViewModels.DocumentPage.SalePage.BoxesPage;
using SelveVik.Views.Base;
using SelveVik.Views.Login;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SelveVik.Views.Sale.Boxes
{
    public class ReferenceSetBoxesDataPage : BaseContentPage
    {
        private ToolbarItem tbExit;

        protected ReferenceSetBoxesDataPageViewModel vm;
        protected Document documentHeader;
        protected GetDocumentLinesResultModel documentLines;
        protected List<Box> allBoxes;
        public EndingWithDifferencesTypes endingWithDifferencesType;
        /// <summary>
        /// Initialized with the field, before the constructor body runs, so it already exists when
        /// LoadMainControls places it and LoadDocumentsListViewControls fills it.
        /// </summary>
        protected StackLayout slListView = new StackLayout { Orientation = StackOrientation.Horizontal };

        ReferenceBoxesListView lvReference = new ReferenceBoxesListView();

        public ReferenceSetBoxesDataPage(Document documentHeader, List<Box> allBoxes, GetDocumentLinesResultModel documentLines,
                                         EndingWithDifferencesTypes endingWithDifferencesType)
        {
            this.documentHeader = documentHeader;
            this.documentLines = documentLines;
            this.endingWithDifferencesType = endingWithDifferencesType;
            this.allBoxes = allBoxes;

            Title = BoxesResources.ReferenceBox;

            // These loaders run from the base constructor, so overrides of the virtual ones
            // execute before a derived class's constructor body and see only fields assigned here
            // or in field initializers.
            LoadViewModel();
            LoadMainControls();
            LoadEvents();
            LoadToolBarItems();
        }

        protected override void OnAppearing()
        {
            // Called on every appearance, including when returning to this page from one pushed on
            // top of it, and before the Enter subscription is made.
            vm.CreateBoxesCollection();

            // Any sender of this message with type object triggers a save while the page is
            // visible; it calls vm.SaveBoxes directly rather than going through the Finished
            // button's SaveBoxesCommand.
            MessagingCenter.Subscribe<object>(this, Commons.Constants.MessageCenters.MessagingCallback_PressedButton_Enter, async (obj) =>
            {
                await vm.SaveBoxes();
            });
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Without this, a page left lower in the stack would still save its boxes when Enter
            // is pressed on another page.
            MessagingCenter.Unsubscribe<object>(this, Commons.Constants.MessageCenters.MessagingCallback_PressedButton_Enter);
            base.OnDisappearing();
        }

        
        private void LoadToolBarItems()
        {
            tbExit = new ToolbarItem
            {
                Text = SharedResources.Exit,
                Order = ToolbarItemOrder.Secondary,
                Priority = 0,
                IsEnabled = true
            };

            ToolbarItems.Add(tbExit);

            tbExit.Clicked += async (sender, e) =>
            {
                // Pushes the exit confirmation page on top of this one; its answer decides whether
                // navigation returns to the root.
                await Navigation.PushAsync(new GoToLogin());
            };
        }

        protected virtual void LoadViewModel()
        {
            // Must run before LoadDocumentsListViewControls, which reads vm.BoxesCollection; an
            // override must assign vm for the same reason unless that method is overridden too.
            BindingContext = vm = new ReferenceSetBoxesDataPageViewModel(Navigation, documentHeader, allBoxes, documentLines, endingWithDifferencesType);
        }

        private void LoadMainControls()
        {
            #region Header

            // Four equal quarter-width columns, one per dimension, with no spacing between them;
            // only the first label gets a left margin of 3.
            var grdLabels = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources[StaticResourceKeys.BackgroundColorPrimary],
                ColumnSpacing = 0,
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
            };

            Label lblHeight = new Label
            {
                Text = BoxesResources.Height,
                TextColor = (Color)Application.Current.Resources[StaticResourceKeys.TextColorPrimaryDark],
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(3, 6, 0, 6)
            };
            Label lblWidth = new Label
            {
                Text = BoxesResources.Width,
                TextColor = (Color)Application.Current.Resources[StaticResourceKeys.TextColorPrimaryDark],
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 6, 0, 6)
            };
            Label lblLength = new Label
            {
                Text = BoxesResources.Length,
                TextColor = (Color)Application.Current.Resources[StaticResourceKeys.TextColorPrimaryDark],
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 6, 0, 6)
            };
            Label lblWeight = new Label
            {
                Text = BoxesResources.Weight,
                TextColor = (Color)Application.Current.Resources[StaticResourceKeys.TextColorPrimaryDark],
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 6, 0, 6)
            };

            grdLabels.Children.Add(lblHeight, 0, 0);
            grdLabels.Children.Add(lblWidth, 1, 0);
            grdLabels.Children.Add(lblLength, 2, 0);
            grdLabels.Children.Add(lblWeight, 3, 0);

            var frmHeader = new Frame
            {
                Style = (Style)Application.Current.Resources[StaticResourceKeys.FrameListViewStyle],
                Content = grdLabels
            };
            #endregion

            // Fills slListView before it is added to the main stack below.
            LoadDocumentsListViewControls();

            var btnSaveBoxes = new Button
            {
                Text = SharedResources.Finished,
                TextTransform = TextTransform.Uppercase,
                FontSize = 14,
                Padding = new Thickness { Top = 5, Left = 5, Right = 5, Bottom = 5 },
                BackgroundColor = (Color)Application.Current.Resources[StaticResourceKeys.ColorAccentLightBlue],
                TextColor = Color.White,
                CornerRadius = 6,
                HeightRequest = 38,
                HorizontalOptions = LayoutOptions.Center
            };

            btnSaveBoxes.SetBinding(Button.CommandProperty, nameof(ReferenceSetBoxesDataPageViewModel.SaveBoxesCommand));

            // Vertical order is header frame, list container, then the Finished button.
            var grdMain = new StackLayout { Style = (Style)Application.Current.Resources[StaticResourceKeys.MainContentStackLayout] };
            grdMain.Children.Add(frmHeader);
            grdMain.Children.Add(slListView);
            grdMain.Children.Add(btnSaveBoxes);

            Content = grdMain;
        }

        protected virtual void LoadDocumentsListViewControls()
        {
            // The list is given vm.BoxesCollection as it is at construction; ItemsSource is
            // assigned once here, not on later appearances.
            lvReference.ItemsSource = vm.BoxesCollection;

            Frame frmListView = new Frame
            {
                Style = (Style)Application.Current.Resources[StaticResourceKeys.FrameListViewStyle],
                Content = lvReference
            };

            // slListView is horizontal, so anything else an override adds to it sits beside this
            // frame.
            slListView.Children.Add(frmListView);
        }

        /// <summary>
        /// Empty hook for derived pages; it runs after the controls are built, so an override can
        /// work with the protected members already in place.
        /// </summary>
        protected virtual void LoadEvents()
        {
        }
    }
}

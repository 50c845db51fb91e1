/*
 * Builds, in code, a page for finishing the check of a purchase document, given the document
 * header and its lines. The constructor creates the view model and sets it as BindingContext. It
 * then builds the controls, whose texts, commands and visibility are all bound by name to that
 * view model. It has two panels: a line list with three barcode action buttons, and a closing
 * panel with a finish button. Two view-model flags choose which panel shows. A caller can await
 * ReturnPageResult; that task completes when the view model raises SetPageResult, which the page
 * subscribes to each time it appears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CustomPackages.Resources;
using CustomPackages.UserInterface.ListViews;
using CustomPackages.UserInterface.ListViews.Models;
using CustomPackages.ViewModels.Packages;
using CustomPackages.ViewModels.Purchase;
using SelveVik.CustomControls.Effects;
using FAIconOperations = SelveVik.Helpers.Fonts.FAOperations;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Documents;
using SelveVik.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomPackages.Views.Purchase
{
    public class EndPurchaseDirectPage : BaseContentPage
    {

        /// <summary>
        /// Created once in LoadViewModel; every SetBinding path below is resolved against this
        /// instance, because it is also the BindingContext.
        /// </summary>
        EndPurchaseDirectPageViewModel vm;

        /// <summary>
        /// Handed to the view model and also read directly for DocumentNo in the closing panel's
        /// message.
        /// </summary>
        protected Document documentHeader;
        protected List<DocumentLineItem> documentLines;

        /// <summary>
        /// Horizontal holder for the framed line list; it is filled by
        /// LoadDocumentsListViewControls and placed inside slMainContent.
        /// </summary>
        StackLayout slListView = new StackLayout()
        { Orientation = StackOrientation.Horizontal };
        EndPurchaseDirectPageListView lvItems = new EndPurchaseDirectPageListView();

        public EndPurchaseDirectPage(Document documentHeader, List<DocumentLineItem> documentLines)
        {
            Title = "Приключи документ";

            this.documentHeader = documentHeader;
            this.documentLines = documentLines;

            // Order matters: LoadMainControls reads vm.DocumentLinesCollection through
            // LoadDocumentsListViewControls, so the view model must exist first.
            LoadViewModel();
            LoadMainControls();
            LoadEvents();
        }

        void LoadViewModel()
        {
            // Assigning BindingContext before any control is built means each binding takes its
            // value as soon as SetBinding is called.
            BindingContext = vm = new EndPurchaseDirectPageViewModel(Navigation, this.documentHeader, this.documentLines);
        }


        protected override async void OnAppearing()
        {
            // Subscribed before the collection load is awaited, so a result raised while loading
            // still reaches SetPageResult.
            vm.SetPageResult += SetPageResult;
            // OnAppearing is async void, so base.OnAppearing runs only after the collection has
            // been built.
            await vm.CreateUpdatePageCollection();
            base.OnAppearing();
        }

        void LoadMainControls()
        {
            #region InfoBox
            // Two auto-width columns: the info icon in column 0 and the bound message in column 1.
            Grid infoGrid = new Grid
            {
                Padding = new Thickness(5, 5),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto }
                }
            };
            RoundCornersEffect.SetCornerRadius(infoGrid, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            infoGrid.Children.Add(
                new Image
                {
                    Source = FAIconOperations.GetFontImageSource("\uF05A", color: (Color)Application.Current.Resources["colorAccentLightBlue"], 28),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 20,
                    HeightRequest = 20
                }, 0, 0);
            Label infoLabel = new Label
            {
                LineHeight = 1,
                FontSize = 15,
                LineBreakMode = LineBreakMode.WordWrap
            };
            // The message comes from vm.LabelInfoPage, so the view model can change it after the
            // page is built.
            infoLabel.SetBinding(Label.TextProperty, nameof(vm.LabelInfoPage));
            infoGrid.Children.Add(infoLabel, 1, 0);
            #endregion

            #region InfoBox 2
            // Info box for the closing panel; unlike the first one, its message is fixed text
            // rather than bound.
            Grid infoGrid2 = new Grid
            {
                Padding = new Thickness(5, 5),
                BackgroundColor = Color.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto }
                }
            };
            RoundCornersEffect.SetCornerRadius(infoGrid2, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            infoGrid2.Children.Add(
                new Image
                {
                    Source = FAIconOperations.GetFontImageSource("\uF05A", color: (Color)Application.Current.Resources["colorAccentLightBlue"], 28),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 20,
                    HeightRequest = 20
                }, 0, 0);
            // The document number is joined into the text once, at build time; later changes to
            // documentHeader.DocumentNo are not shown.
            infoGrid2.Children.Add(new Label
            {
                Text = "Моля, приключете проверката на документ: " + documentHeader.DocumentNo + "!",
                LineHeight = 1,
                FontSize = 17,
                LineBreakMode = LineBreakMode.WordWrap
            }, 1, 0);
            #endregion
            // Puts the framed list into slListView, which slMainContent places between the info
            // box and the buttons.
            LoadDocumentsListViewControls();

            // Three star columns of equal weight (0.33 each), so each button cell gets a third of
            // the width whatever the screen size.
            Grid newItemGrid = new Grid()
            {
                Padding = new Thickness(5, 5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.33, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.33, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.33, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto }
                }
            };
            Button addBarcodeBtn = new Button
            {
                Text = "Добави баркод",
                FontSize = 13,
                Padding = new Thickness
                {
                    Top = 5,
                    Left = 5,
                    Right = 5,
                    Bottom = 5
                },
                BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                TextColor = Color.White,
                CornerRadius = 6,
                HeightRequest = 42,
                HorizontalOptions = LayoutOptions.Center
            };
            // None of the buttons has a Clicked handler; what each one does rests only on the
            // bound view-model command.
            addBarcodeBtn.SetBinding(Button.CommandProperty, nameof(vm.AddBarcodeCommand));
            Button missingBarcodeBtn = new Button
            {
                Text = "Липсва баркод",
                FontSize = 13,
                Padding = new Thickness
                {
                    Top = 5,
                    Left = 5,
                    Right = 5,
                    Bottom = 5
                },
                BackgroundColor = (Color)Application.Current.Resources["colorAccentRed"],
                TextColor = Color.White,
                CornerRadius = 6,
                HeightRequest = 42,
                HorizontalOptions = LayoutOptions.Center
            };
            missingBarcodeBtn.SetBinding(Button.CommandProperty, nameof(vm.MissingBarcodeCommand));
            Button addMissingItemBtn = new Button
            {
                Text = "Ненамерен",
                FontSize = 13,
                Padding = new Thickness
                {
                    Top = 5,
                    Left = 5,
                    Right = 5,
                    Bottom = 5
                },
                BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                TextColor = Color.White,
                CornerRadius = 6,
                HeightRequest = 42,
                HorizontalOptions = LayoutOptions.Center
            };
            addMissingItemBtn.SetBinding(Button.CommandProperty, nameof(vm.AddMissingItemCommand));

            // Column order from left to right: add barcode, missing barcode, not found.
            newItemGrid.Children.Add(addBarcodeBtn, 0, 0);
            newItemGrid.Children.Add(missingBarcodeBtn, 1, 0);
            newItemGrid.Children.Add(addMissingItemBtn, 2, 0);

            // EndAndExpand and the 15-unit bottom margin push the finish button to the bottom of
            // its panel.
            Button endDocumentBtn = new Button()
            {
                Text = "Приключи",
                TextTransform = TextTransform.Uppercase,
                FontSize = 14,
                Margin = new Thickness { Bottom = 15 },
                Padding = new Thickness
                {
                    Top = 5,
                    Left = 5,
                    Right = 5,
                    Bottom = 5
                },
                BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                TextColor = Color.White,
                CornerRadius = 6,
                HeightRequest = 38,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            endDocumentBtn.SetBinding(Button.CommandProperty, nameof(vm.EndDocumentCommand));

            StackLayout newItemStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children = {
                    newItemGrid
                }
            };

            StackLayout endDocumentStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children = {
                    endDocumentBtn
                }
            };

            // The initial IsVisible = false is overridden at once by the binding below, since
            // BindingContext is already set.
            StackLayout slMainContent = new StackLayout
            {
                IsVisible = false,
                Children = {
                    infoGrid,
                    slListView, newItemStackLayout
                }
            };
            // vm.IsVisibleslContentMain and vm.IsVisibleslEndDocument are separate flags. Nothing
            // here keeps them exclusive, so the view model alone decides whether one panel, both
            // or neither is shown.
            slMainContent.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleslContentMain));

            StackLayout slEndDocumentViewContent = new StackLayout
            {
                IsVisible = false,
                Children = {
                    infoGrid2,
                    endDocumentStackLayout
                }
            };
            slEndDocumentViewContent.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleslEndDocument));

            Content = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                Children = {
                    slMainContent, slEndDocumentViewContent
                }
            };
        }

        void LoadDocumentsListViewControls()
        {
            // ItemsSource is assigned directly, not bound. The list therefore follows only changes
            // made inside this same collection object; if the view model later replaced the
            // property with a new instance, the list would not see it.
            lvItems.ItemsSource = vm.DocumentLinesCollection;
            
            Frame lvFrame = new Frame { Style = (Style)Application.Current.Resources["frameListViewStyle"] };
            lvFrame.Content = lvItems;

            slListView.Children.Add(lvFrame);
        }


        void LoadEvents()
        {
        }

        /// <summary>
        /// Holds the pending result for the latest ReturnPageResult call; it is null when no caller
        /// is waiting.
        /// </summary>
        TaskCompletionSource<bool> _taskCompletionSource;
        /// <summary>
        /// Return page task result
        /// </summary>
        public Task<bool> ReturnPageResult()
        {
            // Each call creates a new source, so only the task from the most recent call is
            // completed by SetPageResult.
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }

        private void SetPageResult(bool result)
        {
            // A result raised when no caller is waiting is dropped.
            if (_taskCompletionSource != null)
            {
                _taskCompletionSource.SetResult(result);
                // Cleared after completion so a second raise skips SetResult. Calling SetResult on
                // an already completed source throws InvalidOperationException.
                _taskCompletionSource = null;
            }
        }
    }
}

/*
 * Builds, in code, a Xamarin.Forms page where the user enters box data for a sale document: a box
 * count, a box type from a picker, and height, width, length and weight. The constructor stores
 * the document header, lines and ending type, makes SetBoxesDataPageViewModel the binding context,
 * then builds controls and wires events. That order matters because the picker reads
 * vm.BoxesCollection while being built. Entries bind two-way to view model properties, panels bind
 * visibility to its flags, and buttons bind its commands. Completed and selection events call view
 * model methods directly, and the view model can request weight focus through its FocusEntryWeight
 * event.
 */
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using SelveVik.Helpers.Fonts;
using SelveVik.Models.Documents.Enums;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Boxes;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.ViewModels.DocumentPage.SalePage.BoxesPage;
using SelveVik.Views.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.Views.Documents.Sale.Boxes
{
    public class SetBoxesDataPage : BaseContentPage
    {
        #region Variables

        /// <summary>
        /// First input on the page and the one focused when it appears. Its Text binding and
        /// Completed handler are attached in LoadEvents rather than here, so a subclass that
        /// overrides LoadEvents without calling base leaves it unbound.
        /// </summary>
        CustomEntry enCountOfBoxes = new CustomEntry
        {
            FontSize = 17,
            TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            CornerRadius = 6,
            Keyboard = Keyboard.Telephone,
            IsCurvedCornersEnabled = true,
            BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"] ,
            HorizontalTextAlignment = TextAlignment.Center,
            HeightRequest = 38,
            PlaceholderColor = Color.Gray,
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness { Top = 0, Left = 10, Right = 10, Bottom = 5 },
        };
        /// <summary>
        /// This is kept as a field, unlike the other dimension entries, so FocusEntryWeight can
        /// focus it. Its label and unit do not bind IsVisibleElement, so weight stays visible while
        /// the other dimensions hide.
        /// </summary>
        CustomEntry enWeight = new CustomEntry
        {
            FontSize = 17,
            TextColor = Color.FromHex("#898e91"),
            CornerRadius = 6,
            Keyboard = Keyboard.Numeric,
            IsCurvedCornersEnabled = true,
            BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
            HorizontalTextAlignment = TextAlignment.Center,
            HeightRequest = 38,
            PlaceholderColor = Color.Gray,
            FontAttributes = FontAttributes.Bold,
        };

        /// <summary>
        /// Bottom navigation bar, created empty as a field. The constructor adds its three columns
        /// and one row, and LoadArrowButtons later fills those cells and binds its visibility.
        /// </summary>
        public Grid gridArrowBtn = new Grid
        {
            Padding = new Thickness(5, 5),
            BackgroundColor = Color.White,

        };

        /// <summary>
        /// Assigned only in LoadViewModel, which also makes it the BindingContext. Every other
        /// method reads it, so it must be set before LoadMainControls and LoadEvents run.
        /// </summary>
        SetBoxesDataPageViewModel vm;

        /// <summary>
        /// Passed through to the view model; the page itself only holds it between the constructor
        /// and LoadViewModel.
        /// </summary>
        Document documentHeader;

        /// <summary>
        /// Passed through to the view model unchanged.
        /// </summary>
        GetDocumentLinesResultModel documentLines;

        /// <summary>
        /// Passed through to the view model with the header and lines.
        /// </summary>
        public EndingWithDifferencesTypes endingWithDifferencesType;

        #endregion

        /// <summary>
        /// The three arguments are stored in fields before LoadViewModel runs, because that method
        /// builds the view model from the fields, not from the parameters.
        /// </summary>
        public SetBoxesDataPage(Document documentHeader, GetDocumentLinesResultModel documentLines, EndingWithDifferencesTypes endingWithDifferencesType)
        {
            #region gridArrowBtn

            // Star widths are relative, so 0.25, 0.50 and 0.25 split the bar 1:2:1. On a
            // 400-unit-wide bar that gives 100, 200 and 100 for previous, counter and next.
            gridArrowBtn.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            gridArrowBtn.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.50, GridUnitType.Star) });
            gridArrowBtn.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            // One auto-height row, so the bar is as tall as its tallest child.
            gridArrowBtn.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            #endregion

            Title = BoxesResources.SetBoxesDataPageTitle;

            this.documentHeader = documentHeader;
            this.documentLines = documentLines;
            this.endingWithDifferencesType = endingWithDifferencesType;

            // Must come first: LoadMainControls reads vm.BoxesCollection for the picker, and every
            // handler wired in LoadMainControls and LoadEvents calls vm.
            LoadViewModel();
            LoadMainControls();
            LoadEvents();
        }

        /// <summary>
        /// Declared async void as an override of a void method, so exceptions from
        /// CreatePageCollection are not returned to the caller.
        /// </summary>
        protected async override void OnAppearing()
        {
            // Queued on the main thread and not awaited, so the count entry gets focus about 250
            // ms later whether or not CreatePageCollection has finished. The delay gives the page
            // time to be shown before the focus request.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(250);
                enCountOfBoxes.Focus();
            });
            // Awaited before the FocusEntryWeight subscription, so weight focus requests are
            // handled only once the page collection has been built.
            await vm.CreatePageCollection();
            vm.FocusEntryWeight += FocusEntryWeight;
            // Runs after the awaited call, so the base class appearing logic waits for
            // CreatePageCollection.
            base.OnAppearing();
        }

        /// <summary>
        /// Handler for the view model's FocusEntryWeight event. A true argument moves focus to the
        /// weight entry; false does nothing.
        /// </summary>
        private void FocusEntryWeight(bool obj)
        {
            if (obj)
            {
                // Uses the same 250 ms main-thread delay as the initial focus, so the request is
                // made after the current UI update has run.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(250);
                    enWeight.Focus();
                });
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply its own view model; an override must still set both vm
        /// and BindingContext, or the bindings and handlers below have nothing to work on.
        /// </summary>
        protected virtual void LoadViewModel()
        {
            BindingContext = vm = new SetBoxesDataPageViewModel(Navigation, documentHeader, documentLines, endingWithDifferencesType);
        }
        private void LoadMainControls()
        {
            #region Grid

            #region Count of Boxes
            // Heading above the count entry; TextTransform shows it in upper case whatever the
            // resource text is.
            Label lblCountOfBoxesText = new Label
            {
                Text = BoxesResources.ChoiceCountOfBoxes,
                FontSize = 15,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                HorizontalTextAlignment = TextAlignment.Center,
                Padding = new Thickness { Top = 5, Left = 5, Right = 5, Bottom = 5 },
                TextTransform = TextTransform.Uppercase,
                FontAttributes = FontAttributes.Bold
            };
            StackLayout lblCountOfBoxesText_Entry = new StackLayout
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children = { lblCountOfBoxesText, enCountOfBoxes }
            };
            RoundCornersEffect.SetCornerRadius(lblCountOfBoxesText_Entry, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            // The whole count panel, heading and entry, is shown or hidden by the view model's
            // IsVisibleStackLayoutCountOfBoxes.
            lblCountOfBoxesText_Entry.SetBinding(IsVisibleProperty, "IsVisibleStackLayoutCountOfBoxes");

            // ItemsSource is read once from vm.BoxesCollection here. Each item is shown by its
            // Description property.
            var pickerBoxes = new Picker
            {
                Title = BoxesResources.ChoiceTypeOfBoxes,
                TitleColor = (Color)Application.Current.Resources["ColorAccentLightBlue"],
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 38,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness { Top = 0, Left = 10, Right = 10, Bottom = 5 },
                ItemsSource = vm.BoxesCollection,
                ItemDisplayBinding = new Binding("Description")
            };
            // The selected index is bound to SelectedIndexOfBox with the default mode, so the view
            // model can set or read the current box by index.
            pickerBoxes.SetBinding(Picker.SelectedIndexProperty, "SelectedIndexOfBox");
            pickerBoxes.SetBinding(IsVisibleProperty, "IsVisibleElement");
            // The async lambda lets the handler await UpdateSelectedBoxData; errors thrown there
            // are not passed back to the event source.
            pickerBoxes.SelectedIndexChanged += async (sender, e) => await SelectedBox_SelectedIndexChanged(sender, e);
            #endregion

            #region ScrollViewDimentions
            #region ScrollViewDimentions_Grid

            // Four-row, three-column form: a caption, an entry and a unit label for height, width,
            // length and weight in that row order.
            Grid scrollViewDimentions_Grid = new Grid
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            RoundCornersEffect.SetCornerRadius(scrollViewDimentions_Grid, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));
            // Columns split 45:45:10, so on a 400-unit-wide grid the caption and entry columns get
            // 180 each and the unit column 40.
            scrollViewDimentions_Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.45, GridUnitType.Star) });
            scrollViewDimentions_Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.45, GridUnitType.Star) });
            scrollViewDimentions_Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.10, GridUnitType.Star) });
            scrollViewDimentions_Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            scrollViewDimentions_Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            scrollViewDimentions_Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            scrollViewDimentions_Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Unit label for the height row, built from BoxesResources.Sm with a trailing dot;
            // width and length reuse the same text.
            Label lblHeight = new Label
            {
                Text = BoxesResources.Sm + ".",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            lblHeight.SetBinding(IsVisibleProperty, "IsVisibleElement");


            Label lblWidth = new Label
            {
                Text = BoxesResources.Sm + ".",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],

            };

            lblWidth.SetBinding(IsVisibleProperty, "IsVisibleElement");

            Label lblLength = new Label
            {
                Text = BoxesResources.Sm + ".",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],

            };
            lblLength.SetBinding(IsVisibleProperty, "IsVisibleElement");


            // Weight unit label has no IsVisibleElement binding, unlike the other units, so it
            // stays in view with the weight entry.
            Label lblWeight = new Label
            {
                Text = BoxesResources.Kg + ".",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            Label lblHeightText = new Label
            {
                Text = BoxesResources.Height + ":",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            lblHeightText.SetBinding(IsVisibleProperty, "IsVisibleElement");

            // Local rather than a field, since nothing outside this method needs to focus or reach
            // it.
            CustomEntry enHeight = new CustomEntry
            {
                FontSize = 17,
                TextColor = Color.FromHex("#898e91"),
                CornerRadius = 6,
                Keyboard = Keyboard.Numeric,
                IsCurvedCornersEnabled = true,
                BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
            };
            // Two-way binding writes typed text straight into the view model's Height and also
            // reflects values the view model sets there.
            enHeight.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding("Height", BindingMode.TwoWay));
            enHeight.SetBinding(IsVisibleProperty, "IsVisibleElement");


            Label lblWidthText = new Label
            {
                Text = BoxesResources.Width + ":",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            lblWidthText.SetBinding(IsVisibleProperty, "IsVisibleElement");

            CustomEntry enWidth = new CustomEntry
            {
                FontSize = 17,
                TextColor = Color.FromHex("#898e91"),
                CornerRadius = 6,
                Keyboard = Keyboard.Numeric,
                IsCurvedCornersEnabled = true,
                BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
            };
            enWidth.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding("Width", BindingMode.TwoWay));
            enWidth.SetBinding(IsVisibleProperty, "IsVisibleElement");

            Label lblLengthText = new Label
            {
                Text = BoxesResources.Length + ":",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };
            lblLengthText.SetBinding(IsVisibleProperty, "IsVisibleElement");

            CustomEntry enLength = new CustomEntry
            {
                FontSize = 17,
                TextColor = Color.FromHex("#898e91"),
                CornerRadius = 6,
                Keyboard = Keyboard.Numeric,
                IsCurvedCornersEnabled = true,
                BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold
            };
            enLength.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding("Length", BindingMode.TwoWay));
            enLength.SetBinding(IsVisibleProperty, "IsVisibleElement");



            // Weight caption also lacks an IsVisibleElement binding, matching the weight entry and
            // its unit.
            Label lblWeightText = new Label
            {
                Text = BoxesResources.Weight + ":",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };

            // The shared enWeight field gets its binding here, not in its initializer, because
            // binding needs the view model to exist.
            enWeight.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding("Weight", BindingMode.TwoWay));
            // Completing the weight entry calls EntryWeightCompleted; height, width and length
            // have no Completed handlers and only push values through their bindings.
            enWeight.Completed += async (sender, e) => await vm.EntryWeightCompleted();

            // Children.Add takes column then row, so each entry sits in column 1 between its
            // caption in column 0 and its unit in column 2.
            scrollViewDimentions_Grid.Children.Add(lblHeightText, 0, 0);
            scrollViewDimentions_Grid.Children.Add(enHeight, 1, 0);
            scrollViewDimentions_Grid.Children.Add(lblHeight, 2, 0);

            scrollViewDimentions_Grid.Children.Add(lblWidthText, 0, 1);
            scrollViewDimentions_Grid.Children.Add(enWidth, 1, 1);
            scrollViewDimentions_Grid.Children.Add(lblWidth, 2, 1);

            scrollViewDimentions_Grid.Children.Add(lblLengthText, 0, 2);
            scrollViewDimentions_Grid.Children.Add(enLength, 1, 2);
            scrollViewDimentions_Grid.Children.Add(lblLength, 2, 2);

            scrollViewDimentions_Grid.Children.Add(lblWeightText, 0, 3);
            scrollViewDimentions_Grid.Children.Add(enWeight, 1, 3);
            scrollViewDimentions_Grid.Children.Add(lblWeight, 2, 3);

            #endregion

            #region ScrollViewDimentions_BoxStackLayout
            // Groups the picker and the dimension grid into one rounded panel using the shared
            // mainContentStackLayout style.
            StackLayout scrollViewDimentions_BoxStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                Children = { pickerBoxes, scrollViewDimentions_Grid }
            };
            RoundCornersEffect.SetCornerRadius(scrollViewDimentions_BoxStackLayout, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));
            #endregion

            // The whole box panel, with the picker and dimension grid, is shown or hidden as one
            // unit by IsVisibleScrollViewDimensions. Individual fields inside it also bind
            // IsVisibleElement.
            scrollViewDimentions_BoxStackLayout.SetBinding(IsVisibleProperty, "IsVisibleScrollViewDimensions");
            #endregion

            #region OpenReferenceBtn
            // Labelled with the shared Finished text; tapping it runs OpenReferenceCommand.
            // EndAndExpand pushes it toward the bottom of its stack.
            Button openReferenceBtn = new Button
            {
                Text = SharedResources.Finished,
                TextTransform = TextTransform.Uppercase,
                FontSize = 14,
                Margin = new Thickness { Bottom = 15 },
                Padding = new Thickness { Top = 5, Left = 5, Right = 5, Bottom = 5 },
                BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                TextColor = Color.White,
                CornerRadius = 6,
                HeightRequest = 38,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions =LayoutOptions.EndAndExpand
            };
            openReferenceBtn.SetBinding(Button.CommandProperty, "OpenReferenceCommand");
            // Shown only while the view model's IsVisibleBtnReference is true.
            openReferenceBtn.SetBinding(IsVisibleProperty, "IsVisibleBtnReference"); 
            #endregion

            // Fills gridArrowBtn before it is placed in the layout below.
            LoadArrowButtons();

            // The bottom inner stack uses EndAndExpand, so the Finished button and arrow bar stay
            // at the bottom while the two data panels stack from the top.
            StackLayout mainStackLayout = new StackLayout
            {
                Children =
                    {
                        lblCountOfBoxesText_Entry,
                        scrollViewDimentions_BoxStackLayout,
                        new StackLayout
                        {
                            VerticalOptions=LayoutOptions.EndAndExpand,
                            Children=
                            {
                                openReferenceBtn,
                                gridArrowBtn
                            }
                        }
                    },
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
            };

            Content = mainStackLayout;
            #endregion
        }

        /// <summary>
        /// Acts only when the picker's selected item is a Box; a cleared selection (index -1,
        /// SelectedItem null) or a sender that yields a non-Box item makes the pattern fail, and
        /// nothing is sent to the view model.
        /// </summary>
        private async Task SelectedBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (((Picker)sender)?.SelectedItem is Box box)
            {
                await vm.UpdateSelectedBoxData(box);
            }
        }

        /// <summary>
        /// Virtual, so a subclass can replace how the count entry is wired; the count binding lives
        /// here, not in LoadMainControls.
        /// </summary>
        protected virtual void LoadEvents()
        {
            enCountOfBoxes.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding("CountOfBoxes", BindingMode.TwoWay));
            // Pressing Enter or Done on the count entry calls SetCountOfBoxes, which runs after
            // the two-way binding has written CountOfBoxes.
            enCountOfBoxes.Completed += async (sender, e) => await vm.SetCountOfBoxes();
        }


        /// <summary>
        /// Builds the previous, counter and next controls in the three columns the constructor
        /// added to gridArrowBtn; the constructor's column setup must run first.
        /// </summary>
        protected void LoadArrowButtons()
        {
            // The whole bar hides or shows with the view model's IsVisiblePrevNextButtons.
            gridArrowBtn.SetBinding(IsVisibleProperty, "IsVisiblePrevNextButtons");

            // Icon made from a font glyph in the accent colour at size 36; Start aligns it to the
            // left of its quarter-width cell.
            ImageButton btnPrevious = new ImageButton
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                Source = FAOperations.GetFontImageSource("\uF0A8", (Color)Application.Current.Resources["colorAccentLightBlue"], 36)
            };
            btnPrevious.SetBinding(ImageButton.CommandProperty, "BtnArrowPreviousCommand");

            Label lbl = new Label
            {
                FontSize = 19,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The middle label shows whatever the view model exposes as ItemsCount.
            lbl.SetBinding(Label.TextProperty, "ItemsCount");

            // Same icon style as the previous button, aligned to the right of its cell with End.
            ImageButton btnNext = new ImageButton
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                Source = FAOperations.GetFontImageSource("\uF0A9", (Color)Application.Current.Resources["colorAccentLightBlue"], 36)
            };

            // Previous and next only bind commands; stepping between items is handled entirely by
            // the view model.
            btnNext.SetBinding(ImageButton.CommandProperty, "BtnArrowNextCommand");


            // Cells match the 1:2:1 columns: previous left, counter centred in the wide middle,
            // next right.
            gridArrowBtn.Children.Add(btnPrevious, 0, 0);
            gridArrowBtn.Children.Add(lbl, 1, 0);
            gridArrowBtn.Children.Add(btnNext, 2, 0);
        }
    }
}

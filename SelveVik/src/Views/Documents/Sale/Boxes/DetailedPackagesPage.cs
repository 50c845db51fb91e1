/*
 * Builds a Xamarin.Forms page in code for a sale document's boxes and binds each interactive part
 * to a DetailedPackagesPageViewModel. The constructor stores the document header, its lines and
 * the ending-with-differences type. It creates the view model from them and only then builds the
 * controls, because the box picker reads the view model's BoxesCollection while it is being built.
 * When the page appears, it subscribes to the view model's title updates and awaits the view model
 * building its collection and refreshing itself. Visibility of each section and button comes from
 * view model flags, and picking a box sends the chosen Box back to the view model.
 */
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using FAIconOperations = SelveVik.Helpers.Fonts.FAOperations;
using SelveVik.Models.Documents.Enums;
using SelveVik.ViewModels.DocumentPage.SalePage.BoxesPage;
using SelveVik.Views.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.Views.Documents.Sale.Boxes
{
    /// <summary>
    /// The layout lives here and the behaviour in the view model; the two virtual methods let a
    /// subclass replace view model creation and event wiring.
    /// </summary>
    public class DetailedPackagesPage : BaseContentPage
    {
        #region --Attributes--

        private CustomEntry enWeight = new CustomEntry
        {
            TextColor = Color.FromHex("#898e91"),
            FontSize = 17,
            CornerRadius = 6,
            Keyboard = Keyboard.Numeric,
            IsCurvedCornersEnabled = true,
            BorderColor = ((Color)Application.Current.Resources["colorAccentLightBlue"]),
            HorizontalTextAlignment = TextAlignment.Center,
            HeightRequest = 38,
            PlaceholderColor = Color.Gray,
            FontAttributes = FontAttributes.Bold
        };
        public Grid gridArrowBtn;

        #endregion

        #region -- Public properties --

        /// <summary>
        /// Handed to the view model in LoadViewModel, and kept as a field so an overriding
        /// LoadViewModel can reach it too.
        /// </summary>
        public Services.Models.Documents.Document documentHeader;

        public Services.Models.Documents.ResultModels.GetDocumentLinesResultModel documentLines;

        /// <summary>
        /// Passed unchanged to the view model; the page itself does not branch on it.
        /// </summary>
        public EndingWithDifferencesTypes endingWithDifferencesType;
        /// <summary>
        /// Set in LoadViewModel and also made the BindingContext, so every string binding path
        /// below resolves against this same instance; null until LoadViewModel runs.
        /// </summary>
        public DetailedPackagesPageViewModel vm;

        #endregion

        #region --Constructor--

        public DetailedPackagesPage(Services.Models.Documents.Document documentHeader, Services.Models.Documents.ResultModels.GetDocumentLinesResultModel documentLines, EndingWithDifferencesTypes endingWithDifferencesType)
        {
            // The star widths 0.25, 0.5 and 0.25 give a 1:2:1 split: on a 400-unit width, minus 10
            // units of horizontal padding, the middle column gets 195 and each side 97.5.
            gridArrowBtn = new Grid
            {
                Padding = new Thickness(5, 5),
                BackgroundColor = Color.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star)},
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto}
                }
            };

            this.documentHeader = documentHeader;

            this.documentLines = documentLines;

            this.endingWithDifferencesType = endingWithDifferencesType;

            // Must run before LoadMainControls: building the picker reads vm.BoxesCollection, so
            // swapping these two calls would throw a NullReferenceException.
            LoadViewModel();

            LoadMainControls();
        }

        #endregion

        #region --Overrides--

        protected async override void OnAppearing()
        {
            // Subscribed before the awaits so that title changes raised while the collection is
            // built or the page is refreshed reach this page.
            vm.UpdatePageTitle += UpdatePageTitle;

            // The two steps are awaited in sequence, so UpdatePage starts only after
            // CreatePageCollection finishes. Because OnAppearing is async void, base.OnAppearing
            // runs only after both, and an exception from them is not returned to a caller.
            await vm.CreatePageCollection();

            await vm.UpdatePage();

            base.OnAppearing();
        }

        private void UpdatePageTitle(string obj)
        {
            // A null title is ignored and the current Title stays; an empty string is not null and
            // would be applied.
            if (obj != null)
            {
                // Title is a bindable page property, so the assignment is marshalled to the UI
                // thread; the handler can then be raised from any thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Yields for one millisecond inside the main-thread callback, so Title is set
                    // on a later dispatcher pass rather than synchronously within this callback.
                    await System.Threading.Tasks.Task.Delay(1);
                    Title = obj;
                });
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply its own view model; an override must still assign vm,
        /// because LoadMainControls and OnAppearing dereference it.
        /// </summary>
        protected virtual void LoadViewModel()
        {
            BindingContext = vm = new DetailedPackagesPageViewModel(Navigation, documentHeader, documentLines, endingWithDifferencesType);
        }

        #endregion

        #region --Control--

        private void LoadMainControls()
        {
            Picker pickerSelectedBox = new Picker
            {
                Title = SelveVik.Resources.Resx.BoxesResources.ChoiceTypeOfBoxes,
                TitleColor = ((Color)Application.Current.Resources["ColorAccentLightBlue"]),
                FontSize = 17,
                TextColor = ((Color)Application.Current.Resources["textColorPrimary"]),
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 38,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness
                {
                    Top = 0,
                    Left = 10,
                    Right = 10,
                    Bottom = 5
                }
            };

            // This is an assignment, not a binding: the picker keeps this collection object, so
            // later items show up only if it raises change notifications, and replacing the
            // BoxesCollection property is not picked up.
            pickerSelectedBox.ItemsSource = vm.BoxesCollection;
            // Each Box is displayed by its Description property.
            pickerSelectedBox.ItemDisplayBinding = new Binding("Description");
            // The index comes from SelectedIndexOfBox. An index set from the view model also
            // raises SelectedIndexChanged below, so UpdateSelectedBoxData runs for programmatic
            // selections as well as taps.
            pickerSelectedBox.SetBinding(Picker.SelectedIndexProperty, "SelectedIndexOfBox");
            pickerSelectedBox.SetBinding(IsVisibleProperty, "IsVisibleElement");
            // The async lambda bridges the event to the Task-returning handler; an exception from
            // it surfaces on the synchronization context rather than to any caller.
            pickerSelectedBox.SelectedIndexChanged += async (sender, e) => await SelectedBox_SelectedIndexChanged(sender, e);

            // Columns hold the label, the entry and the unit at 45%, 45% and 10% of the width;
            // rows 0 to 2 are filled below with height, width and length.
            Grid gridDimensions = new Grid
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.45, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(0.45, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star)},
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto}
                }
            };
            // The resource indexer throws if the key is missing, and Convert.ToInt32 rounds a
            // fractional value to the nearest even integer, e.g. 10.5 becomes 10.
            RoundCornersEffect.SetCornerRadius(gridDimensions, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            Label lblHeightUnit = new Label
            {
                Text = SelveVik.Resources.Resx.BoxesResources.Sm + ".",
                TextColor = ((Color)Application.Current.Resources["textColorPrimary"]),
                FontSize = 17,
            };
            // Every dimension label, entry and unit shares IsVisibleElement with the picker, so
            // all three rows and the picker hide and show together.
            lblHeightUnit.SetBinding(IsVisibleProperty, "IsVisibleElement");

            Label lblLengthUnit = new Label
            {
                Text = SelveVik.Resources.Resx.BoxesResources.Sm + ".",
                TextColor = ((Color)Application.Current.Resources["textColorPrimary"]),
                FontSize = 17,
            };
            lblLengthUnit.SetBinding(IsVisibleProperty, "IsVisibleElement");

            Label lblWidthUnit = new Label
            {
                Text = SelveVik.Resources.Resx.BoxesResources.Sm + ".",
                TextColor = ((Color)Application.Current.Resources["textColorPrimary"]),
                FontSize = 17,
            };
            lblWidthUnit.SetBinding(IsVisibleProperty, "IsVisibleElement");

            Label kg1 = new Label
            {
                Text = SelveVik.Resources.Resx.BoxesResources.Kg + ".",
                TextColor = ((Color)Application.Current.Resources["textColorPrimary"]),
                FontSize = 17,
            };

            Label labelHeight = new Label
            {
                Text = SelveVik.Resources.Resx.BoxesResources.Height + ":",
                TextColor = ((Color)Application.Current.Resources["textColorPrimary"]),
                FontSize = 17,
            };
            labelHeight.SetBinding(IsVisibleProperty, "IsVisibleElement");

            CustomEntry enHeight = new CustomEntry
            {
                TextColor = Color.FromHex("#898e91"),
                FontSize = 17,
                CornerRadius = 6,
                Keyboard = Keyboard.Numeric,
                IsCurvedCornersEnabled = true,
                BorderColor = ((Color)Application.Current.Resources["colorAccentLightBlue"]),
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold
            };
            // TwoWay, so typed text flows back to Height. Keyboard.Numeric only chooses the
            // on-screen keyboard, so the bound property can still receive any text, including an
            // empty string.
            enHeight.SetBinding(Entry.TextProperty, new Binding("Height", BindingMode.TwoWay));
            enHeight.SetBinding(IsVisibleProperty, "IsVisibleElement");

            Label labelWidth = new Label
            {
                Text = SelveVik.Resources.Resx.BoxesResources.Width + ":",
                TextColor = ((Color)Application.Current.Resources["textColorPrimary"]),
                FontSize = 17,
            };
            labelWidth.SetBinding(IsVisibleProperty, "IsVisibleElement");

            CustomEntry enWidth = new CustomEntry
            {
                TextColor = Color.FromHex("#898e91"),
                FontSize = 17,
                CornerRadius = 6,
                Keyboard = Keyboard.Numeric,
                IsCurvedCornersEnabled = true,
                BorderColor = ((Color)Application.Current.Resources["colorAccentLightBlue"]),
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold
            };
            enWidth.SetBinding(Entry.TextProperty, new Binding("Width", BindingMode.TwoWay));
            enWidth.SetBinding(IsVisibleProperty, "IsVisibleElement");

            Label labelLength = new Label
            {
                Text = SelveVik.Resources.Resx.BoxesResources.Length + ":",
                TextColor = ((Color)Application.Current.Resources["textColorPrimary"]),
                FontSize = 17,
            };
            labelLength.SetBinding(IsVisibleProperty, "IsVisibleElement");

            CustomEntry enLength = new CustomEntry
            {
                TextColor = Color.FromHex("#898e91"),
                FontSize = 17,
                CornerRadius = 6,
                Keyboard = Keyboard.Numeric,
                IsCurvedCornersEnabled = true,
                BorderColor = ((Color)Application.Current.Resources["colorAccentLightBlue"]),
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold
            };
            enLength.SetBinding(Entry.TextProperty, new Binding("Length", BindingMode.TwoWay));
            enLength.SetBinding(IsVisibleProperty, "IsVisibleElement");

            // Children.Add takes the column before the row, so the height label, entry and unit
            // sit in row 0 across columns 0, 1 and 2.
            gridDimensions.Children.Add(labelHeight, 0, 0);
            gridDimensions.Children.Add(enHeight, 1, 0);
            gridDimensions.Children.Add(lblHeightUnit, 2, 0);

            gridDimensions.Children.Add(labelWidth, 0, 1);
            gridDimensions.Children.Add(enWidth, 1, 1);
            gridDimensions.Children.Add(lblWidthUnit, 2, 1);

            gridDimensions.Children.Add(labelLength, 0, 2);
            gridDimensions.Children.Add(enLength, 1, 2);
            gridDimensions.Children.Add(lblLengthUnit, 2, 2);

            StackLayout stackLayoutContainerPicker = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                Children = { pickerSelectedBox, gridDimensions }
            };
            RoundCornersEffect.SetCornerRadius(stackLayoutContainerPicker, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));
            // Outer visibility flag: children bound to IsVisibleElement appear only when this
            // container is visible as well.
            stackLayoutContainerPicker.SetBinding(IsVisibleProperty, "IsVisibleScrollViewDimensions");

            Grid gridPackageNotFoundOrMaxPackageReached = new Grid
            {
                Padding = new Thickness(5, 5),
                BackgroundColor = Color.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto},
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto}
                }
            };
            RoundCornersEffect.SetCornerRadius(gridPackageNotFoundOrMaxPackageReached, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            // The icon-font glyph is rendered at size 28 but laid out at 25 by 25.
            Image image = new Image
            {
                Source = FAIconOperations.GetFontImageSource("\uF05A", (Color)Application.Current.Resources["colorAccentLightBlue"], 28),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 25,
                HeightRequest = 25
            };

            // Two spans: the plain message text, then a bold span in the accent color, wrapped as
            // one paragraph.
            FormattedString fsNotFoundActivePackage = new FormattedString();
            fsNotFoundActivePackage.Spans.Add(new Span
            {
                Text = SelveVik.Resources.Resx.BoxesResources.NotFoundActivePackage,
                LineHeight = 1.2,
                FontSize = 17
            });
            fsNotFoundActivePackage.Spans.Add(new Span
            {
                Text = SelveVik.Resources.Resx.BoxesResources.CreateMsg,
                TextColor = ((Color)Application.Current.Resources["colorAccentLightBlue"]),
                FontAttributes = FontAttributes.Bold,
                LineHeight = 1.2,
                FontSize = 17
            });

            Label labelNotFoundActivePackage = new Label
            {
                FormattedText = fsNotFoundActivePackage,
                LineBreakMode = LineBreakMode.WordWrap
            };
            labelNotFoundActivePackage.SetBinding(IsVisibleProperty, "IsVisibleNotFoundPackage");

            // Shares the same FormattedString instance as the label above, so a change to its
            // spans would show wherever it is used.
            Label labelCreatePackageTipMessage = new Label
            {
                FormattedText = fsNotFoundActivePackage
            };

            // The icon goes in row 0 and the message in row 1 of the single auto-width column.
            gridPackageNotFoundOrMaxPackageReached.Children.Add(image, 0, 0);
            gridPackageNotFoundOrMaxPackageReached.Children.Add(labelCreatePackageTipMessage, 0, 1);
            // Shown under the same flag as the not-found message, IsVisibleNotFoundPackage.
            gridPackageNotFoundOrMaxPackageReached.SetBinding(IsVisibleProperty, "IsVisibleNotFoundPackage");

            Button btnCreateActivePackage = new Button
            {
                Text = SelveVik.Resources.Resx.BoxesResources.Create,
                TextTransform = TextTransform.Uppercase,
                FontSize = 14,
                Margin = new Thickness
                {
                    Bottom = 15
                },
                Padding = new Thickness
                {
                    Top = 5,
                    Left = 5,
                    Right = 5,
                    Bottom = 5
                },
                BackgroundColor = ((Color)Application.Current.Resources["colorAccentLightBlue"]),
                TextColor = (Color.White),
                CornerRadius = 6,
                HeightRequest = 38,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            // Tapping runs the view model's CreatePackageCommand; while that command reports it
            // cannot execute, the button is disabled.
            btnCreateActivePackage.SetBinding(Button.CommandProperty, "CreatePackageCommand");
            btnCreateActivePackage.SetBinding(IsVisibleProperty, "IsVisibleBtnCreatePackage");

            Button btnEndPackage = new Button
            {
                Text = SelveVik.Resources.Resx.BoxesResources.Finished,
                TextTransform = TextTransform.Uppercase,
                FontSize = 14,
                Margin = new Thickness
                {
                    Bottom = 15
                },
                Padding = new Thickness
                {
                    Top = 5,
                    Left = 5,
                    Right = 5,
                    Bottom = 5
                },
                BackgroundColor = ((Color)Application.Current.Resources["colorAccentRed"]),
                TextColor = (Color.White),
                CornerRadius = 6,
                HeightRequest = 38,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            // Uses the red accent color, unlike the two light-blue buttons; it runs
            // EndPackageCommand.
            btnEndPackage.SetBinding(Button.CommandProperty, "EndPackageCommand");
            btnEndPackage.SetBinding(IsVisibleProperty, "IsVisibleBtnEndPackage");

            Button btnEndAndCreate = new Button
            {
                Text = SelveVik.Resources.Resx.BoxesResources.CreateAndEndPackage,
                TextTransform = TextTransform.Uppercase,
                FontSize = 14,
                Margin = new Thickness
                {
                    Bottom = 15
                },
                Padding = new Thickness
                {
                    Top = 5,
                    Left = 5,
                    Right = 5,
                    Bottom = 5
                },
                BackgroundColor = ((Color)Application.Current.Resources["colorAccentLightBlue"]),
                TextColor = (Color.White),
                CornerRadius = 6,
                HeightRequest = 38,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            btnEndAndCreate.SetBinding(Button.CommandProperty, "EndAndCreatePackageCommand");
            // Shares IsVisibleBtnEndPackage with btnEndPackage, so both ending actions appear and
            // disappear together, while the create button has its own flag.
            btnEndAndCreate.SetBinding(IsVisibleProperty, "IsVisibleBtnEndPackage");

            // EndAndExpand pushes the button stack to the bottom of the main layout; from top to
            // bottom it shows create, end-and-create, then end.
            StackLayout stackLayoutPackageTools = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children = { btnCreateActivePackage, btnEndAndCreate, btnEndPackage }
            };

            StackLayout mainStackLayout = new StackLayout
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                Children =
                {
                    stackLayoutContainerPicker,
                    gridPackageNotFoundOrMaxPackageReached,
                    stackLayoutPackageTools
                }
            };

            // Page content order: box picker and dimensions, then the not-found notice, then the
            // action buttons.
            Content = mainStackLayout;
        }

        private async Task SelectedBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The pattern match filters out a null sender, a cleared selection (index -1 gives a
            // null SelectedItem) and any item that is not a Box; only a real Box reaches the view
            // model.
            if (((Picker)sender)?.SelectedItem is Services.Models.Documents.Boxes.Box box)
            {
                await vm.UpdateSelectedBoxData(box);
            }
        }

        /// <summary>
        /// Empty in this class; an override in a subclass supplies any extra event wiring.
        /// </summary>
        protected virtual void LoadEvents()
        {
        }
        #endregion
    }
}

/*
 * A Xamarin.Forms page, built in code, lets the user find a package by box number and edit its
 * length, width and height. The constructor first creates the search bar, then sets a
 * ResizePackagesPageViewModel as the binding context, lays out the controls and binds the search
 * bar. LoadMainControls and LoadEvents both use the search bar, so it has to exist before either
 * runs. While the page is shown, codes from the barcode scanner arrive through MessagingCenter and
 * go to the view model's SearchOperations. The view model raises FocusEntry or FocusSearchBar to
 * move keyboard focus, and saving runs its EditCommand.
 */
using System;
using System.Threading.Tasks;
using CustomPackages.Resources;
using CustomPackages.ViewModels.Packages;
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using SelveVik.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomPackages.Views.Packages
{
    public class ResizePackagesPage : BaseContentPage
    {
        /// <summary>
        /// Created in the constructor. LoadMainControls places it at the top of the page,
        /// LoadEvents binds it, and FocusSearchBar focuses it.
        /// </summary>
        private SearchBar sbSearchBar;
        /// <summary>
        /// This is a field, unlike the width and height entries, because FocusEntry has to reach it
        /// outside LoadMainControls.
        /// </summary>
        private CustomEntry enLength;
        /// <summary>
        /// The same instance as BindingContext. The page calls SearchOperations on it directly and
        /// subscribes to its two focus events.
        /// </summary>
        ResizePackagesPageViewModel vm;
        public ResizePackagesPage()
        {
            // Built here rather than in LoadMainControls, because that method and LoadEvents both
            // expect it to exist already.
            sbSearchBar = new SearchBar()
            {
                Placeholder = PackagesResource.SearchByBoxNo,
                BackgroundColor = (Color)Application.Current.Resources["BackgroundColorPrimary"]
            };

            Title = PackagesResource.ResizePackages;

            LoadViewModel();
            LoadMainControls();
            LoadEvents();
        }

        void LoadViewModel()
        {
            // Sets the field and BindingContext together, so the string-path bindings made later
            // resolve against this same view model.
            BindingContext = vm = new ResizePackagesPageViewModel(Navigation);
        }

        protected override void OnAppearing()
        {
            // Subscribes on every appearance and unsubscribes in OnDisappearing. Scanned codes
            // therefore reach SearchOperations only while this page is on screen.
            MessagingCenter.Subscribe<Object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
            {
                await vm.SearchOperations(param);
            });

            // The view model raises these events with a bool. Only true moves focus; false is
            // ignored by both handlers.
            vm.FocusEntry += FocusEntry;
            vm.FocusSearchBar += FocusSearchBar;
            // Each time the page appears, focus starts on the search bar, ready for a box number
            // to be typed or scanned.
            FocusSearchBar(true);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<Object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");
            base.OnDisappearing();
        }

        private void LoadMainControls()
        {
            // One auto-height row per dimension. The star widths 0.45, 0.45 and 0.1 are
            // proportional and split the row into label, entry and unit columns.
            Grid gridDimensions = new Grid
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.45, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.45, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // Convert.ToInt32 accepts the resource in any numeric form that converts to an
            // integer.
            RoundCornersEffect.SetCornerRadius(gridDimensions, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            // All three unit labels use the same resource text, one beside each row's entry.
            Label lblUomSmall = new Label()
            {
                Text = PackagesResource.Sm ?? "",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };

            Label lblUomBasic = new Label()
            {
                Text = PackagesResource.Sm ?? "",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };

            Label lblUomBigger = new Label()
            {
                Text = PackagesResource.Sm ?? "",
                FontSize =  17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };

            Label lblHeightHeader = new Label()
            {
                Text = PackagesResource.Height + ":",
                FontSize =  17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };

            Label lblLengthHeader = new Label()
            {
                Text = PackagesResource.Length + ":",
                FontSize =  17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };

            // TabIndex 0 to 2, together with Next on length and width and Done on height, takes
            // the keyboard through length, width, then height.
            enLength = new CustomEntry
            {
                FontSize =  17,
                TextColor = Color.FromHex("#898e91"),
                CornerRadius = 6,
                Keyboard = Keyboard.Numeric,
                IsCurvedCornersEnabled = true,
                BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                TabIndex = 0,
                ReturnType = ReturnType.Next
            };
            // TwoWay writes typed text back to the view model's Length, and it also shows values
            // the view model sets.
            enLength.SetBinding(Entry.TextProperty, new Binding(nameof(vm.Length), mode: BindingMode.TwoWay));

            Label lblWidthHeader = new Label()
            {
                Text = PackagesResource.Width + ":",
                FontSize =  17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"]
            };

            CustomEntry enWidth = new CustomEntry
            {
                FontSize =  17,
                TextColor = Color.FromHex("#898e91"),
                CornerRadius = 6,
                Keyboard = Keyboard.Numeric,
                IsCurvedCornersEnabled = true,
                BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                TabIndex = 1,
                ReturnType = ReturnType.Next
            };
            enWidth.SetBinding(Entry.TextProperty, new Binding(nameof(vm.Width), mode: BindingMode.TwoWay));

            CustomEntry enEditPackageHeight = new CustomEntry
            {
                FontSize =  17,
                TextColor = Color.FromHex("#898e91"),
                CornerRadius = 6,
                Keyboard = Keyboard.Numeric,
                IsCurvedCornersEnabled = true,
                BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                TabIndex = 2,
                ReturnType = ReturnType.Done
            };
            enEditPackageHeight.SetBinding(Entry.TextProperty, new Binding(nameof(vm.Height), mode: BindingMode.TwoWay));
            // Pressing the keyboard's Done key on the height entry runs the same EditCommand as
            // the Save button.
            enEditPackageHeight.SetBinding(Entry.ReturnCommandProperty, "EditCommand");
            gridDimensions.Children.Add(lblLengthHeader, 0, 0);
            gridDimensions.Children.Add(enLength, 1, 0);
            gridDimensions.Children.Add(lblUomSmall, 2, 0);

            gridDimensions.Children.Add(lblWidthHeader, 0, 1);
            gridDimensions.Children.Add(enWidth, 1, 1);
            gridDimensions.Children.Add(lblUomBasic, 2, 1);

            gridDimensions.Children.Add(lblHeightHeader, 0, 2);
            gridDimensions.Children.Add(enEditPackageHeight, 1, 2);
            gridDimensions.Children.Add(lblUomBigger, 2, 2);

            StackLayout stackDimensions = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                Children = { gridDimensions }
            };
            
            RoundCornersEffect.SetCornerRadius(stackDimensions, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));
            // The view model's IsVisibleDimensions hides or shows the whole dimensions block,
            // frame included.
            stackDimensions.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleDimensions));
            
            Button btnEditPackage = new Button()
            {
                Text = PackagesResource.Save,
                TextTransform = TextTransform.Uppercase,
                FontSize = 14,
                Margin = new Thickness { Bottom = 15 },
                Padding = new Thickness { Top = 5, Left = 5, Right = 5, Bottom = 5 },
                BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                TextColor = Color.White,
                CornerRadius = 6,
                HeightRequest = 38,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            
            // Bound by string path, so the command comes from whatever BindingContext holds, here
            // the view model.
            btnEditPackage.SetBinding(Button.CommandProperty, "EditCommand");
            // The Save button's visibility is controlled separately from the dimensions block.
            btnEditPackage.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleBtnEditPackage));
            
            StackLayout stackEditPackage = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children =
                {
                    btnEditPackage
                }
            };

            // The search bar stays first. The dimensions block and the Save button below it appear
            // or disappear according to the view model's flags.
            Content = new StackLayout
            {
                Children =
                {
                    sbSearchBar,
                    stackDimensions,
                    stackEditPackage
                },
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
            };
        }

        private void LoadEvents()
        {
            sbSearchBar.SetBinding(SearchBar.TextProperty, nameof(vm.SearchText));
            sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, nameof(vm.SearchCommand));
            // The source is the search bar itself, not the view model. SearchCommand therefore
            // receives the text currently in the bar as its parameter.
            sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding
            {
                Source = sbSearchBar,
                Path = "Text"
            });
        }

        /// <summary>
        /// Handler for the view model's FocusEntry event. It moves focus to the length entry, the
        /// first field in tab order.
        /// </summary>
        void FocusEntry(bool obj)
        {
            if (obj)
            {
                // Focus is set on the UI thread after a 250 ms wait, inside a fire-and-forget
                // lambda, so the caller does not wait for it.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(250);
                    enLength.Focus();
                });
            }

        }
        /// <summary>
        /// Follows the same pattern as FocusEntry for the search bar. It is called directly in
        /// OnAppearing and also through the view model's FocusSearchBar event.
        /// </summary>
        void FocusSearchBar(bool obj)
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

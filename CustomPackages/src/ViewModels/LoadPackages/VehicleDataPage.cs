/*
 * Builds the form page for entering a driver name and registration number for a package list
 * header. Both fields bind two-way to a VehicleDataPageViewModel created from the page's
 * navigation and that header. The constructor stores the header, creates and binds the view model,
 * then builds the controls. Submission goes through the view model's ForwardCommand, reached from
 * either the button or the second field's Done key. When validation fails, the view model calls
 * back into the page through two delegates, hooked in OnAppearing, that move focus to the empty
 * field.
 */
using CustomPackages.Resources;
using CustomPackages.ViewModels.LoadPackages;
using CustomPackages.Views.Packages;
using SelveVik.CustomControls;
using SelveVik.Services.Models.Custom.VelvaLix.RequestModels;
using SelveVik.Services.Services.Custom.VelvaLix;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using SelveVik.Services.Models.Custom.VelvaLix;
using FFImageLoading.Forms;
using SelveVik.Views.Base;
using SelveVik.CustomControls.Effects;

namespace CustomPackages.ViewModels.LoadPackages
{
    public class VehicleDataPage : BaseContentPage
    {
        CustomEntry enDriverName;
        CustomEntry enRegNo;

        /// <summary>
        /// Created in LoadViewModel and also set as the BindingContext, so the bindings set up in
        /// LoadMainControls resolve against it.
        /// </summary>
        VehicleDataPageViewModel vm;

        PackageListHeader header;
        public VehicleDataPage(PackageListHeader header)
        {
            Title = "Транспортни данни";
            // Must be assigned before LoadViewModel, which passes this field to the view model.
            this.header = header;
            LoadViewModel();

            LoadMainControls();

            LoadEvents();
        }
        protected override void OnAppearing()
        {
            // These are the callbacks the view model invokes when a field fails validation. They
            // are attached with += every time the page appears.
            vm.FocusDriverNameEntry += FocusDriverNameEntry;
            vm.FocusRegNoEntry += FocusRegNoEntry;

            // Focuses the driver name field each time the page appears, using the same delayed
            // path the view model triggers.
            this.FocusDriverNameEntry(true);

            base.OnAppearing();
        }

        void LoadViewModel()
        {
            BindingContext = vm = new VehicleDataPageViewModel(Navigation, header);
        }

        void LoadMainControls()
        {
            // A single star column fills the width whatever its weight, so the four Auto rows
            // stack label, field, label, field vertically.
            var resultGrid = new Grid
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,

                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) } },

                RowDefinitions =
            {
                new RowDefinition() { Height = GridLength.Auto },
                new RowDefinition() { Height = GridLength.Auto },
                new RowDefinition() { Height = GridLength.Auto },
                new RowDefinition() { Height = GridLength.Auto}
            }
            };

            // The resource value goes through Convert.ToInt32, so it must be convertible to an
            // integer or construction throws.
            RoundCornersEffect.SetCornerRadius(resultGrid, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            var enDriverNameLabel = new Label { Text = "Име на водач:", FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"] };
            enDriverName = new CustomEntry
            {
                TabIndex = 0,
                FontSize = 17,
                TextColor = Color.FromHex("#898e91"),
                CornerRadius = 6,
                Keyboard = Keyboard.Default,
                IsCurvedCornersEnabled = true,
                BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                Placeholder = PackagesResource.SearchByBoxNo,
                ReturnType = ReturnType.Next
            };

            // TwoWay mode updates the view model's DriverName as the user types, and that setter
            // re-announces IsVisibleBtnNext.
            enDriverName.SetBinding(Entry.TextProperty, new Binding("DriverName", BindingMode.TwoWay));

            var enRegNoLabel = new Label { Text = "Регистрационен номер:", FontSize = 17, TextColor = (Color)Application.Current.Resources["textColorPrimary"] };
            enRegNo = new CustomEntry
            {
                TabIndex = 1,
                FontSize = 17,
                TextColor = Color.FromHex("#898e91"),
                CornerRadius = 6,
                Keyboard = Keyboard.Default,
                IsCurvedCornersEnabled = true,
                BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                Placeholder = PackagesResource.SearchByBoxNo,
                ReturnType = ReturnType.Done
            };

            enRegNo.SetBinding(Entry.TextProperty, new Binding("RegNo", BindingMode.TwoWay));
            // Binding ReturnCommand makes the keyboard's Done key run the same ForwardCommand as
            // the forward button.
            enRegNo.SetBinding(Entry.ReturnCommandProperty, "ForwardCommand");

            resultGrid.Children.Add(enDriverNameLabel, 0, 0);
            resultGrid.Children.Add(enDriverName, 0, 1);
            resultGrid.Children.Add(enRegNoLabel, 0, 2);
            resultGrid.Children.Add(enRegNo, 0, 3);

            var resultStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                Children = { resultGrid }
            };

            RoundCornersEffect.SetCornerRadius(resultStackLayout, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));



            var btnForward = new Button
            {
                Text = PackagesResource.Forward,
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
                BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                TextColor = Color.White,
                CornerRadius = 6,
                HeightRequest = 38,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.EndAndExpand,
            };
            btnForward.SetBinding(Button.CommandProperty, "ForwardCommand");

            // The button stays hidden until both fields are non-empty, as computed by the view
            // model's IsVisibleBtnNext.
            btnForward.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleBtnNext");


            var depositButtonStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children = { btnForward }
            };

            // The button's EndAndExpand container takes the remaining height, which pushes the
            // button below the form toward the bottom of the page.
            Content = new StackLayout
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                Children = { resultStackLayout, depositButtonStackLayout }
            };
        }

        private void LoadEvents()
        {

        }

        /// <summary>
        /// Only a true argument triggers focusing; false does nothing.
        /// </summary>
        private void FocusDriverNameEntry(bool obj)
        {
            if (obj == true)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Focus is requested 250 ms later on the main thread rather than immediately
                    // in the caller's context.
                    await Task.Delay(250);

                    enDriverName.Focus();
                });
            }
        }
       
        private void FocusRegNoEntry(bool obj)
        {
            if (obj)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(250);

                    // Same delayed main-thread pattern as FocusDriverNameEntry, applied to the
                    // registration number field.
                    enRegNo.Focus();
                });
            }
        }
    }
}

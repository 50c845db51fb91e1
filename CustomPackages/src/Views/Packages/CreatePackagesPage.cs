/*
 * Builds a form in code for entering one package's length, width, height and package count. Each
 * entry is bound two-way to a CreatePackagesPageViewModel, which the constructor creates from the
 * document header and selected client it receives. The constructor sets that view model as the
 * BindingContext first and then builds the layout. Both the create button and the return key of
 * the count entry run the view model's CreatePackageCommand. Each time the page appears, focus
 * moves to the length entry after a short delay, so typing can start at once.
 */
using CustomPackages.Resources;
using CustomPackages.UserInterface.ListViews.Models;
using CustomPackages.ViewModels.Packages;
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using FAIconOperations = SelveVik.Helpers.Fonts.FAOperations;
using SelveVik.Services.Models.Documents;
using SelveVik.Views.Base;
using System;
using Xamarin.Forms;

namespace CustomPackages.Views.Packages
{
    public class CreatePackagesPage : BaseContentPage
    {
        #region Controls
        /// <summary>
        /// Kept as a field because FocusEntry reaches it after construction, while the width,
        /// height and count entries are only locals of LoadMainControls.
        /// </summary>
        private CustomEntry enLength;
        #endregion

        #region Objects
        private CreatePackagesPageViewModel vm;
        /// <summary>
        /// Stored only so LoadViewModel can pass it on to the view model; the page itself reads
        /// neither this nor selectedClient.
        /// </summary>
        private Document documentHeader;
        private PurchaseClientInfoLVModel selectedClient;
        #endregion

        #region Constructors
        /// <summary>
        /// Order matters: the two arguments are stored before LoadViewModel reads them, and the
        /// view model exists before any bindings are declared in LoadMainControls.
        /// </summary>
        public CreatePackagesPage(Document documentHeader, PurchaseClientInfoLVModel selectedClient)
        {
            Title = CustomPackages.Resources.PackagesResource.CreatePackage;
            this.documentHeader = documentHeader;
            this.selectedClient = selectedClient;
            LoadViewModel();
            LoadMainControls();
            LoadEvents();
        }

        private void LoadViewModel()
        {
            // Every binding path used on this page (InfoPageText, Length, Width, Height, Count,
            // CreatePackageCommand) resolves against this view model instance.
            BindingContext = vm = new CreatePackagesPageViewModel(Navigation, documentHeader, selectedClient);
        }
        #endregion

        #region Methods
        protected override void OnAppearing()
        {
            // Only queues a delayed focus request, so base.OnAppearing runs before the entry
            // actually receives focus.
            FocusEntry(true);
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        private void LoadMainControls()
        {
            // Info banner: two auto-sized columns in one row, with the icon in column 0 and the
            // wrapping message in column 1.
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
            // The corner radius comes from the application resource "mediumCornerRadius" and is
            // converted to an int, because SetCornerRadius takes an integer; the same value is
            // applied to each rounded container on the page.
            RoundCornersEffect.SetCornerRadius(grdInfo, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));
            Image imgInfo = new Image()
            {
                Source = FAIconOperations.GetFontImageSource("\uF05A", (Color)Application.Current.Resources["colorAccentLightBlue"], 28),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 20,
                HeightRequest = 20,
            };
            Label lblInfo = new Label
            {
                Text = PackagesResource.MergePackagesPageInfoMsg,
                LineHeight = 1,
                FontSize = 15,
                LineBreakMode = LineBreakMode.WordWrap
            };
            // Once the binding resolves, the view model's InfoPageText replaces the resource text
            // set just above, so the resource string only covers the moment before that.
            lblInfo.SetBinding(Label.TextProperty, new Binding("InfoPageText", BindingMode.TwoWay));
            grdInfo.Children.Add(imgInfo, 0, 0);
            grdInfo.Children.Add(lblInfo, 1, 0);


            // Dimensions card: the star widths 0.45/0.45/0.1 split the available width by
            // proportion. On a 300-unit row, for example, that is 135 for the caption, 135 for the
            // entry and 30 for the unit. Each of the four auto-height rows holds one value.
            Grid grdLengthWidthHeight = new Grid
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
                  new RowDefinition { Height = GridLength.Auto },
                  new RowDefinition { Height = GridLength.Auto },
                }
            };
            RoundCornersEffect.SetCornerRadius(grdLengthWidthHeight, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            #region Dimensions

            // The length, width and height rows each get their own unit label, all showing the
            // same PackagesResource.Sm text, because a view can sit in only one grid cell.
            Label lblLengthUnit = new Label
            {
                Text = $"{CustomPackages.Resources.PackagesResource.Sm}",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            Label lblWidthUnit = new Label
            {
                Text = $"{CustomPackages.Resources.PackagesResource.Sm}",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            Label lblHeightUnit = new Label
            {
                Text = $"{CustomPackages.Resources.PackagesResource.Sm}",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            Label lblHeight = new Label
            {
                Text = $"{CustomPackages.Resources.PackagesResource.Height}:",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            Label lblLength = new Label
            {
                Text = $"{CustomPackages.Resources.PackagesResource.Length}:",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            Label lblPackagesCount = new Label
            {
                Text = $"{CustomPackages.Resources.PackagesResource.Count}:",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };

            // The entries share the same styling and differ only in bound property, TabIndex and
            // ReturnType. Keyboard.Numeric changes only the on-screen keyboard, and the value
            // still reaches the view model through the Text binding.
            this.enLength = new CustomEntry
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
                TabIndex = 0,
                ReturnType = ReturnType.Next
            };

            // Two-way binding: typed text updates the view model's Length property, and changes
            // made in the view model appear in the entry.
            enLength.SetBinding(Entry.TextProperty, new Binding("Length", BindingMode.TwoWay));
            #endregion

            Label lblWidth = new Label
            {
                Text = $"{CustomPackages.Resources.PackagesResource.Width}:",
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["textColorPrimary"],
            };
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
                TabIndex = 1,
                ReturnType = ReturnType.Next
            };
            enWidth.SetBinding(Entry.TextProperty, new Binding("Width", BindingMode.TwoWay));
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
                TabIndex = 2,
                ReturnType = ReturnType.Next
            };
            enHeight.SetBinding(Entry.TextProperty, new Binding("Height", BindingMode.TwoWay));
            // The last field in the form: ReturnType.Done together with the ReturnCommand bound
            // below lets the keyboard's return key submit the package without tapping the button.
            CustomEntry enPackagesCount = new CustomEntry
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
                TabIndex = 2,
                ReturnType = ReturnType.Done
            };
            enPackagesCount.SetBinding(Entry.TextProperty, new Binding("Count", BindingMode.TwoWay));
            // Because ReturnCommand is bound to the same command as the button, both paths go
            // through one piece of create logic in the view model.
            enPackagesCount.SetBinding(Entry.ReturnCommandProperty, "CreatePackageCommand");

            // Row layout, top to bottom: length, width, height, count. Column 0 holds the caption,
            // column 1 the entry and column 2 the unit. The count row has no unit, so its column 2
            // stays empty.
            grdLengthWidthHeight.Children.Add(lblLength, 0, 0);
            grdLengthWidthHeight.Children.Add(enLength, 1, 0);
            grdLengthWidthHeight.Children.Add(lblLengthUnit, 2, 0);

            grdLengthWidthHeight.Children.Add(lblWidth, 0, 1);
            grdLengthWidthHeight.Children.Add(enWidth, 1, 1);
            grdLengthWidthHeight.Children.Add(lblWidthUnit, 2, 1);

            grdLengthWidthHeight.Children.Add(lblHeight, 0, 2);
            grdLengthWidthHeight.Children.Add(enHeight, 1, 2);
            grdLengthWidthHeight.Children.Add(lblHeightUnit, 2, 2);

            grdLengthWidthHeight.Children.Add(lblPackagesCount, 0, 3);
            grdLengthWidthHeight.Children.Add(enPackagesCount, 1, 3);

            // Wraps the dimensions grid so the shared "mainContentStackLayout" style and the
            // primary background apply around it, with rounded corners like the info banner.
            StackLayout stackPackageContent = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                Children =
                {
                    grdLengthWidthHeight
                }
            };
            RoundCornersEffect.SetCornerRadius(stackPackageContent, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            Button btnCreate = new Button
            {
                Text = CustomPackages.Resources.PackagesResource.CreatePackageBtn,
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
            // The button's enabled state follows the command's CanExecute as reported by the view
            // model.
            btnCreate.SetBinding(Button.CommandProperty, "CreatePackageCommand");

            // EndAndExpand on this wrapper and on the button pushes the create button to the
            // bottom of the page, below the form.
            StackLayout stackButton = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children =
                {
                    btnCreate
                }             
            };
            // Vertical order on screen: info banner, dimensions card, button area.
            StackLayout stackMain = new StackLayout
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                Children =
                {
                    grdInfo,
                    stackPackageContent,
                    stackButton
                }
            };
            Content = stackMain;
        }
        private void LoadEvents()
        {

        }


        /// <summary>
        /// Called only from OnAppearing, and only with true; false does nothing. The work is queued
        /// on the main thread, where focusing a control must happen, and the 250 ms wait gives the
        /// page time to finish appearing before Focus is called on enLength.
        /// </summary>
        private void FocusEntry(bool obj)
        {
            if (obj)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await System.Threading.Tasks.Task.Delay(250);
                    enLength.Focus();
                });
            }
        }
        #endregion
    }
}

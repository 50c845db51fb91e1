/*
 * Lets the user assemble the receivers for a PackageListHeader through
 * ChooseReceiverPageViewModel, which serves as the BindingContext. The upper card holds a
 * contragent/business-group radio choice and an entry; focusing the entry runs
 * vm.ChooseNewReceivers. Below the card are the list of chosen receivers and a Forward button
 * bound to vm.ForwardCommand. While the page is visible, it listens for delete messages that carry
 * a string and passes them to vm.DeleteReceiver. Each appearance rebuilds or updates the receiver
 * collection.
 */
using CustomPackages.Resources;
using CustomPackages.UserInterface.ListViews;
using CustomPackages.ViewModels.LoadPackages;
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Views.Base;
using Xamarin.Forms;

namespace CustomPackages.Views.Packages
{
    public partial class ChooseReceiverPage : BaseContentPage
    {
        /// <summary>
        /// The placeholder of this entry comes from the view model, and focusing it starts the
        /// receiver choice.
        /// </summary>
        private CustomEntry enReceiver;

        private StackLayout slListView;

        private ChooseReceiverListView lvReceivers;

        private ChooseReceiverPageViewModel vm;

        /// <summary>
        /// This is the header the receivers are chosen for; the view model gets it in
        /// LoadViewModel.
        /// </summary>
        private PackageListHeader header;

        #region Constructors
        public ChooseReceiverPage(PackageListHeader header)
        {
            slListView = new StackLayout() { Orientation = StackOrientation.Vertical };

            lvReceivers = new ChooseReceiverListView()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
            };

            Title = PackagesResource.ChooseReceivers;

            // The header has to be stored before LoadViewModel, or the view model would be created
            // with a null header.
            this.header = header;

            LoadViewModel();
            LoadMainControls();
            LoadEvents();
        }
        #endregion

        protected override async void OnAppearing()
        {
            // Each delete message passes its string parameter to vm.DeleteReceiver until
            // OnDisappearing unsubscribes.
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_DeleteReceiver_ChooseReceiverListView", async (obj, param) =>
            {
                await vm.DeleteReceiver(param);
            });

            // This runs on every appearance, including when the page shows again after a page
            // pushed from here is popped.
            await vm.CreateUpdatePageCollection();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_DeleteReceiver_ChooseReceiverListView");

            base.OnDisappearing();
        }



        private void LoadViewModel() => BindingContext = vm = new ChooseReceiverPageViewModel(Navigation, header);

        private void LoadMainControls()
        {
            // A single-column grid with four auto-height rows; only rows 0 (radio buttons) and 1
            // (entry) receive children.
            Grid grReceiverInfo = new Grid
            {
                Padding = new Thickness(8, 8),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width=new GridLength(.1, GridUnitType.Star)  },
                },
                RowDefinitions =
                {
                    new RowDefinition{Height=GridLength.Auto },
                    new RowDefinition{Height=GridLength.Auto },
                    new RowDefinition{Height=GridLength.Auto },
                    new RowDefinition{Height=GridLength.Auto }
                }
            };

            // The corner radius comes from the mediumCornerRadius application resource, converted
            // with Convert.ToInt32.
            grReceiverInfo.SetCornerRadius(System.Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));
            
            enReceiver = new CustomEntry
            {
                FontSize = 17,
                TextColor = Color.FromHex("#898e91"),
                CornerRadius = 6,
                Keyboard = Keyboard.Default,
                IsCurvedCornersEnabled = true,
                BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
                HeightRequest = 38,
                PlaceholderColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                TabIndex = 0,
                ReturnType = ReturnType.Next
            };


            enReceiver.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(vm.ReceiverEntryPlaceholder), BindingMode.OneWay, null, null, null, null));

            // Focused fires each time the entry gains focus, so every focus calls
            // vm.ChooseNewReceivers again.
            enReceiver.Focused += async (object sender, FocusEventArgs e) =>
            {
                await vm.ChooseNewReceivers();
            };

            StackLayout rb = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End };
            // These Value strings are what the group reports as its selected value, so
            // vm.SelectionRadioButtonValue receives "Contragent" or "BusinessGroup".
            var rbContragent = new RadioButton { Content = PackagesResource.Contragent, Value = "Contragent" };
            var rbBusinessGroup = new RadioButton() { Content = PackagesResource.BusinessGroup, Value = "BusinessGroup" };
            rb.Children.Add(rbContragent);
            rb.Children.Add(rbBusinessGroup);
            // Attached RadioButtonGroup properties on the parent StackLayout group the two buttons
            // under vm.GroupName. The selected value stays in sync with the view model in both
            // directions.
            rb.SetBinding(RadioButtonGroup.GroupNameProperty, new Binding(nameof(vm.GroupName), BindingMode.OneWay, null, null, null, null));
            rb.SetBinding(RadioButtonGroup.SelectedValueProperty, new Binding(nameof(vm.SelectionRadioButtonValue), BindingMode.TwoWay, null, null, null, null));

            grReceiverInfo.Children.Add(rb, 0, 0);
            grReceiverInfo.Children.Add(enReceiver, 0, 1);


            StackLayout slChooseReceiverInfo = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"]
            };
            slChooseReceiverInfo.Children.Add(grReceiverInfo);

            slChooseReceiverInfo.SetCornerRadius(System.Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));
            #region ListViews
            // Fills slListView with the framed receiver list, which must happen before slListView
            // is added to the main layout below.
            LoadDocumentsListViewControls();

            #region DataBuiltion
            Button btnNext = new Button
            {
                Text = PackagesResource.Forward,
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

            // The Forward button runs vm.ForwardCommand and is shown only while
            // vm.IsVisibleBtnNext is true.
            btnNext.SetBinding(Button.CommandProperty, nameof(vm.ForwardCommand), BindingMode.Default, null, null);
            btnNext.SetBinding(VisualElement.IsVisibleProperty, nameof(vm.IsVisibleBtnNext), BindingMode.Default, null, null);

            // EndAndExpand pushes this container, and with it the button, toward the bottom of the
            // page.
            StackLayout slBottomButtons = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            slBottomButtons.Children.Add(btnNext);

            StackLayout slMainContent = new StackLayout { Style = (Style)Application.Current.Resources["mainContentStackLayout"], BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"] };
            // Top to bottom, the page shows the input card, then the receiver list, then the
            // Forward button.
            slMainContent.Children.Add(slChooseReceiverInfo);
            slMainContent.Children.Add(slListView);
            slMainContent.Children.Add(slBottomButtons);
            #endregion

            Content = slMainContent;
            #endregion
        }

        private void LoadDocumentsListViewControls()
        {
            // No tap handler is attached to this list; rows are removed through the delete message
            // handled in OnAppearing.
            lvReceivers.ItemsSource = vm.ReceiversLVCollection;

            Frame frReceiversLVFrame = new Frame { Style = (Style)Application.Current.Resources["frameListViewStyle"] };
            frReceiversLVFrame.Content = lvReceivers;

            slListView.Children.Add(frReceiversLVFrame);

            // The list container is visible only while vm.IsVisibleReceiversLV is true.
            slListView.SetBinding(StackLayout.IsVisibleProperty, nameof(vm.IsVisibleReceiversLV), BindingMode.Default, null, null);
        }

        private void LoadEvents()
        {

        }
    }
}

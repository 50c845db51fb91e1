/*
 * Builds a Xamarin.Forms page for loading boxes. It has a search bar for scanned codes, a framed
 * list of boxes that the view model can show or hide, and an end button bound to a forward
 * command. The constructor creates the list controls first, then the view model, then the other
 * controls and their bindings. While the page is on screen, it listens on MessagingCenter for
 * scanner codes and box-delete requests and passes them to the view model, which can also ask the
 * page to refocus the search bar.
 */
using System;
using System.Collections.Generic;
using CustomPackages.UserInterface.ListViews;
using CustomPackages.ViewModels.Packages;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Views.Base;
using Xamarin.Forms;

namespace CustomPackages.Views.Packages
{
    public class LoadBoxesPage : BaseContentPage
    {
        //Controls
        SearchBar sbSearchBar;
        StackLayout slListView;
        LoadBoxesListView lvBoxes;

        LoadBoxesPageViewModel vm;
        PackageListHeader header;
        List<ReceiverModel> foundReceivers;

        /// <summary>
        /// The list container and list view are created before the other steps because
        /// LoadMainControls fills them.
        /// </summary>
        public LoadBoxesPage(PackageListHeader header, List<ReceiverModel> foundReceivers)
        {
            slListView = new StackLayout() { Orientation = StackOrientation.Horizontal };
            lvBoxes = new LoadBoxesListView() { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };
            Title = CustomPackages.Resources.PackagesResource.AddPackages;
            this.header = header;
            this.foundReceivers = foundReceivers;

            // The view model must exist first because LoadDocumentsListViewControls reads
            // vm.BoxesLVCollection, and LoadEvents must come last because it binds sbSearchBar,
            // which LoadMainControls creates.
            LoadViewModel();
            LoadMainControls();
            LoadEvents();
        }

        /// <summary>
        /// The subscriptions are added on every appearance and removed in OnDisappearing, so both
        /// message handlers are active only while the page is visible.
        /// </summary>
        protected override async void OnAppearing()
        {
            //Subscribe to MessagingCenter
            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", async (obj, param) =>
            {
                await vm.SearchOperations(param);
            });

            MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_DeleteBox_LoadBoxesListView", async (obj, param) =>
            {
                await vm.DeleteBox(param);
            });

            // The box collection is rebuilt before the search bar is cleared and focused.
            await vm.CreateUpdatePageCollection();

            // Clears any code left from an earlier visit; through the Text binding, this also
            // reaches the view model's SearchText.
            sbSearchBar.Text = string.Empty;
            vm.FocusSearchBar += FocusSearchBar;
            FocusSearchBar(true);

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");
            MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_DeleteBox_LoadBoxesListView");

            base.OnDisappearing();
        }

        //Visual elements loads
        void LoadViewModel()
        {
            BindingContext = vm = new LoadBoxesPageViewModel(Navigation, header, foundReceivers);
        }

        void LoadMainControls()
        {
            sbSearchBar = new SearchBar()
            {
                Placeholder = CustomPackages.Resources.PackagesResource.ScanPackage,
                BackgroundColor = (Color)Application.Current.Resources["BackgroundColorPrimary"]
            };

            LoadDocumentsListViewControls();

            Button btnFwdSubmitBtn = new Button() { Text = CustomPackages.Resources.PackagesResource.End, TextTransform = TextTransform.Uppercase, FontSize = 14, Margin = new Thickness { Bottom = 15 }, Padding = new Thickness { Top = 5, Left = 5, Right = 5, Bottom = 5 }, BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"], TextColor = Color.White, CornerRadius = 6, HeightRequest = 38, HorizontalOptions=LayoutOptions.Center, VerticalOptions = LayoutOptions.EndAndExpand };
            btnFwdSubmitBtn.SetBinding(Button.CommandProperty, "ForwardCommand");
            // EndAndExpand pushes the button container to the bottom of the main layout, below the
            // list.
            StackLayout slButton = new StackLayout() { VerticalOptions = LayoutOptions.EndAndExpand, Children = { btnFwdSubmitBtn } };

            StackLayout slMainCont = new StackLayout { Style = (Style)Application.Current.Resources["mainContentStackLayout"] };
            slMainCont.Children.Add(sbSearchBar);
            slMainCont.Children.Add(slListView);
            slMainCont.Children.Add(slButton);

            Content = slMainCont;
        }

        //SubMethods
        void LoadDocumentsListViewControls()
        {
            //Header lv
            lvBoxes.ItemsSource = vm.BoxesLVCollection;
            Frame frame = new Frame() { Style = (Style)Application.Current.Resources["frameListViewStyle"] };
            frame.Content = lvBoxes;

            slListView.Children.Add(frame);

            // The whole list row, frame included, is hidden whenever the view model's
            // IsVisibleBoxLV is false.
            slListView.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleBoxLV");
        }

        //Load Events
        void LoadEvents()
        {
            //Scan search bar
            sbSearchBar.SetBinding(SearchBar.TextProperty, "SearchText");
            sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, "SearchCommand");
            // The command parameter is bound to the search bar's own Text, so SearchCommand
            // receives the code currently entered or scanned.
            sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding { Source = sbSearchBar, Path = "Text" });
        }

        /// <summary>
        /// Only a true argument does anything. Focus is posted to the main thread and applied after
        /// a 250 ms pause instead of immediately.
        /// </summary>
        private void FocusSearchBar(bool obj)
        {
            if (obj)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await System.Threading.Tasks.Task.Delay(250);
                    sbSearchBar.Focus();
                });
            }
        }
    }
}

/*
 * Shows the clients found for a purchase document and offers a button to create a package. The
 * constructor stores the header and client list, creates the view model as BindingContext and then
 * builds a framed client list above the button. Each time the page appears, the view model
 * rebuilds its collection. Selecting a row only records it in vm.SelectedClient. The bound
 * CreatePackageCommand then decides what to do with that selection.
 */
using System;
using System.Collections.Generic;
using CustomPackages.UserInterface.ListViews;
using CustomPackages.UserInterface.ListViews.Models;
using CustomPackages.ViewModels.Packages;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Documents;
using SelveVik.Views.Base;
using Xamarin.Forms;

namespace CustomPackages.Views.Purchase
{
    public class PurchaseDirectClientsPage : BaseContentPage
    {
        private PurchaseDirectClientsPageViewModel vm;

        private Document documentHeader;
        private List<PurchaseClientInfo> foundClients;

        private StackLayout slListView = new StackLayout()
        { Orientation = StackOrientation.Horizontal };
        private PurchaseDirectClientsListView lvClients = new PurchaseDirectClientsListView()
        { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };


        public PurchaseDirectClientsPage(Document documentHeader, List<PurchaseClientInfo> foundClients)
        {
            // Title is read from the package resource strings, unlike the hard-coded titles on the
            // other purchase pages.
            Title = CustomPackages.Resources.PackagesResource.Clients;

            this.documentHeader = documentHeader;
            this.foundClients = foundClients;


            // The view model must exist before LoadMainControls, which reads
            // vm.ClientsLVCollection and binds to vm properties.
            LoadViewModel();
            LoadMainControls();
            LoadEvents();
        }

        private void LoadViewModel()
        {
            BindingContext = vm = new PurchaseDirectClientsPageViewModel(Navigation, documentHeader, foundClients);
        }

        protected async override void OnAppearing()
        {
            // Because OnAppearing is async void, base.OnAppearing runs only after the collection
            // is built.
            await vm.CreateUpdatePageCollection();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void LoadMainControls()
        {
            LoadDocumentsListViewControls();

            Button createpackageBtn = new Button
            {
                Text = CustomPackages.Resources.PackagesResource.CreatePackageBtn,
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
            // The button has no Clicked handler; package creation runs entirely through the bound
            // vm.CreatePackageCommand.
            createpackageBtn.SetBinding(Button.CommandProperty, nameof(vm.CreatePackageCommand));



            StackLayout btnStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children = {
                    createpackageBtn
                }
            };

            Content = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                Children = {
                    slListView, btnStackLayout
                }
            };
        }

        #region ListViews
        private void LoadDocumentsListViewControls()
        {
            // Assigned once, not bound, so the list follows changes inside this collection object
            // only, not a replacement instance.
            lvClients.ItemsSource = vm.ClientsLVCollection;
            lvClients.ItemSelected += LvClients_ItemSelected;

            Frame lvClientsFrame = new Frame { Style = (Style)Application.Current.Resources["frameListViewStyle"] };
            lvClientsFrame.Content = lvClients;

            slListView.Children.Add(lvClientsFrame);
            // Only the list holder is hidden by vm.IsVisibleClientsLV; the create button stays
            // visible either way.
            slListView.SetBinding(StackLayout.IsVisibleProperty, nameof(vm.IsVisibleClientsLV));
        }

        private void LvClients_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Direct cast: a null selection, raised when the selection is cleared, passes through
            // and is ignored below. An item of any other type would throw InvalidCastException.
            PurchaseClientInfoLVModel client = (PurchaseClientInfoLVModel)e.SelectedItem;
            if (client == null)
            {
                return;
            }

            // The selection is not cleared, so the row stays highlighted. ItemSelected does not
            // fire again when the same row is tapped a second time.
            vm.SelectedClient = client;
        }

        #endregion

        void LoadEvents()
        {
        }
    }
}

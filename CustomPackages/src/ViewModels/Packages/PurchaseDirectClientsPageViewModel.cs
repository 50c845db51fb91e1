/*
 * Shows the clients found for one purchase document and starts package creation for a chosen
 * client. The caller passes in the document header and the client list, and this class does not
 * reload them; CreateUpdatePageCollection only copies the list into ClientsLVCollection.
 * CreatePackageCommand opens CreatePackagesPage with the selected client, or with the first client
 * when none is selected.
 */
using CustomPackages.UserInterface.ListViews.Models;
using CustomPackages.Views;
using CustomPackages.Views.Packages;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Services.Custom.VelvaLix;
using SelveVik.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CustomPackages.ViewModels.Packages
{
    public class PurchaseDirectClientsPageViewModel : BaseViewModel
    {
        private readonly VelvaLixService service;
        public Command CreatePackageCommand { get; set; }

        SelveVik.Services.Models.Documents.Document documentHeader;
        List<PurchaseClientInfo> foundClients;

        public ObservableCollection<PurchaseClientInfoLVModel> ClientsLVCollection { get; set; }

        #region Properties
        private bool isVisibleClientsLV;

        public bool IsVisibleClientsLV
        {
            get { return isVisibleClientsLV; }
            set { SetProperty(ref isVisibleClientsLV, value); }
        }

        /// <summary>
        /// Derived from the count, so CreateUpdateCollection raises its change notification by hand
        /// after rebuilding.
        /// </summary>
        public bool IsVisibleBtnNext => ClientsLVCollection.Count > 0 ? true : false;

        PurchaseClientInfoLVModel selectedClient;
        public PurchaseClientInfoLVModel SelectedClient
        {
            get { return selectedClient; }
            set
            {
                SetProperty(ref selectedClient, value);
            }
        }

        #endregion
        public PurchaseDirectClientsPageViewModel(INavigation navigation, SelveVik.Services.Models.Documents.Document documentHeader, List<PurchaseClientInfo> foundClients)
        {
            this.Navigation = navigation;
            service = new VelvaLixService(apiUrlAddress);
            this.documentHeader = documentHeader;
            this.foundClients = foundClients;
            ClientsLVCollection = new ObservableCollection<PurchaseClientInfoLVModel>();


            CreatePackageCommand = new Command(async () => await CreatePackage());
        }

        /// <summary>
        /// Any failure while copying, such as a null client list, shows an alert and pops this
        /// page.
        /// </summary>
        public async Task CreateUpdatePageCollection()
        {
            try
            {
                CreateUpdateCollection();
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, "Грешка", "Ok");
                await Navigation.PopAsync(true);
            }
        }
        /// <summary>
        /// Adds one row per client with name, count, total quantity and total weight. An empty list
        /// hides the list view.
        /// </summary>
        void CreateUpdateCollection()
        {
            ClientsLVCollection.Clear();
            foreach (PurchaseClientInfo item in foundClients)
            {
                ClientsLVCollection.Add(new PurchaseClientInfoLVModel()
                {
                    Id = item.Id,
                    Name = item.Name,                  
                    Count = item.Count,
                    TotalQty = item.TotalQty,
                    TotalWeight = item.TotalWeight,
                });
            }
            IsVisibleClientsLV = ClientsLVCollection.Count > 0;
            OnPropertyChanged("IsVisibleBtnNext");
        }


        /// <summary>
        /// IsBusy guards against repeated taps. When no row is selected, the first client is
        /// converted and used; with an empty client list, SelectedClient remains null.
        /// </summary>
        public async Task CreatePackage()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);

                if (SelectedClient == null)
                {
                    // The fallback is written back into SelectedClient, so later calls reuse it.
                    SelectedClient = foundClients
                        .Select(x=> new PurchaseClientInfoLVModel()
                        {
                            Id = x.Id,
                            Name = x.Name,
                            Count = x.Count,
                            TotalQty = x.TotalQty,
                            TotalWeight = x.TotalWeight,
                        })
                        .FirstOrDefault();
                }

                await Navigation.PushAsync(new CreatePackagesPage(documentHeader, SelectedClient));
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message ?? "", "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }
    }

}

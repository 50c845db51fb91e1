/*
 * Lists the package lists that are available for loading, and lets the user search them, create a
 * new one or open the vehicle data page for one. SearchCommand cleans up a scanned or typed term
 * and passes it to UpdatePageCollection, which also serves as the plain reload with no term.
 * CreatePackagesListCommand creates a list through the service and then reloads through the same
 * method. The reload and the create flow share IsBusy, which is why the create flow clears it
 * before reloading.
 */
using Acr.UserDialogs;
using CustomPackages.Resources;
using CustomPackages.UserInterface.ListViews.Models;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Custom.VelvaLix.RequestModels;
using SelveVik.Services.Models.Custom.VelvaLix.ResultModels;
using SelveVik.Services.Services.Custom.VelvaLix;
using SelveVik.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace CustomPackages.ViewModels.LoadPackages
{
    public class LoadPackagesViewModel : BaseViewModel
   {
        private readonly VelvaLixService service;

        public ObservableCollection<PackageListLVModel> PackageListLVCollection { get; set; }
        public ICommand SearchCommand { get; set; }
        public Command CreatePackagesListCommand { get; set; }


        #region Properties
        private string searchText;

        public string SearchText
        {
            get { return searchText; }
            set { SetProperty(ref searchText, value); }
        }
        #endregion
        public LoadPackagesViewModel(INavigation navigation)
        {
            this.Navigation = navigation;
            service = new VelvaLixService(apiUrlAddress);

            PackageListLVCollection = new ObservableCollection<PackageListLVModel>();

            SearchCommand = new Command<string>(async (string searchQuery) => await SearchOperations(searchQuery));
            CreatePackagesListCommand = new Command(async () => await CreatePackageList());
        }

        /// <summary>
        /// Label barcodes that begin with "^" lose that prefix and surrounding spaces before the
        /// search. For example "^12345 " becomes "12345", while a lone "^" fails the length check
        /// and is searched as is.
        /// </summary>
        public async Task SearchOperations(string searchByDocNoOrBarcode)
        {
            try
            {
                if (searchByDocNoOrBarcode.StartsWith("^") && searchByDocNoOrBarcode.Length > 1)//check for label barcode , because they have this symbol "^" , for operation for direct/indirect purchase...
                {
                    searchByDocNoOrBarcode = searchByDocNoOrBarcode.TrimStart('^').Trim();//delete this char from barcode
                }

                await UpdatePageCollection(searchByDocNoOrBarcode);

            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// With no term, every available list is requested. With a term, an empty result is
        /// reported as an error rather than shown as an empty list. Returns at once if IsBusy is
        /// set.
        /// </summary>
        public async Task UpdatePageCollection(string searchByDocumentNo = null)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);


                GetPackageListForLoadingResultModel getPackageList = await GetPackageList(searchByDocumentNo);

                if (getPackageList.Code != 1)
                {
                    throw new Exception(getPackageList.Message);
                }

                if (getPackageList.Packages.Count == 0 && !string.IsNullOrEmpty(searchByDocumentNo))
                {
                    throw new Exception($"Не е намерен документ по търсения критерий :  { searchByDocumentNo}");
                }

                // Cleared only after both checks pass, so a failed search keeps the previous
                // results on screen.
                PackageListLVCollection.Clear();
                CreateDocumentsCollection(getPackageList.Packages);
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, SelveVik.Resources.Resx.SharedResources.Error, SelveVik.Resources.Resx.SharedResources.Ok);
            }
            finally
            {
                // Empties the search box after every attempt, whether it succeeded or failed.
                SearchText = null;
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Appends one row per header with a subset of its fields. It does not clear the
        /// collection, so callers must clear it first.
        /// </summary>
        private void CreateDocumentsCollection(List<PackageListHeader> packages)
        {
            foreach (var item in packages)
            {
                PackageListLVCollection.Add(new PackageListLVModel()
                {
                    Id = item.Id,
                    DocumentNo = item.DocumentNo,
                    CreateDate = item.CreateDate,
                    DriverName = item.DriverName,
                    RegistrationNo = item.RegistrationNo,
                });
            }
        }

        /// <summary>
        /// Passes documentNo straight through, which is null when no term is given, scoped to the
        /// local business group and user.
        /// </summary>
        private async Task<GetPackageListForLoadingResultModel> GetPackageList(string documentNo = null)
        {
            return await service.GetPackageListForLoading(new GetPackageListForLoadingRequestModel
            {
                DocumentNo = documentNo,

                BusinessGroup_Id = localBusinessGroup.Id,
                User_Id = localUser.Id,
            });
        }


        /// <summary>
        /// Asks for confirmation, then asks the service to create a package list for the current
        /// business group and user. On success it reloads the list and shows a toast with the
        /// result message formatted into the success text. On failure the service message is
        /// appended to the failure text.
        /// </summary>
        async Task CreatePackageList()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                bool answer = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = PackagesResource.Warning,
                    Message = string.Format("Искате ли да създадете нов пакетажен лист?"),
                    OkText = PackagesResource.Yes,
                    CancelText = PackagesResource.No
                });

                if (answer)
                {
                    ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);


                    var create = await service.PackageListOperation(new PackageListOperationRequestModel
                    {
                        BusinessGroup_Id = localBusinessGroup.Id,
                        User_Id = localUser.Id,
                    });

                    if (create.Code != 1)
                    {
                        throw new Exception(
                            string.Format(PackagesResource.UnSuccessfullyCreatePackageList) + "!  " + create.Message);
                    }

                    // UpdatePageCollection returns immediately while IsBusy is true, so the flag
                    // is cleared first; otherwise the new list would not appear. The finally block
                    // clears it again.
                    IsBusy = false;
                    await UpdatePageCollection();

                    ShowToast(string.Format(PackagesResource.SuccessfullyCreatePackageList, create.Message));
                }
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, "Грешка", "Ok");
                
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }






        /// <summary>
        /// Opens the vehicle data page for the chosen header; a navigation error is shown as an
        /// alert.
        /// </summary>
        public async Task OpenVehicleDataPage(PackageListHeader header)
        {
            try
            {
                await Navigation.PushAsync(new VehicleDataPage(header), true);
            }
            catch(Exception e)
            {
                await ShowAlertAsync(e.Message, "Грешка", "Ok");
            }
        }
    }
}

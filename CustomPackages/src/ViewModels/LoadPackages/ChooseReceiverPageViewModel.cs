/*
 * Lets the user attach contragent or object receivers to one package list header, then move on to
 * loading boxes. CreateUpdatePageCollection reads the header's receivers from the service into
 * foundReceivers and mirrors them into ReceiversLVCollection. ChooseNewReceivers and
 * DeleteReceiver change the server-side list and then call it again, so after each change the
 * screen shows a fresh server read rather than a local edit. SelectionRadioButtonValue decides
 * which kind of receiver is searched for and drives the label and placeholder texts.
 * ForwardCommand hands the header and foundReceivers to LoadBoxesPage.
 */
using Acr.UserDialogs;
using CustomPackages.UserInterface.ListViews.Models;
using CustomPackages.Views.LoadPackages;
using CustomPackages.Views.Packages;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Services.Custom.VelvaLix;
using SelveVik.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CustomPackages.ViewModels.LoadPackages
{
    public class ChooseReceiverPageViewModel : BaseViewModel
    {
        private readonly VelvaLixService service;

        public Command ForwardCommand { get; set; }

        public ObservableCollection<ReceiverLVModel> ReceiversLVCollection { get; set; }

       /// <summary>
       /// Receivers from the last successful server read. ChooseNewReceivers uses them for its
       /// duplicate check, and OpenLoadBoxesPage passes them on unchanged, so they must stay in
       /// step with ReceiversLVCollection.
       /// </summary>
       List<ReceiverModel> foundReceivers;

        /// <summary>
        /// Header given at construction; its Id scopes every add, delete and load request made
        /// here.
        /// </summary>
        PackageListHeader header;

        #region Properties
        private string searchText;

        public string SearchText
        {
            get { return searchText; }
            set { SetProperty(ref searchText, value); }
        }

        private string itemId;

        public string ItemId
        {
            get { return itemId; }
            set { SetProperty(ref itemId, value); }
        }

        private string description;

        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        private bool isVisibleReceiversLV;

        public bool IsVisibleReceiversLV
        {
            get { return isVisibleReceiversLV; }
            set { SetProperty(ref isVisibleReceiversLV, value); }
        }

        private string groupName;
        public string GroupName
        {
            get { return groupName; }
            set { SetProperty(ref groupName, value); }
        }



        /// <summary>
        /// Compared only against "Contragent"; any other value is treated as object. The setter
        /// raises change notifications for ReceiverLabelText and ReceiverEntryPlaceholder because
        /// those computed properties read this value and would not refresh on screen otherwise.
        /// </summary>
        string selectionRadioButtonValue;
        public string SelectionRadioButtonValue
        {
            get
            {
                return selectionRadioButtonValue;
            }
            set
            {
                SetProperty(ref selectionRadioButtonValue, value);

                OnPropertyChanged("ReceiverLabelText");
                OnPropertyChanged("ReceiverEntryPlaceholder");
            }
        }

        public string ReceiverLabelText => SelectionRadioButtonValue == "Contragent" ? "Контрагент:" : "Обект:";

        public string ReceiverEntryPlaceholder => SelectionRadioButtonValue == "Contragent" ? "Добави контрагент" : "Добави обект";

        /// <summary>
        /// Computed from the collection count, so collection changes alone do not notify it;
        /// CreateUpdateCollection raises its change notification by hand after each rebuild.
        /// </summary>
        public bool IsVisibleBtnNext => ReceiversLVCollection.Count > 0 ? true : false;
        #endregion
        public ChooseReceiverPageViewModel(INavigation navigation, PackageListHeader header)
        {
            this.Navigation = navigation;
            this.header = header;
            service = new VelvaLixService(apiUrlAddress);

            foundReceivers = new List<ReceiverModel>();
            ReceiversLVCollection = new ObservableCollection<ReceiverLVModel>();


            GroupName = "Receivers";

            // Going through the setter starts the page in contragent mode and also sets the label
            // and placeholder texts.
            SelectionRadioButtonValue = "Contragent";


            ForwardCommand = new Command(async () => await OpenLoadBoxesPage());
        }

        /// <summary>
        /// Loads the header's current receivers. A result Code other than 1 is turned into an
        /// exception, and any failure shows an alert and pops this page, so a failed reload after
        /// an add or delete also leaves the screen.
        /// </summary>
        public async Task CreateUpdatePageCollection()
        {
            try
            {
                ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);

                SelveVik.Services.Models.Custom.VelvaLix.ResultModels.GetReceiversForPackageResultModel getReceiversResult = await service.GetReceiversForPackage(new SelveVik.Services.Models.Custom.VelvaLix.RequestModels.GetReceiversForPackageRequestModel
                {
                    PackageId = header.Id,
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id,
                });

                if (getReceiversResult.Code != 1)
                {
                    throw new Exception(getReceiversResult.Message);
                }

                // Replaced only after a successful call, then copied into the list view
                // collection.
                foundReceivers = getReceiversResult.Receivers;

                CreateUpdateCollection();
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, "Грешка", "Ok");
                await Navigation.PopAsync(true);
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Opens SearchReceiverPage for the current mode, waits for the model it returns, pops that
        /// page and, if the model has an Id, adds the receiver to the header. The list is reloaded
        /// on every path that does not throw, including when nothing was picked. Errors show an
        /// alert but keep this page open.
        /// </summary>
        public async Task ChooseNewReceivers()
        {
            try
            {
                byte type = SelectionRadioButtonValue == "Contragent" ? (byte)0 : (byte)1;/*0 - Contragent; 1- Object*/
                SearchReceiverPage page = new SearchReceiverPage(type);
                await Navigation.PushAsync(page);
                ReceiverModel pageResult = await page.ReturnPageResult();
                await Navigation.PopAsync();

                // Without an Id nothing is added, but the reload below still runs.
                if (pageResult.Id != null)
                {
                    // Duplicates are matched by ReceiverId against the last loaded receivers, not
                    // by the record Id. For example, if ReceiverId "R1" is already in
                    // foundReceivers, picking R1 again throws before any service call.
                    if (foundReceivers.Where(x => x.ReceiverId == pageResult.ReceiverId).Any())
                    {
                        throw new Exception($"Получател {pageResult.Name} с код {pageResult.Code} вече е добавен.");
                    }

                    // The new receiver carries only ReceiverId, Type and the header Id.
                    var result = await service.AddReceiver(new SelveVik.Services.Models.Custom.VelvaLix.RequestModels.AddReceiverRequestModel
                    {
                        Receiver = new ReceiverModel()
                        {
                            ReceiverId = pageResult.ReceiverId,
                            Type = pageResult.Type,
                            PackageId = header.Id,
                        },
                        BusinessGroup_Id = localBusinessGroup.Id,
                        User_Id = localUser.Id,
                    });

                    if (result.Code != 1)
                    {
                        throw new Exception(result.Message);
                    }
                }

                await CreateUpdatePageCollection();
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, SelveVik.Resources.Resx.SharedResources.Error, SelveVik.Resources.Resx.SharedResources.Ok);

            }
        }

        /// <summary>
        /// Removes one receiver after the user confirms. The id is the receiver record Id
        /// (ReceiverLVModel.Id), not ReceiverId, and it is sent together with the header Id. IsBusy
        /// blocks re-entry while the dialog or the request is pending; a cancelled dialog changes
        /// nothing.
        /// </summary>
        public async Task DeleteReceiver(string id)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                bool answer = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = "Внимание!",
                    Message = "Сигурни ли сте, че желаете да премахнете получателя?",
                    OkText = "Изтрий",
                    CancelText = "Отказ"
                });
                if (answer)
                {
                    ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);

                    var result = await service.DeleteReceiver(new SelveVik.Services.Models.Custom.VelvaLix.RequestModels.DeleteReceiverRequestModel
                    {
                        Receiver = new ReceiverModel() { Id = id, PackageId = header.Id },
                        BusinessGroup_Id = localBusinessGroup.Id,
                        User_Id = localUser.Id,
                    });

                    if (result.Code != 1)
                    {
                        throw new Exception(result.Message);
                    }

                    ShowToast($"Получателят е премахнат успешно!");

                    // Runs while IsBusy is still true; CreateUpdatePageCollection has no IsBusy
                    // check, so it is not skipped.
                    await CreateUpdatePageCollection();
                }
            }
            catch(Exception  e)
            {
                await ShowAlertAsync(e.Message ?? "", "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
                // Clearing the flag re-enables both DeleteReceiver and OpenLoadBoxesPage, which
                // share it.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Rebuilds the list view from foundReceivers one to one. It then updates both visibility
        /// flags; an empty foundReceivers hides the list and makes IsVisibleBtnNext false.
        /// </summary>
        void CreateUpdateCollection()
        {
            ReceiversLVCollection.Clear();
            foreach (ReceiverModel item in foundReceivers)
            {
                ReceiversLVCollection.Add(new ReceiverLVModel()
                {
                    Id = item.Id,
                    ReceiverId = item.ReceiverId,
                    Name = item.Name,
                    Code = item.Code,

                    Type = item.Type,
                    BgId = item.BgId,
                    UserId = item.UserId,
                    PackageId = item.PackageId
                });
            }
            IsVisibleReceiversLV = ReceiversLVCollection.Count > 0;
            OnPropertyChanged("IsVisibleBtnNext");
        }

        /// <summary>
        /// Uses the same IsBusy flag as DeleteReceiver, so it cannot start while a delete is in
        /// progress. It passes foundReceivers, the service models, rather than the list view rows.
        /// </summary>
        async Task OpenLoadBoxesPage()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);

                await Navigation.PushAsync(new LoadBoxesPage(header, foundReceivers), true);

            }
            catch(Exception e)
            {
                await ShowAlertAsync(e.Message, SelveVik.Resources.Resx.SharedResources.Error, SelveVik.Resources.Resx.SharedResources.Ok);
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }
    }
}

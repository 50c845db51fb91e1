/*
 * A view model for a page that loads scanned boxes onto one packing list and shows the boxes it
 * holds. A scan reaches SearchOperations through SearchCommand. SearchOperations checks the box
 * against the given receivers, adds it to the list that header identifies, then reloads that
 * list's boxes from the service and rebuilds BoxesLVCollection. DeleteBox and EndPackage use the
 * same IsBusy guard as scanning, so a second of these calls returns at once while one is running.
 * EndPackage finishes the list and leaves the page.
 */
using Acr.UserDialogs;
using CustomPackages.Resources;
using CustomPackages.UserInterface.ListViews.Models;
using CustomPackages.Views.Packages;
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
using Xamarin.Forms;

namespace CustomPackages.ViewModels.Packages
{
    public class LoadBoxesPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Created once in the constructor; every server call on this page goes through it.
        /// </summary>
        private readonly VelvaLixService service;

        /// <summary>
        /// Set by the view and called with true after each scan attempt, so the entry can take
        /// focus again; when it is unset, nothing is called.
        /// </summary>
        public Action<bool> FocusSearchBar;

        public Command SearchCommand { get; set; }
        public Command ForwardCommand { get; set; }

        /// <summary>
        /// Its Id names the packing list in every request, and its DocumentNo appears in the
        /// confirmation and toast texts.
        /// </summary>
        public PackageListHeader header;
        /// <summary>
        /// The ReceiverIds of these receivers are joined with ';' for validation, so receivers "A"
        /// and "B" are sent as "A;B".
        /// </summary>
        private List<ReceiverModel> foundReceivers;
        /// <summary>
        /// Starts empty and is replaced as a whole by each successful reload.
        /// </summary>
        private List<PackingBox> foundBoxes;
        private string searchText;
        private bool isVisibleBoxLV;
        public ObservableCollection<PackingBoxLVModel> BoxesLVCollection { get; set; }
        /// <summary>
        /// The constructor loads no boxes, so the list stays empty and hidden until
        /// CreateUpdatePageCollection runs.
        /// </summary>
        public LoadBoxesPageViewModel(INavigation navigation, PackageListHeader header, List<ReceiverModel> foundReceivers)
        {
            Navigation = navigation;

            this.header = header;
            this.foundReceivers = foundReceivers;
            foundBoxes = new List<PackingBox>();

            service = new VelvaLixService(apiUrlAddress);
            BoxesLVCollection = new ObservableCollection<PackingBoxLVModel>();

            // The command parameter is the scanned text, which is passed straight to
            // SearchOperations.
            SearchCommand = new Command<string>(
             async (searchQuery) =>
             {
                 await SearchOperations(searchQuery);
             }
             );

            // CanExecute is always true; only the IsBusy check inside EndPackage stops a repeated
            // tap.
            ForwardCommand = new Command(async () => await EndPackage(), () => true);
        }
        public string SearchText
        {
            get => this.searchText;
            set => SetProperty(ref searchText, value);
        }
        public bool IsVisibleBoxLV
        {
            get => this.isVisibleBoxLV;
            set => SetProperty(ref isVisibleBoxLV, value);
        }
        public async Task SearchOperations(string searchText)
        {
            // Drops a scan that arrives while another operation is running, before the try, so
            // the running call keeps its busy state.
            if (this.IsBusy) { return; }

            try
            {
                this.IsBusy = true;

                ShowLoading(SharedResources.PleaseWait);

                // Strips a leading scanner prefix, so "^ 12345" becomes "12345". A lone "^" is
                // left unchanged because of the length check.
                if (searchText.StartsWith("^") && searchText.Length > 1)
                {
                    searchText = searchText.TrimStart('^').Trim();
                }

                //Проверка дали пакета е от избрания получател
                var result = await service.ValidateBox(new ValidateBoxRequestModel
                {
                    BoxId = searchText,
                    ReceiverId = string.Join(";", foundReceivers.Select(e => e.ReceiverId).ToArray()),
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id
                });
                // Code 1 means the box is valid. -2 is reported as a box that is already packed,
                // and any other code as a box that is not for the selected receivers.
                if (result.Code != 1)
                {
                    if (result.Code == -2)
                    {
                        throw new Exception("Сканираният пакет е вече пакетиран!");
                    }
                    else
                    {
                        throw new Exception("Сканираният пакет не е за избраните получатели!");
                    }
                }

                //Добавяне на пакет към някоя пратка/пратки
                var addBoxResult = await service.AddBoxToPackingList(new AddBoxToPackingListRequestModel
                {
                    Id = header.Id,
                    BoxId = searchText,
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id
                });
                // The box is only added after validation has passed, because a failed validation
                // throws before this request is made.
                if (addBoxResult.Code != 1)
                {
                    throw new Exception($"Грешка с добавянето на пакет {searchText}! {addBoxResult.Message}");
                }

                #region Промяна на екрана

                // The message is filled with the box id and the packing list's document number,
                // and a period is added at the end.
                ShowToast(string.Format(PackagesResource.SuccessfullyAddBoxToPackingList, searchText, header.DocumentNo) + ".", 2, ToastMessageType.Success, ToastPosition.Top);

                // The list is reloaded from the server instead of being updated locally, so it
                // shows the server's state, including boxes added elsewhere.
                await CreateUpdatePageCollection();

                #endregion Промяна на екрана
            }
            catch (Exception ex)
            {
                // A failed scan only shows an alert and the page stays open. A failed reload
                // inside CreateUpdatePageCollection leaves the page.
                await ShowAlertAsync(ex.Message, SharedResources.Error, SharedResources.Contunue);
            }
            finally
            {
                // Runs on success and failure alike, so the entry is always
                // cleared and refocused for the next scan.
                this.SearchText = string.Empty;

                RaiseEventToCall_FocusSearchBar(true);

                this.IsBusy = false;
                HideLoading();
            }
        }
        /// <summary>
        /// Fetches every box of header.Id, stores them in foundBoxes and rebuilds the list. It
        /// neither checks nor sets IsBusy, so the scan and delete callers hold that flag while it
        /// runs.
        /// </summary>
        public async Task CreateUpdatePageCollection()
        {
            try
            {
                ShowLoading(SharedResources.PleaseWait);

                //Получаване на пакетите за избраната пратка
                var result = await service.GetPackingBoxes(new GetPackingBoxesRequestModel
                {
                    Id = header.Id,
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id
                });
                if (result.Code != 1)
                {
                    throw new Exception(result.Message);
                }

                foundBoxes = result.Boxes;

                CreateUpdateCollection();
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
                // The page is popped on any reload error, even when the reload followed a
                // successful scan or delete. The caller's finally block still runs after this.
                await Navigation.PopAsync(true);
            }
            finally
            {
                HideLoading();
            }
        }
        /// <summary>
        /// id is sent as the request's BoxId for the current packing list.
        /// </summary>
        public async Task DeleteBox(string id)
        {
            if (IsBusy) { return; }

            try
            {
                this.IsBusy = true;

                var option = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = "Внимание!",
                    Message = "Сигурни ли сте, че желаете да премахнете пакетa?",
                    OkText = "Изтрий",
                    CancelText = "Отказ"
                });

                // If the user cancels, nothing else happens except the finally block, which hides
                // a loader that was never shown and clears IsBusy.
                if (option)
                {
                    ShowLoading(SharedResources.PleaseWait);

                    //Изтриване на пакет от пратка
                    var deleteResult = await service.DeletePackingBox(new DeletePackingBoxRequestModel
                    {
                        Id = header.Id,
                        BoxId = id,
                        BusinessGroup_Id = localBusinessGroup.Id,
                        User_Id = localUser.Id
                    });
                    if (deleteResult.Code != 1)
                    {
                        throw new Exception(deleteResult.Message);
                    }

                    #region Промяна на екрана

                    ShowToast("Пакетът е премахнат успешно!", 2, ToastMessageType.Success, ToastPosition.Top);
                    await CreateUpdatePageCollection();

                    #endregion Промяна на екрана
                }
            }
            catch (Exception ex)
            {
                // The null fallback keeps the alert text from being null.
                await ShowAlertAsync(ex.Message ?? string.Empty, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }
        /// <summary>
        /// Asks for confirmation, then finishes the packing list on the server and leaves the page
        /// only after success. Every failure is shown as an alert and the page stays open.
        /// </summary>
        public async Task EndPackage()
        {
            if (this.IsBusy) { return; }

            try
            {
                this.IsBusy = true;

                var option = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = PackagesResource.Warning,
                    Message = string.Format("Искате ли да приключите пакетажа на " + header.DocumentNo + "?"),
                    OkText = PackagesResource.Yes,
                    CancelText = PackagesResource.No,
                });
                if (option)
                {
                    ShowLoading(SharedResources.PleaseWait);

                    //Приключване на пакетажа на избраната пратка
                    var result = await service.FinishPackagingList(new FinishPackagingListRequestModel
                    {
                        Id = header.Id,
                        PrinterNo = (int)printerNumber,
                        BusinessGroup_Id = localBusinessGroup.Id,
                        User_Id = localUser.Id
                    });
                    if (result.Code != 1)
                    {
                        throw new Exception("Възникна грешка с приключването на пакетажa: " + result.Message);
                    }
                    else
                    {
                        ShowToast(string.Format($"Успешно приключихте {"пакетажа"} на " + header.DocumentNo + "!"), 2, ToastMessageType.Success, ToastPosition.Top);
                    }

                    // Reached only on success, because a failed result throws first. Two pages are
                    // removed through the base helper before this page is popped.
                    RemoveNPageFromNavigationStack(2);
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, SharedResources.Error, SharedResources.Ok);
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Copies only Id and BoxId of each box into a new list row. The list is hidden when no
        /// boxes remain.
        /// </summary>
        private void CreateUpdateCollection()
        {
            this.BoxesLVCollection.Clear();

            foreach (var pb in foundBoxes)
            {
                this.BoxesLVCollection.Add(new PackingBoxLVModel
                {
                    Id = pb.Id,
                    BoxId = pb.BoxId,
                });
            }

            this.IsVisibleBoxLV = this.BoxesLVCollection.Count > 0;
        }
        /// <summary>
        /// The null check keeps a scan from failing when no view has set the callback.
        /// </summary>
        private void RaiseEventToCall_FocusSearchBar(bool result)
        {
            if (FocusSearchBar != null)
            {
                FocusSearchBar(result);
            }
        }
    }
}

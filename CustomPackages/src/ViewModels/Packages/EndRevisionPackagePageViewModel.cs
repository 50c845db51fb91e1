/*
 * Shows the items of one box whose scanned quantity differs from the expected one, and after
 * confirmation sends those scanned quantities to the service to end the revision of that box. The
 * page calls CreateUpdatePageCollection to fill ItemsCollection from the list passed to the
 * constructor, and EndRevisionCommand runs EndRevision. The same itemWithDiffQty list feeds both
 * the display and the request, so the rows the user sees are the items sent. On success the page
 * is popped and SetPageResult is invoked with true so the opener can react.
 */
using CustomPackages.UserInterface.ListViews.Models;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Custom.VelvaLix.RequestModels;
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
    public class EndRevisionPackagePageViewModel : BaseViewModel
    {
        /// <summary>
        /// Assigned by the opener and invoked through RaiseEventToCall_SetPageResult, which skips
        /// it when unset.
        /// </summary>
        public Action<bool> SetPageResult;

        private readonly VelvaLixService service;
        protected BoxVelvaLix currentBox;

        /// <summary>
        /// Stored as passed in; both the list rows and the EndRevision request are built from it.
        /// </summary>
        private List<ItemInBox> itemWithDiffQty;

        public Command EndRevisionCommand { get; set; }
        public ObservableCollection<ItemInBoxLVModel> ItemsCollection { get; set; }

        private string searchText;
        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                SetProperty(ref searchText, value);
            }
        }

        private string itemId;
        public string ItemId
        {
            get
            {
                return itemId;
            }
            set
            {
                SetProperty(ref itemId, value);
            }
        }

        private string description;
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                SetProperty(ref description, value);
            }
        }

        private bool isVisibleItemInfo;
        public bool IsVisibleItemInfo
        {
            get
            {
                return isVisibleItemInfo;
            }
            set
            {
                SetProperty(ref isVisibleItemInfo, value);
            }
        }

        /// <summary>
        /// Derived from Description and true only when it has non-whitespace text.
        /// </summary>
        public bool IsVisibleDescription
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Description);
            }
        }

        public EndRevisionPackagePageViewModel(INavigation navigation, BoxVelvaLix currentBox, List<ItemInBox> itemWithDiffQty)
        {
            this.Navigation = navigation;

            this.currentBox = currentBox;
            this.itemWithDiffQty = itemWithDiffQty;

            service = new VelvaLixService(apiUrlAddress);

            ItemsCollection = new ObservableCollection<ItemInBoxLVModel>();

            // CanExecute is always true; double taps are stopped by the IsBusy check in
            // EndRevision.
            this.EndRevisionCommand = new Command(async () => await EndRevision(),
                                  () =>
                                  {
                                      return true;
                                  });
        }

        public async Task CreateUpdatePageCollection()
        {
            try
            {
                ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);
                List<ItemInBox> allBoxItem = VelvaLixData.LocalData.AllBoxItems;

                // Cleared before refilling, so calling CreateUpdatePageCollection again shows each
                // item once.
                ItemsCollection.Clear();

                CreateUpdateCollection(itemWithDiffQty);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
                // A failure while building the list closes the page instead of leaving it half
                // filled.
                await Navigation.PopAsync();
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Maps each ItemInBox to one list row, keeping both the expected Quantity and the
        /// ScannedQty so the difference stays visible.
        /// </summary>
        private void CreateUpdateCollection(List<ItemInBox> items)
        {
            foreach (var item in items)
            {
                ItemsCollection.Add(new ItemInBoxLVModel()
                {
                    ItemId = item.Item_Id,
                    ItemDesc = item.Item_Desc,
                    BoxNo = item.BoxNo,
                    Quantity = item.Quantity,
                    ScannedQty = item.ScannedQty
                });
            }
        }

        public async Task EndRevision()
        {
            // A second tap while a request is running returns here, before the try, so the
            // running request keeps IsBusy.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                bool result = await Acr.UserDialogs.UserDialogs.Instance
                            .ConfirmAsync(new Acr.UserDialogs.ConfirmConfig
                            {
                                Title = Resources.PackagesResource.Warning,
                                Message = string.Format("Искате ли да приключите ревизията на пакет: " + currentBox.BoxNo + "? Количествата на артикулите ще бъдат променени!"),
                                OkText = Resources.PackagesResource.Yes,
                                CancelText = Resources.PackagesResource.No
                            });

                if (result)
                {
                    // Loading appears only after confirmation; a cancel still passes through the
                    // finally block.
                    ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);

                    // Each differing item is sent with its ScannedQty as the new Quantity, which
                    // is the change the confirmation text warns about.
                    var request = new EndRevisionPackageRequestModel
                    {
                        BoxId = currentBox.BoxNo,

                        User_Id = localUser.Id,
                        BusinessGroup_Id = localBusinessGroup.Id,
                        Items = itemWithDiffQty.Select(x => new BoxArticle
                        {
                            BoxNo = x.BoxNo,
                            ItemId = x.Item_Id,
                            Quantity = x.ScannedQty
                        }).ToList()
                    };

                    var revisionResult = await service.EndRevisionPackage(request);
                    // Any code other than 1 is a failure; the thrown message carries the box
                    // number and server text and leaves the page open for another try.
                    if (revisionResult.Code != 1) { throw new Exception($"{string.Format(Resources.PackagesResource.RevisionUnSuccess, currentBox.BoxNo)}.  {revisionResult.Message}"); }

                    await Navigation.PopAsync();
                    // Raised after the pop, so the handler runs once this page is off the stack;
                    // only the success path calls it.
                    RaiseEventToCall_SetPageResult(true);
                }


            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, SelveVik.Resources.Resx.SharedResources.Error, SelveVik.Resources.Resx.SharedResources.Ok);
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Null-checked so that a page which never assigns SetPageResult still completes.
        /// </summary>
        private void RaiseEventToCall_SetPageResult(bool result)
        {
            if (SetPageResult != null)
            {
                SetPageResult(result);
            }
        }
    }
}

/*
 * Moves all items from one package into another. The user scans or types a source code, which
 * FromBoxSearchOperations looks up and stores in fromBox. Scanning the target code in
 * ToBoxSearchOperations looks it up and immediately calls EditPackage, which checks that both
 * boxes belong to the same receiver, asks for confirmation and sends the merge request. fromBox
 * and toBox are state shared by these three methods and are reset to empty boxes after a
 * successful merge, so the next pair can be scanned. The Focus actions let the page move the
 * cursor to the entry that needs input.
 */
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Custom.VelvaLix.RequestModels;
using SelveVik.Services.Models.Custom.VelvaLix.ResultModels;
using SelveVik.Services.Services.Custom.VelvaLix;
using SelveVik.ViewModels.Base;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace CustomPackages.ViewModels.Packages
{
    public class MergePackagesPageViewModel : BaseViewModel
    {
        private readonly VelvaLixService service;

        /// <summary>
        /// Never null in the shown flow: set to empty BoxVelvaLix objects in the constructor and
        /// ClearPageData, and replaced only by a looked-up box whose BoxNo is non-null.
        /// </summary>
        private BoxVelvaLix fromBox;
        private BoxVelvaLix toBox;

        /// <summary>
        /// Set by the page; raised on lookup errors, on missing selections and after a merge to
        /// point the user at the right entry.
        /// </summary>
        public Action<bool> FocusFromBoxSearchBar;
        public Action<bool> FocusToBoxSearchBar;

        public ICommand FromBoxCommand { get; set; }
        public ICommand ToBoxCommand { get; set; }
        public Command EditCommand { get; set; }

        /// <summary>
        /// FromBoxValue holds the raw scanned or typed code, while FromBoxNo shows the number of
        /// the box actually found.
        /// </summary>
        private string fromBoxValue;
        public string FromBoxValue
        {
            get
            {
                return fromBoxValue;
            }
            set
            {
                SetProperty(ref fromBoxValue, value);
            }
        }

        private string fromBoxNo;
        public string FromBoxNo
        {
            get
            {
                return fromBoxNo;
            }
            set
            {
                SetProperty(ref fromBoxNo, value);
            }
        }

        private string toBoxNo;
        public string ToBoxNo
        {
            get
            {
                return toBoxNo;
            }
            set
            {
                SetProperty(ref toBoxNo, value);
            }
        }

        private string toBoxValue;
        public string ToBoxValue
        {
            get
            {
                return toBoxValue;
            }
            set
            {
                SetProperty(ref toBoxValue, value);
            }
        }

        /// <summary>
        /// Reads both boxes without a null check and relies on them never being null. It has no
        /// backing field, so the search methods raise its change notification in their finally
        /// blocks.
        /// </summary>
        public bool IsVisibleBtnMergePackage
        {
            get
            {
                if(string.IsNullOrEmpty(toBox.BoxNo) || string.IsNullOrEmpty(fromBox.BoxNo))
                {
                    return false;
                }
                return true;
            }
        }

        public MergePackagesPageViewModel(INavigation navigation)
        {
            this.Navigation = navigation;

            service = new VelvaLixService(apiUrlAddress);

            fromBox = new BoxVelvaLix();
            toBox = new BoxVelvaLix();

            // CanExecute always returns true; all three handlers share the IsBusy guard, so only
            // one of them runs at a time.
            this.FromBoxCommand = new Command(async () => await FromBoxSearchOperations(),
                                  () =>
                                  {
                                      return true;
                                  });

            this.ToBoxCommand = new Command(async () => await ToBoxSearchOperations(),
                                  () =>
                                  {
                                      return true;
                                  });

            this.EditCommand = new Command(async () => await EditPackage(),
                                  () =>
                                  {
                                      return true;
                                  });
        }

        public async Task FromBoxSearchOperations()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);

                // A leading ^ is stripped and then spaces are trimmed, so "^ @15" becomes "@15". A
                // lone "^" has length 1, is left as is and fails the @ check below.
                if (FromBoxValue != null && FromBoxValue.StartsWith("^") && FromBoxValue.Length > 1)
                    FromBoxValue = FromBoxValue.TrimStart('^').Trim();

                // Only codes starting with @ are looked up; anything else, including empty input,
                // is rejected without a service call.
                if (string.IsNullOrEmpty(FromBoxValue) || !FromBoxValue.StartsWith("@"))
                    throw new Exception($"Моля въведете код на пакет!");

                GetBoxByCodeResultModel result = await GetBoxByCode(FromBoxValue);

                // A code other than 1 is a service failure; a success with no box or no BoxNo is
                // reported as not found.
                if (result.Code != 1) { throw new Exception(result.Message); }
                if (result.Box?.BoxNo == null) { throw new Exception($"Не е намерен пакет с номер: {FromBoxValue} !"); }

                fromBox = result.Box;
                FromBoxNo = fromBox.BoxNo;
            }
            catch (Exception ex)
            {
                // Focus goes back to the source entry so the user can rescan.
                RaiseEventToCall_FocusFromBoxEntry(true);
                await ShowAlertAsync(ex.Message, "Грешка", SelveVik.Resources.Resx.SharedResources.Contunue);
            }
            finally
            {
                HideLoading();
                IsBusy = false;
                // Raised even on failure, so the merge button reflects the current fromBox and
                // toBox.
                OnPropertyChanged(nameof(IsVisibleBtnMergePackage));
            }
        }

        public async Task ToBoxSearchOperations()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);

                if (ToBoxValue != null && ToBoxValue.StartsWith("^") && ToBoxValue.Length > 1)
                    ToBoxValue = ToBoxValue.TrimStart('^').Trim();

                if (string.IsNullOrEmpty(ToBoxValue) || !ToBoxValue.StartsWith("@"))
                    throw new Exception($"Моля въведете код на пакет!");

                GetBoxByCodeResultModel result = await GetBoxByCode(ToBoxValue);

                if (result.Code != 1) { throw new Exception(result.Message); }
                if (result.Box?.BoxNo == null) { throw new Exception($"Не е намерен пакет с номер: {ToBoxValue} !"); }

                toBox = result.Box;
                ToBoxNo = toBox.BoxNo;
                // Cleared here because EditPackage returns at once while IsBusy is true.
                IsBusy = false;
                // EditPackage catches its own errors, so a failed merge shows its alert there and
                // does not reach this method's catch or refocus the target entry.
                await EditPackage();
            }
            catch (Exception ex)
            {
                RaiseEventToCall_FocusToBoxEntry(true);
                await ShowAlertAsync(ex.Message, "Грешка", SelveVik.Resources.Resx.SharedResources.Contunue);
            }
            finally
            {
                HideLoading();
                IsBusy = false;
                OnPropertyChanged(nameof(IsVisibleBtnMergePackage));
            }
        }

        public async Task EditPackage()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                // Checked here as well because EditCommand can run on its own, before either box
                // has been looked up.
                if (fromBox?.BoxNo == null || fromBox.BoxNo == String.Empty)
                {
                    RaiseEventToCall_FocusFromBoxEntry(true);
                    throw new Exception("Не сте избрали от кой пакет искате да взимате артикули.");
                }
                if (toBox?.BoxNo == null || toBox.BoxNo == String.Empty)
                {
                    RaiseEventToCall_FocusToBoxEntry(true);
                    throw new Exception("Не сте избрали в кой пакет искате да слагате артикули.");
                }

                // Both boxes must match on ReceiverType and ReceiverId; a box with the same
                // receiver id but a different type is still refused.
                if (fromBox.ReceiverType != toBox.ReceiverType || fromBox.ReceiverId != toBox.ReceiverId)
                {
                    throw new Exception("Двата пакета " + fromBox.BoxNo + " и " + toBox.BoxNo + " не са за един и същи клиент!");
                }

                bool result = await Acr.UserDialogs.UserDialogs.Instance
                            .ConfirmAsync(new Acr.UserDialogs.ConfirmConfig
                            {
                                Title = Resources.PackagesResource.Warning,
                                Message = string.Format("Искате ли да прехвърлите всички артикули от пакет " + fromBox.BoxNo + " в пакет " + toBox.BoxNo + " ?"),
                                OkText = Resources.PackagesResource.Yes,
                                CancelText = Resources.PackagesResource.No
                            });

                if (result)
                {
                    ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);

                    var request = new MergeBoxesRequestModel
                    {
                        FromBoxId = fromBox.BoxNo,
                        ToBoxId = toBox.BoxNo,

                        User_Id = localUser.Id,
                        BusinessGroup_Id = localBusinessGroup.Id
                    };

                    // Code 1 is success; anything else throws with both box numbers and the server
                    // message and keeps the scanned boxes, so the user can retry.
                    var mergeResult = await service.MergeBoxes(request);
                    if (mergeResult.Code != 1) { throw new Exception($"{ string.Format(Resources.PackagesResource.UnSuccessfullyMergePackage, fromBox.BoxNo, toBox.BoxNo)}.  {mergeResult.Message}"); }

                    base.ShowToast(string.Format(Resources.PackagesResource.SuccessfullyMergePackage, fromBox.BoxNo, toBox.BoxNo), 2, ToastMessageType.Success, Acr.UserDialogs.ToastPosition.Top);
                    // Resets both boxes and entries after success, so the next merge starts again
                    // from the source box.
                    ClearPageData();
                    RaiseEventToCall_FocusFromBoxEntry(true);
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
        /// Replaces the boxes with new empty instances rather than null, which keeps
        /// IsVisibleBtnMergePackage and the checks in EditPackage free of null references.
        /// </summary>
        private void ClearPageData()
        {
            fromBox = new BoxVelvaLix();
            FromBoxValue = string.Empty;
            FromBoxNo = string.Empty;
            toBox = new BoxVelvaLix();
            ToBoxValue = string.Empty;
            ToBoxNo = string.Empty;
        }

        /// <summary>
        /// Sends the code exactly as entered, including the @ prefix, together with the current
        /// user and business group.
        /// </summary>
        private async Task<GetBoxByCodeResultModel> GetBoxByCode(string searchString)
        {
            var result = await service.GetBoxByCode(new GetBoxByCodeRequestModel
            {
                BoxNo = searchString,
                User_Id = localUser.Id,
                BusinessGroup_Id = localBusinessGroup.Id
            });
            return result;
        }

        private void RaiseEventToCall_FocusFromBoxEntry(bool result)
        {
            if (FocusFromBoxSearchBar != null)
            {
                FocusFromBoxSearchBar(result);
            }
        }

        private void RaiseEventToCall_FocusToBoxEntry(bool result)
        {
            if (FocusToBoxSearchBar != null)
            {
                FocusToBoxSearchBar(result);
            }
        }
    }
}

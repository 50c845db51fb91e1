/*
 * Searches receivers of one fixed kind, contragent or object, by code and shows the matches. The
 * kind is set at construction, sent as SearchType, and stamped on every resulting row. A failed or
 * empty search hides the list and raises FocusSearchBar so the view can return focus to the search
 * box. Every search ends by clearing SearchText.
 */
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Services.Custom.VelvaLix;
using SelveVik.ViewModels.Base;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CustomPackages.UserInterface.ListViews.Models;

namespace CustomPackages.ViewModels.LoadPackages
{
    public class SearchReceiverPageViewModel : BaseViewModel
    {
        private readonly VelvaLixService service;

        /// <summary>
        /// 0 - Contragent;  1 - Object
        /// </summary>
        byte receiverType;

        public Command SearchCommand { get; set; }

        public ObservableCollection<ReceiverLVModel> ReceiversLVCollection { get; set; }

        /// <summary>
        /// Invoked with true after a failed search; it may stay null because it is called with the
        /// null-conditional operator.
        /// </summary>
        public Action<bool> FocusSearchBar;

        #region Properties
        private string searchText;

        public string SearchText
        {
            get { return searchText; }
            set { SetProperty(ref searchText, value); }
        }


        private bool isVisibleReceiversLV;

        public bool IsVisibleReceiversLV
        {
            get { return isVisibleReceiversLV; }
            set { SetProperty(ref isVisibleReceiversLV, value); }
        }

        /// <summary>
        /// Only 0 gives the contragent text; any other value gets the object text.
        /// </summary>
        public string SearchBarPlaceholder => receiverType == 0 ? "Търси по код на контрагент" : "Търси по код на обект";
        #endregion
        /// <summary>
        /// 0 - Contragent;  1 - Objects
        /// </summary>
        public SearchReceiverPageViewModel(INavigation navigation, byte receiverType)
        {
            this.Navigation = navigation;
            this.receiverType = receiverType;
            service = new VelvaLixService(apiUrlAddress);

            ReceiversLVCollection = new ObservableCollection<ReceiverLVModel>();

            SearchCommand = new Command<string>(async (string searchQuery) => await SearchOperations(searchQuery));

            // receiverType is already assigned above, so this notifies the placeholder for its
            // fixed value.
            OnPropertyChanged("SearchBarPlaceholder");
        }

        /// <summary>
        /// Terms shorter than 3 characters are rejected before any request, so "AB" fails while
        /// "ABC" is sent. A Code other than 1, or zero receivers, also becomes an error. While a
        /// search runs, IsBusy drops further calls.
        /// </summary>
        public async Task SearchOperations(string searchText)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                ShowLoading(SelveVik.Resources.Resx.SharedResources.PleaseWait);

                if (searchText.Length < 3)
                {
                    throw new Exception("Моля, въведете поне 3 символа!");
                }

                var result = await service.GetReceivers(new SelveVik.Services.Models.Custom.VelvaLix.RequestModels.GetReceiversRequestModel
                {
                    Code = searchText,
                    SearchType = receiverType,
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id,
                });

                if (result.Code != 1)
                {
                    throw new Exception(result.Message);
                }

                if (result.Receivers.Count < 1)
                {
                    var message = receiverType == 0 ?
                        $"Не e намерен контрагент по търсения критерий: {searchText}!" :
                        $"Не e намерен обект по търсения критерий: {searchText}!";

                    throw new Exception(message);
                }

                CreateUpdateItemsCollection(result.Receivers);

            }
            catch (Exception e)
            {
                // Hides the previous results so a failed search never leaves old rows visible.
                IsVisibleReceiversLV = false;
                RaiseEventToCall_FocusSearchBar(true);

                await ShowAlertAsync(e.Message, "Грешка", SelveVik.Resources.Resx.SharedResources.Contunue);
            }
            finally
            {
                SearchText = string.Empty;
                IsBusy = false;
                HideLoading();
            }
        }

        /// <summary>
        /// Rebuilds the rows from the service result. Type comes from receiverType, not from the
        /// returned model, so every row matches the search mode.
        /// </summary>
        void CreateUpdateItemsCollection(System.Collections.Generic.List<ReceiverModel> receivers)
        {
            ReceiversLVCollection.Clear();
            foreach (ReceiverModel item in receivers)
            {
                ReceiversLVCollection.Add(new ReceiverLVModel()
                {
                    Id = item.Id,
                    ReceiverId = item.ReceiverId,
                    Name = item.Name,
                    Code = item.Code,

                    Type = receiverType,
                    BgId = item.BgId,
                    UserId = item.UserId,
                    PackageId = item.PackageId
                });
            }
            IsVisibleReceiversLV = ReceiversLVCollection.Count > 0;
        }

        void RaiseEventToCall_FocusSearchBar(bool result)
        {
            FocusSearchBar?.Invoke(result);
        }
    }
}

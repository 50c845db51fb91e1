/*
 * Loads a revision's statistics page by page into RevisionLinesCollection. Each
 * UpdateRevisionLinesCollection call requests the page after currentPage with the base
 * pageSizeReference. CreateRevisionLinesCollection then appends the returned rows and decides
 * through loadMorePages whether more pages remain.
 */
using SelveVik.Models.Revision;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Revisions;
using SelveVik.Services.Models.Revisions.RequestModels;
using SelveVik.Services.Models.Revisions.ResultModels;
using SelveVik.Services.Services;
using SelveVik.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage
{
    public class RevisionStatisticPageViewModel : BaseViewModel
    {
        #region Private Fields

        private readonly RevisionService revisionService;
        private RevisionHeader revisionHeader;
        /// <summary>
        /// Holds only the page being added. It is cleared before each request so that earlier pages
        /// are not appended to the collection again.
        /// </summary>
        private List<RevisionStatistic> revisionStatisticSource;

        #endregion Private Fields

        //pagination
        private int currentPage;

        /// <summary>
        /// Set to false once the last page or an empty result arrives. After that,
        /// UpdateRevisionLinesCollection returns without making a request.
        /// </summary>
        public bool loadMorePages = true;

        #region Ctr

        public RevisionStatisticPageViewModel(INavigation navigation, RevisionHeader revisionHeader)
        {
            Navigation = navigation;
            this.revisionService = new RevisionService(apiUrlAddress);
            RevisionLinesCollection = new ObservableCollection<RevisionStatisticModel>();
            revisionStatisticSource = new List<RevisionStatistic>();
            this.revisionHeader = revisionHeader;
            RevisionLinesCollection.Clear();
        }

        #endregion Ctr

        #region Public properties

        public ObservableCollection<RevisionStatisticModel> RevisionLinesCollection { get; set; }

        #endregion Public properties

        #region Public Methods

        /// <summary>
        /// Returns at once when no pages remain. currentPage is raised only after a result with
        /// Code 1, so a failed request is retried with the same page number on the next call.
        /// </summary>
        public async Task UpdateRevisionLinesCollection()
        {
            try
            {
                if (!loadMorePages)
                {
                    return;
                }

                ShowLoading(SharedResources.PleaseWait);

                if (currentPage == 0)
                {
                    RevisionLinesCollection.Clear();
                }

                revisionStatisticSource.Clear();

                var result = await revisionService.GetRevisionStatistic(new GetRevisionStatisticRequestModel
                {
                    BusinessGroup_Id = this.revisionHeader.BusinessGroupId,
                    User_Id = localUser.Id,
                    RevisionId = this.revisionHeader.Id,
                    Page = currentPage + 1,
                    PageSize = pageSizeReference
                });

                if (result.Code != 1)
                {
                    throw new Exception(result.Message);
                }

                currentPage++;
                CreateRevisionLinesCollection(result);
            }
            catch (Exception exp)
            {
                await ShowAlertAsync(exp.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
            }
        }

        private void CreateRevisionLinesCollection(GetRevisionStatisticResultModel result)
        {
            // Example: with TotalPages 4, loading page 4 sets currentPage to 4 and stops paging. A
            // TotalItems of 0 stops paging after the first call.
            loadMorePages = result.TotalPages == currentPage || result.TotalItems == 0 ? false : true;
            revisionStatisticSource.AddRange(result.RevisionStatistics);
            foreach (var item in revisionStatisticSource)
            {
                RevisionLinesCollection.Add(new RevisionStatisticModel
                {
                    ItemId = item.ItemId,
                    Description = item.Description,
                    Quantity = item.Quantity,
                    No2 = item.No2
                });
            }
        }
        #endregion Public Methods
    }
}

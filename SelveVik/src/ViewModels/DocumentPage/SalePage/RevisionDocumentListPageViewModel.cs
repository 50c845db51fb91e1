/*
 * Keeps a list of revision headers in step with the server through three paths.
 * CreateDocumentsCollection() does the first load, SearchCommand runs SearchOperations and then
 * UpdatePageCollection to filter by number, and UpdatePageCollectionOnScroll adds the next page.
 * All of them fetch through GetRevisions and pass the result to the private
 * CreateDocumentsCollection. That method moves revisionsSource into RevisionsCollection and sets
 * loadMorePages from currentPage and the result's page totals. IsBusy only guards the search path.
 * Opening a row pushes RevisinonLinesPage with the header and revisionType.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SelveVik.Models.Revision;
using SelveVik.Services.Models.Revisions;
using SelveVik.Services.Models.Revisions.RequestModels;
using SelveVik.Services.Models.Revisions.ResultModels;
using SelveVik.Services.Services;
using SelveVik.ViewModels.Base;
using SelveVik.Views.Base;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage.SalePage
{
    /// <summary>
    /// View model for the stock-count list: loads the first page, searches by number, pages on
    /// scroll and opens a chosen or single match.
    /// </summary>
    public class RevisionDocumentListPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Built in the constructor from the base class's apiUrlAddress, and used by GetRevisions
        /// for every request.
        /// </summary>
        private readonly RevisionService revisionService;
        /// <summary>
        /// Holds only the rows of the fetch being added right now, not the whole list shown on
        /// screen.
        /// </summary>
        private List<RevisionHeader> revisionsSource;
        /// <summary>
        /// Backing field of Revisions, set only by the first load. The private
        /// CreateDocumentsCollection takes a parameter with the same name, which hides this field
        /// inside that method.
        /// </summary>
        private GetRevisionsResultModel revisions;
        private string searchText;
        /// <summary>
        /// The last page number requested. It is reset to 1 by the first load and by a search, and
        /// raised by one on each scroll.
        /// </summary>
        private int currentPage = 1;
        /// <summary>
        /// Set to false while search results replace the list, and set again by
        /// CreateDocumentsCollection from the latest result.
        /// </summary>
        public bool loadMorePages = true;

        public RevisionDocumentListPageViewModel(INavigation navigation)
        {
            Navigation = navigation;

            revisionService = new RevisionService(apiUrlAddress);
            revisionsSource = new List<RevisionHeader>();
            RevisionsCollection = new ObservableCollection<RevisionHeaderModel>();

            SearchCommand = new Command<string>(async (searchQuery) => await SearchOperations(searchQuery));
        }

        public ObservableCollection<RevisionHeaderModel> RevisionsCollection { get; set; }

        public GetRevisionsResultModel Revisions
        {
            get => revisions;
            set
            {
                SetProperty(ref revisions, value);
            }
        }

        public ICommand SearchCommand { get; set; }

        /// <summary>
        /// Nothing here assigns this field; OpenRevisionLine passes it on to RevisinonLinesPage as
        /// it stands.
        /// </summary>
        public Services.Models.Revisions.Enums.RevisionTypes revisionType;

        public string SearchText
        {
            get => searchText;
            set
            {
                SetProperty(ref searchText, value);
            }
        }

        /// <summary>
        /// A null argument throws at StartsWith, and the catch below shows that as an alert. For
        /// example, "^^ 123 " becomes "123", while "^" on its own is searched unchanged. The
        /// finally hides the loading indicator only when no search is running, because a running
        /// search hides its own.
        /// </summary>
        public async Task SearchOperations(string searchByDocNoOrBarcode)
        {
            try
            {
                if (searchByDocNoOrBarcode.StartsWith("^") && searchByDocNoOrBarcode.Length > 1)
                {
                    searchByDocNoOrBarcode = searchByDocNoOrBarcode.TrimStart('^').Trim();
                }
                // Paging is switched back on before each search; the result then decides whether
                // it stays on.
                loadMorePages = true;

                await UpdatePageCollection(searchByDocNoOrBarcode);
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, "Грешка", "Ok");
            }
            finally
            {
                if (!IsBusy)
                {
                    HideLoading();
                }
            }
        }

        /// <summary>
        /// Called with no arguments, GetRevisions asks for page 1 with no number filter.
        /// </summary>
        public async Task CreateDocumentsCollection()
        {
            try
            {
                ShowLoading(Resources.Resx.SharedResources.PleaseWait);

                GetRevisionsResultModel result = await GetRevisions();

                if (result.Code != 1)
                {
                    throw new Exception(result.Message);
                }

                // The call below receives the revisions field, so this assignment has to happen
                // first.
                Revisions = result;

                // Everything is cleared and the page reset before the new rows are added, so a
                // reload replaces the list instead of appending to it.
                RevisionsCollection.Clear();
                revisionsSource.Clear();
                currentPage = 1;

                CreateDocumentsCollection(revisions);
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, "Грешка", "Ok");

                // When the first load fails the page is closed after the alert, because there is
                // nothing to show.
                await Navigation.PopAsync(true);
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// With a null or empty number, the list is unfiltered, and the empty-result and
        /// single-match checks are skipped.
        /// </summary>
        public async Task UpdatePageCollection(string searchByDocumentNo = null)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                ShowLoading(Resources.Resx.SharedResources.PleaseWait);

                // Every search starts again from the first page.
                currentPage = 1; // скрол винаги започва от 1вата страница. 

                var revisionsResult = await GetRevisions(searchByDocumentNo, currentPage);

                if (revisionsResult.Code != 1)
                {
                    throw new Exception(revisionsResult.Message);

                }
                // Both failures throw before the clearing below, so the list on screen stays as it
                // was.
                if (revisionsResult.Revisions.Count == 0 && !string.IsNullOrEmpty(searchByDocumentNo))
                {
                    throw new Exception("Не е намеренa ревизия по търсения критерий :  " + searchByDocumentNo);
                }
                else if (revisionsResult.Revisions.Count() == 1 && !string.IsNullOrEmpty(searchByDocumentNo))
                {
                    // The single match is opened first; the list is then rebuilt behind it with
                    // that one row.
                    await OpenRevisionLine(BindRevisionHeaderModel(revisionsResult.Revisions.First()));
                }

                loadMorePages = false;

                // При търсене на документ chistim документите и начинаме отново от вързваме новатта търсена стойност. 
                revisionsSource.Clear();
                RevisionsCollection.Clear();
                // In the call below, currentPage is 1, so loadMorePages turns true again only when
                // the result has more than one page.
                CreateDocumentsCollection(revisionsResult);
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, Resources.Resx.SharedResources.Error, Resources.Resx.SharedResources.Ok);
            }
            finally
            {
                SearchText = null;
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// The search text is passed to the server as given; no leading "^" is removed here, and
        /// there is no IsBusy check.
        /// </summary>
        public async Task UpdatePageCollectionOnScroll(string searchText)
        {
            try
            {
                ShowLoading(Resources.Resx.SharedResources.PleaseWait);

                // Incremented before the request and taken back if it fails, so the next scroll
                // asks for the failed page again.
                currentPage++;

                // При търсене на документ chistim документите и начинаме отново от вързваме новите документи ot Scrol all. 
                revisionsSource.Clear();

                // Requests the incremented page with the same filter as the search that built the
                // list.
                var result = await GetRevisions(searchText, currentPage);


                if (result.Code != 1)
                {
                    currentPage--;
                    throw new Exception(result.Message);
                }

                // Adds the new page to RevisionsCollection without clearing it, so earlier pages
                // stay in the list.
                CreateDocumentsCollection(result);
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
        /// The display model is turned back into a RevisionHeader by the overload of
        /// BindRevisionHeaderModel that takes a model.
        /// </summary>
        public async Task OpenRevisionLine(RevisionHeaderModel revision)
        {
            try
            {
                await Navigation.PushAsync(new RevisinonLinesPage(BindRevisionHeaderModel(revision), revisionType), true);
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, "Грешка", "Ok");
            }
        }

        private void CreateDocumentsCollection(GetRevisionsResultModel revisions)
        {
            revisionsSource.AddRange(revisions.Revisions);

            // Walks the whole revisionsSource, so it has to be cleared before each fetch to keep
            // rows from being added twice.
            foreach (var doc in revisionsSource)
            {
                RevisionsCollection.Add(BindRevisionHeaderModel(doc));
            }

            // Loading stops on the last page or when there are no items at all; for example
            // TotalPages 2 and currentPage 2 gives false.
            loadMorePages = revisions.TotalPages == currentPage || revisions.TotalItems == 0 ? false : true;
        }

        /// <summary>
        /// DocumentType is always sent as 0, and the page size comes from the base class. The
        /// defaults give page 1 with no number filter.
        /// </summary>
        private async Task<GetRevisionsResultModel> GetRevisions(string documentNo = null, int page = 1)
        {

            return await revisionService.GetRevisions(new GetRevisionRequestModel
            {
                DocumentNo = documentNo,
                DocumentType = 0,
                BusinessGroup_Id = localBusinessGroup.Id,
                User_Id = localUser.Id, 
                Page = page,
                PageSize = pageSize
            });
        }

        /// <summary>
        /// Maps the header's Id to RevisionId; the other fields are copied one for one.
        /// </summary>
        private RevisionHeaderModel BindRevisionHeaderModel(RevisionHeader revision)
        {
            return new RevisionHeaderModel()
            {
                RevisionId = revision.Id,
                DocumentNo = revision.DocumentNo,
                Comment = revision.Comment,
                DocumentDate = revision.DocumentDate,
                ShelfId = revision.ShelfId,
                UseShelfs = revision.UseShelfs,
                BusinessGroupId = revision.BusinessGroupId,
                ShelfCode = revision.ShelfCode,
            };
        }

        /// <summary>
        /// The overload is chosen by the argument type. It maps RevisionId back to Id, so a round
        /// trip keeps the same values.
        /// </summary>
        private RevisionHeader BindRevisionHeaderModel(RevisionHeaderModel revision)
        {
            return new RevisionHeader()
            {
                Id = revision.RevisionId,
                DocumentNo = revision.DocumentNo,
                Comment = revision.Comment,
                DocumentDate = revision.DocumentDate,
                ShelfId = revision.ShelfId,
                UseShelfs = revision.UseShelfs,
                BusinessGroupId = revision.BusinessGroupId,
                ShelfCode = revision.ShelfCode
            };
        }
    }
}

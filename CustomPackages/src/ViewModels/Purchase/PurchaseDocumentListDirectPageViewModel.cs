/*
 * Loads a paged list of documents of one check type for the current business group and user, shows
 * them as DocumentModel items, and opens the lines page for a chosen document. A typed or scanned
 * search goes through ScannerBarcodeOperations into UpdatePageCollection, which restarts at page
 * 1, replaces the list and jumps straight to the document when a search finds exactly one.
 * Scrolling calls UpdateDocumentsCollectionOnScroll, which appends the next page. Both paths share
 * currentPage, documentsSource and loadMorePages, and both pass results to
 * CreateDocumentsCollection, which recomputes whether more pages remain.
 */
using System;
using SelveVik.Models.Documents.Enums;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Documents.RequestModels;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using SelveVik.Services.Services;
using System.Collections.Generic;
using System.Linq;
using SelveVik.ViewModels.Base;
using Xamarin.Forms;
using SelveVik.Resources.Resx;
using SelveVik.Models.Documents.Sale;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Views.Base;

namespace CustomPackages.ViewModels.Purchase
{
    public class PurchaseDocumentListDirectPageViewModel : BaseViewModel
    {

        #region Fields
        /// <summary>
        /// Number of the last page loaded into DocumentsCollection; every new search resets it to
        /// 1, and only a successful scroll request raises it.
        /// </summary>
        private int currentPage = 1;
        private readonly DocumentService documentService;
        /// <summary>
        /// Holds only the documents of the latest response; each caller empties it before
        /// CreateDocumentsCollection copies it into DocumentsCollection.
        /// </summary>
        private List<SelveVik.Services.Models.Documents.Document> documentsSource;
        /// <summary>
        /// Set to false while a new search rebuilds the list, then recomputed by
        /// CreateDocumentsCollection to tell whether a further page exists.
        /// </summary>
        public bool loadMorePages = true;
        #endregion

        #region Properties
        /// <summary>
        /// The check type filters every request, while the send/receive type is only handed on to
        /// the lines page.
        /// </summary>
        public PurchaseDocumentListDirectPageViewModel(INavigation navigation, SelveVik.Services.Models.Documents.Enums.DocumentForCheckTypes documentForCheckType, SelveVik.Models.Documents.Enums.DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType)
        {
            Navigation = navigation;
            this.documentForCheckType = documentForCheckType;
            this.documentForCheckSendReceiveType = documentForCheckSendReceiveType;
            documentService = new DocumentService(apiUrlAddress);
            documentsSource = new List<SelveVik.Services.Models.Documents.Document>();
            DocumentsCollection = new ObservableCollection<DocumentModel>();

            // Typed and scanned text take the same path, so both get the caret handling in
            // ScannerBarcodeOperations.
            SearchCommand = new Command<string>(async query => await ScannerBarcodeOperations(query));
        }
        public ObservableCollection<DocumentModel> DocumentsCollection { get; set; }
        private SelveVik.Services.Models.Documents.Enums.DocumentForCheckTypes documentForCheckType;
        private SelveVik.Models.Documents.Enums.DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType;

        public ICommand SearchCommand { get; set; }

        private string purchaseCountText, transferCountText;
        public string PurchaseCountText
        {
            get => purchaseCountText;
            set => SetProperty(ref purchaseCountText, value);
        }

        public string TransferCountText
        {
            get => transferCountText;
            set => SetProperty(ref transferCountText, value);
        }

        private string searchText;
        public string SearchText
        {
            get => searchText;
            set => SetProperty(ref searchText, value);
        }
        #endregion

        #region Commands
        public async Task ScannerBarcodeOperations(string docCodeBarcode)
        {
            try
            {
                // A leading caret is removed together with surrounding whitespace, e.g. "^ 1234 "
                // becomes "1234"; a lone "^" is searched as it is. A null argument throws here and
                // ends in the error alert.
                if (docCodeBarcode.StartsWith("^") && docCodeBarcode.Length > 1)
                {
                    docCodeBarcode = docCodeBarcode.TrimStart('^').Trim();
                }

                await UpdatePageCollection(docCodeBarcode);

            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
            }
            finally
            {
                // Hides the loader here as well, unless a search is still running; UpdatePageCollection
                // returns early without touching it when it is already busy.
                if (!IsBusy)
                    HideLoading();
            }
        }

     

        public async Task UpdatePageCollection(string searchText)
        {
            // A second search started while one is running is dropped, not queued.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);
                // A new search always starts again at the first page.
                currentPage = 1;

                var documentsResult = await documentService.GetDocumentsByType(new GetDocumentsByTypeRequestModel
                {
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id,
                    DocumentNo = searchText,
                    DocumentType = (int)documentForCheckType,
                    Page = currentPage,
                    PageSize = pageSize
                });

                // Any Code other than 1 is raised as an exception so the catch shows the service's
                // Message; the list then keeps its earlier contents.
                if (documentsResult.Code != 1)
                    throw new Exception(documentsResult.Message);

                // An empty result without search text is not an error; it just leaves the list
                // empty.
                if (documentsResult.Documents.Count == 0 && !string.IsNullOrEmpty(searchText))
                    throw new Exception("Не е намерен документ по търсения критерий :  " + searchText);

                // When a search finds exactly one document its lines page is opened at once; the
                // list below is still rebuilt after that navigation call returns.
                if (documentsResult.Documents.Count() == 1 && !string.IsNullOrEmpty(searchText))
                    await OpenDocumentLineIfDocCountIsEqualToOne(documentsResult);

                loadMorePages = false;
                documentsSource.Clear();
                DocumentsCollection.Clear();
                CreateDocumentsCollection(documentsResult);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
            }
            finally
            {
                // Clearing SearchText here empties the bound search box after success and failure
                // alike.
                SearchText = null;
                HideLoading();
                IsBusy = false;
            }
        }

        public async Task UpdateDocumentsCollectionOnScroll(string searchText)
        {
            try
            {
                ShowLoading(SharedResources.PleaseWait);
                // Leading carets are trimmed only when a caret appears somewhere, e.g. "^^55"
                // becomes "55" while "5^5" is kept; unlike ScannerBarcodeOperations, whitespace is
                // left in place.
                searchText = !string.IsNullOrWhiteSpace(searchText) && searchText.Contains("^") ? searchText?.TrimStart('^') : searchText;
                // The request asks for the next page. The page number is advanced only once that
                // page has been received.
                documentsSource.Clear();
                // documentsSource was emptied just above so CreateDocumentsCollection adds only
                // this page's documents to DocumentsCollection instead of re-adding earlier pages.
                var documentsResult = await documentService.GetDocumentsByType(new GetDocumentsByTypeRequestModel
                {
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id,
                    DocumentNo = searchText,
                    DocumentType = (int)documentForCheckType,
                    Page = currentPage + 1,
                    PageSize = pageSize
                });

                // On a failed response currentPage stays unchanged, so the next scroll asks for
                // the same page again.
                if (documentsResult.Code != 1)
                    throw new Exception(documentsResult.Message);

                currentPage++;
                CreateDocumentsCollection(documentsResult);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
            }
        }

        #endregion

        #region Helpers
        public async Task OpenDocumentLine(DocumentModel document)
        {
            try
            {
                // The page type comes from the document's own DocumentType rather than the list's
                // check type, and the document passed on is rebuilt from the model's copied
                // fields.
                await Navigation.PushAsync(new PurchaseDocumentLinesDirectPage((SelveVik.Services.Models.Documents.Enums.DocumentForCheckTypes)document.DocumentType, documentForCheckSendReceiveType, null, BindDocument(document)));
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
            }
        }

        /// <summary>
        /// Virtual so a subclass can change what a single search match does; the only caller passes
        /// a result holding exactly one document.
        /// </summary>
        protected virtual async Task OpenDocumentLineIfDocCountIsEqualToOne(GetDocumentsByTypeResultModel documentsResult)
        {
            await OpenDocumentLine(BindDocumentModel(documentsResult.Documents.First()));
        }

        private void CreateDocumentsCollection(GetDocumentsByTypeResultModel documents)
        {
            // Every item of documentsSource is added to DocumentsCollection, so the caller must
            // empty documentsSource first or earlier documents appear twice.
            documentsSource.AddRange(documents.Documents);
            foreach (var doc in documentsSource)
            {
                DocumentsCollection.Add(BindDocumentModel(doc));
            }

            // Example: with TotalPages 3, loading page 1 leaves it true, and scrolling to page 3
            // makes it false; a result with TotalItems 0 also makes it false.
            loadMorePages = documents.TotalPages == currentPage || documents.TotalItems == 0 ? false : true;
        }
        #endregion

        #region BindMethods
        /// <summary>
        /// Copies thirteen fields one by one; BindDocument copies the same set back, so a document
        /// sent through OpenDocumentLineIfDocCountIsEqualToOne reaches the lines page with only
        /// these fields.
        /// </summary>
        private DocumentModel BindDocumentModel(SelveVik.Services.Models.Documents.Document document)
        {
            return new DocumentModel()
            {
                Id = document.Id,
                BusinessGroup_Id = document.BusinessGroup_Id,
                DocumentId = document.DocumentId,
                DocumentNo = document.DocumentNo,
                DocumentDate = document.DocumentDate,
                DocumentType = document.DocumentType,
                Comment = document.Comment,
                ContragentCode = document.ContragentCode,
                ContragentName = document.ContragentName,
                CombinedNo = document.CombinedNo,
                IsForCollection = document.IsForCollection,
                DocumentDifference = document.DocumentDifference,
                VendorDocumentNo = document.VendorDocumentNo
            };
        }

        private SelveVik.Services.Models.Documents.Document BindDocument(DocumentModel document)
        {
            return new SelveVik.Services.Models.Documents.Document
            {
                Id = document.Id,
                BusinessGroup_Id = document.BusinessGroup_Id,
                DocumentId = document.DocumentId,
                DocumentNo = document.DocumentNo,
                DocumentDate = document.DocumentDate,
                DocumentType = document.DocumentType,
                Comment = document.Comment,
                ContragentCode = document.ContragentCode,
                ContragentName = document.ContragentName,
                CombinedNo = document.CombinedNo,
                IsForCollection = document.IsForCollection,
                DocumentDifference = document.DocumentDifference,
                VendorDocumentNo = document.VendorDocumentNo
            };
        }
        #endregion
    }
}

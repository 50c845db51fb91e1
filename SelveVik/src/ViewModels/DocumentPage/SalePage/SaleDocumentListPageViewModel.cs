/*
 * Loads and shows the documents awaiting check for one of three lists (sale with inventory,
 * transfer send, collection) and opens a chosen document on its own page.
 * GetDocumentsForCheckSetCountAndLoadDocument fetches per-type counts, picks which list to show
 * and announces that choice through MessagingCenter. UpdateDocumentsCollection reloads from page
 * one, and UpdateDocumentsCollectionOnScroll appends the next page. Both share currentPage,
 * documentsSource and loadMorePages, and both refresh the counts before fetching documents.
 * OpenDocumentLine may first ask for a shelf code and then pushes the document page with the
 * current type and that shelf code.
 */
using SelveVik.Managers.PageOperations;
using SelveVik.Models.Documents.Sale;
using SelveVik.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Services;
using SelveVik.ViewModels.Base;
using SelveVik.Views.Documents.BasePage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelveVik.Resources.Resx;

namespace SelveVik.ViewModels.DocumentPage.SalePage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class SaleDocumentListPageViewModel : BaseViewModel
    {
        #region Private Fields

        /// <summary>
        /// Created in the constructor from the base class's apiUrlAddress; it serves both the count
        /// request and the paged document request.
        /// </summary>
        private readonly DocumentService documentService;
        /// <summary>
        /// One-based page number sent as Page; UpdateDocumentsCollection resets it to 1 and each
        /// scroll load adds one.
        /// </summary>
        private int currentPage = 1;
        /// <summary>
        /// Holds only the raw documents of the latest fetched batch, because it is cleared before
        /// every load; CreateDocumentsCollection copies it into DocumentsCollection.
        /// </summary>
        private List<Document> documentsSource;
        /// <summary>
        /// Selects which list is requested and which type is broadcast; it can change after
        /// construction through SetDocumentForCheckType.
        /// </summary>
        private DocumentForCheckTypes documentForCheckType;
        /// <summary>
        /// Fixed at construction; it is sent with the count request and passed on to every opened
        /// document page.
        /// </summary>
        private DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType;
        /// <summary>
        /// True while another page may be fetched; it is forced false during a full reload and
        /// recomputed from the paging totals in CreateDocumentsCollection.
        /// </summary>
        public bool loadMorePages = true;
        private string saleCountText;
        private string collectionCountText;
        private string transferCountText;
        private string searchText;
        /// <summary>
        /// Shelf code picked for a collection; it is passed to the document page, so a null value
        /// reaches that page unless OpenDocumentLine prompted for one.
        /// </summary>
        private string currentShelfCodeCollection;
        private bool preCollectionChecked;
        /// <summary>
        /// Backing value for IsVisibleCollection, taken from the Collection entry of the last count
        /// result.
        /// </summary>
        private int collectionCount;

        #endregion Private Fields

        #region Public Constructors

        public SaleDocumentListPageViewModel(INavigation navigation, DocumentForCheckTypes documentForCheckType, DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType)
        {
            Navigation = navigation;
            this.documentForCheckType = documentForCheckType;
            this.documentForCheckSendReceiveType = documentForCheckSendReceiveType;
            documentService = new DocumentService(apiUrlAddress);
            documentsSource = new List<Document>();
            DocumentsCollection = new ObservableCollection<DocumentModel>();
            // The setting is read only here, so changing it later does not affect an existing
            // instance.
            preCollectionChecked = Convert.ToBoolean(AWMSData.Settings.PreCollection);

            // A search entered in the view runs through SearchOperations, which strips a leading
            // caret before reloading.
            SearchCommand = new Command<string>(async (string searchQuery) => await SearchOperations(searchQuery));
            // Lets bindings pick up the initial false value, since collectionCount starts at zero.
            OnPropertyChanged(nameof(IsVisibleCollection));
        }

        #endregion Public Constructors

        #region Public Properties

        public ObservableCollection<DocumentModel> DocumentsCollection { get; set; }

        public System.Windows.Input.ICommand SearchCommand { get; set; }

        public string SaleCountText
        {
            get { return saleCountText; }
            set { SetProperty(ref saleCountText, value); }
        }

        public string CollectionCountText
        {
            get { return collectionCountText; }
            set { SetProperty(ref collectionCountText, value); }
        }

        public string TransferCountText
        {
            get { return transferCountText; }
            set { SetProperty(ref transferCountText, value); }
        }

        public string SearchText
        {
            get { return searchText; }
            set { SetProperty(ref searchText, value); }
        }

        /// <summary>
        /// Derived value, so every change to collectionCount must be followed by OnPropertyChanged
        /// for this name, as GetDocumentsForCheckAndSetCounts does.
        /// </summary>
        public bool IsVisibleCollection => collectionCount > 0;

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Chooses the list type to show and broadcasts it. The type the page was opened with is
        /// kept if the counts contain a matching entry; otherwise the first type with a positive
        /// count wins, in the order Sale/Inventory, TransferSend, Collection. If none has a
        /// positive count, the type stays unchanged. Example: opened as Collection with counts Sale
        /// 0, Inventory 3, Collection 0 fails the first three tests, matches the fourth and
        /// switches to Sale.
        /// </summary>
        public async Task GetDocumentsForCheckSetCountAndLoadDocument()
        {
            try
            {
                ShowLoading(SharedResources.PleaseWait);

                // Cleared so a shelf code from an earlier session is not carried into the next
                // opened document.
                currentShelfCodeCollection = null;

                var documentsForCheckResult = await GetDocumentsForCheckAndSetCounts();

                #region This Activity Open with SaleDocument

                // The Sale and TransferSend tests require only that an entry exists, even with a
                // zero count, while the Collection test below also requires Count > 0.
                if (documentForCheckType == DocumentForCheckTypes.Sale && documentsForCheckResult.DocumentsInfo.Any(d => d.DocumentType == DocumentForCheckTypes.Sale || d.DocumentType == DocumentForCheckTypes.Inventory))
                {
                    MessagingCenter.Send<object, DocumentForCheckTypes>(this, "MessagingCallback_UpdateDocument_SaleDocumentListPage", documentForCheckType);
                }

                #endregion This Activity Open with SaleDocument

                #region This Activity Open with TransferDocument

                else if (documentForCheckType == DocumentForCheckTypes.TransferSend && documentsForCheckResult.DocumentsInfo.Any(d => d.DocumentType == DocumentForCheckTypes.TransferSend))
                {
                    MessagingCenter.Send<object, DocumentForCheckTypes>(this, "MessagingCallback_UpdateDocument_SaleDocumentListPage", documentForCheckType);
                }

                #endregion This Activity Open with TransferDocument

                #region This Activity Open with CollectionDocument

                else if (documentForCheckType == DocumentForCheckTypes.Collection && documentsForCheckResult.DocumentsInfo.Any(d => d.DocumentType == DocumentForCheckTypes.Collection && d.Count > 0))
                {
                    MessagingCenter.Send<object, DocumentForCheckTypes>(this, "MessagingCallback_UpdateDocument_SaleDocumentListPage", documentForCheckType);
                }

                #endregion This Activity Open with CollectionDocument

                else if (documentsForCheckResult.DocumentsInfo.Any(d => (d.DocumentType == DocumentForCheckTypes.Sale && d.Count > 0) || (d.DocumentType == DocumentForCheckTypes.Inventory && d.Count > 0)))
                {
                    // Changing the stored type here also changes what later GetDocumentsByType
                    // calls request.
                    SetDocumentForCheckType(DocumentForCheckTypes.Sale);
                    MessagingCenter.Send<object, DocumentForCheckTypes>(this, "MessagingCallback_UpdateDocument_SaleDocumentListPage", documentForCheckType);
                }
                else if (documentsForCheckResult.DocumentsInfo.Any(d => d.DocumentType == DocumentForCheckTypes.TransferSend && d.Count > 0))
                {
                    SetDocumentForCheckType(DocumentForCheckTypes.TransferSend);
                    MessagingCenter.Send<object, DocumentForCheckTypes>(this, "MessagingCallback_UpdateDocument_SaleDocumentListPage", documentForCheckType);
                }
                else if (documentsForCheckResult.DocumentsInfo.Any(d => d.DocumentType == DocumentForCheckTypes.Collection && d.Count > 0))
                {
                    SetDocumentForCheckType(DocumentForCheckTypes.Collection);
                    MessagingCenter.Send<object, DocumentForCheckTypes>(this, "MessagingCallback_UpdateDocument_SaleDocumentListPage", documentForCheckType);
                }
                else
                {
                    MessagingCenter.Send<object, DocumentForCheckTypes>(this, "MessagingCallback_UpdateDocument_SaleDocumentListPage", documentForCheckType);
                }
            }
            catch (Exception ex)
            {
                // On any failure the counters show zero and Sale is broadcast, so listeners still
                // receive a type before the alert appears.
                SaleCountText = "0";
                CollectionCountText = "0";
                TransferCountText = "0";
                MessagingCenter.Send<object, DocumentForCheckTypes>(this, "MessagingCallback_UpdateDocument_SaleDocumentListPage", DocumentForCheckTypes.Sale);
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Requests per-type counts for the current business group, user and send/receive type,
        /// throws with the server message when Code is not 1, then sets the three counter texts.
        /// Callers use the returned result to decide which list to show.
        /// </summary>
        protected async Task<GetDocumentsForCheckCountResultModel> GetDocumentsForCheckAndSetCounts()
        {
            var documentsForCheckCountResult = await documentService
                .GetDocumentsForCheckCount(new GetDocumentsForCheckCountRequestModel
                {
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id,
                    DocumentType = (int)documentForCheckSendReceiveType,
                    IsPreCollectionChecked = (preCollectionChecked == true)? 1 : 0
                });
            if (documentsForCheckCountResult.Code != 1)
            {
                throw new Exception(documentsForCheckCountResult.Message);
            }

            #region Set DocumentForCheckCount

            if (documentsForCheckCountResult.DocumentsInfo.Any(d => d.DocumentType == DocumentForCheckTypes.Sale) ||
                documentsForCheckCountResult.DocumentsInfo.Any(d => d.DocumentType == DocumentForCheckTypes.Inventory))
            {
                // Sale and Inventory are shown together in one counter. For example, Sale 2 and
                // Inventory 5 give "7".
                var countDocuments = documentsForCheckCountResult.DocumentsInfo.Where(x => x.DocumentType == DocumentForCheckTypes.Sale || x.DocumentType == DocumentForCheckTypes.Inventory).Sum(x => x.Count);
                SaleCountText = countDocuments.ToString();
            }
            else
            {
                SaleCountText = "0";
            }

            if (documentsForCheckCountResult.DocumentsInfo.Any(d => d.DocumentType == DocumentForCheckTypes.Collection))
            {
                // Only the first Collection entry is used if several are returned.
                var countCollectionDocuments = documentsForCheckCountResult.DocumentsInfo.First(d => d.DocumentType == DocumentForCheckTypes.Collection).Count;
                CollectionCountText = countCollectionDocuments.ToString();
                collectionCount = countCollectionDocuments;
            }
            else
            {
                CollectionCountText = "0";
                collectionCount = 0;
            }
            // Raised after both counter fields are set so the collection visibility follows the
            // new count.
            OnPropertyChanged(nameof(IsVisibleCollection));

            if (documentsForCheckCountResult.DocumentsInfo.Any(d => d.DocumentType == DocumentForCheckTypes.TransferSend))
            {
                TransferCountText = documentsForCheckCountResult.DocumentsInfo.First(d => d.DocumentType == DocumentForCheckTypes.TransferSend).Count.ToString();
            }
            else
            {
                TransferCountText = "0";
            }

            #endregion Set DocumentForCheckCount

            return documentsForCheckCountResult;
        }

        /// <summary>
        /// Removes a leading caret prefix from scanned input before reloading. For example, "^ 123"
        /// becomes "123", while a lone "^" is left as it is. A null argument fails at StartsWith
        /// and ends up in the alert.
        /// </summary>
        public async Task SearchOperations(string docCodeBarcode)
        {
            try
            {
                if (docCodeBarcode.StartsWith("^") && docCodeBarcode.Length > 1)
                {
                    docCodeBarcode = docCodeBarcode.TrimStart('^').Trim();
                }

                // Reset so the reload is not treated as finished paging before
                // CreateDocumentsCollection recomputes the flag.
                loadMorePages = true;
                await UpdateDocumentsCollection(docCodeBarcode);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
            }
            finally
            {
                // UpdateDocumentsCollection hides the indicator itself, so it is hidden here only
                // if no reload still holds the busy flag.
                if (!IsBusy)
                {
                    HideLoading();
                }
            }
        }

        /// <summary>
        /// Full reload from page one. Returns at once while IsBusy is set, so overlapping searches
        /// or refreshes are dropped rather than queued.
        /// </summary>
        public async Task UpdateDocumentsCollection(string searchText = null)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);

                // Counts are refreshed before the list, and a failure here aborts the reload
                // through the alert.
                await GetDocumentsForCheckAndSetCounts();

                currentPage = 1;

                GetDocumentsByTypeResultModel documentsResult = await GetDocumentsByType(searchText);
                if (documentsResult.Code != 1)
                {
                    throw new Exception(documentsResult.Message);
                }

                // An empty result is an error only for a search. Without search text an empty list
                // is simply shown.
                if (documentsResult.Documents.Count == 0 && !string.IsNullOrEmpty(searchText))
                {
                    throw new Exception("Не е намерен документ по търсения критерий :  " + searchText);
                }

                // A search with exactly one match opens that document directly, and the list below
                // is still rebuilt afterwards.
                if (documentsResult.Documents.Count() == 1 && !string.IsNullOrEmpty(searchText))
                {
                    await OpenDocumentLineIfDocCountIsEqualToOne(documentsResult);
                }

                loadMorePages = false;
                // Both lists are emptied so the first page replaces rather than extends what was
                // shown.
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
                // The search box is cleared whether the reload succeeded or failed.
                SearchText = null;

                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Appends the next page for the current search. Unlike UpdateDocumentsCollection, it has
        /// no IsBusy guard, does not reset currentPage and does not trim spaces. Leading carets are
        /// removed only when the text contains one, so "^ABC" becomes "ABC".
        /// </summary>
        public async Task UpdateDocumentsCollectionOnScroll(string searchText)
        {
            try
            {
                ShowLoading(SharedResources.PleaseWait);

                await GetDocumentsForCheckAndSetCounts();

                searchText = !string.IsNullOrWhiteSpace(searchText) && searchText.Contains("^") ? searchText?.TrimStart('^') : searchText;

                // The page is advanced before the request and rolled back if the request fails.
                // The next scroll therefore asks for the failed page again.
                currentPage++;
                // Cleared so CreateDocumentsCollection appends only this page's documents to what
                // DocumentsCollection already shows.
                documentsSource.Clear();

                var documentsResult = await GetDocumentsByType(searchText);
                if (documentsResult.Code != 1)
                {
                    currentPage--;
                    throw new Exception(documentsResult.Message);
                }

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

        /// <summary>
        /// Only updates the field. Callers must reload or broadcast for the change to reach the
        /// view.
        /// </summary>
        public void SetDocumentForCheckType(DocumentForCheckTypes newDocType)
        {
            documentForCheckType = newDocType;
        }

        /// <summary>
        /// When shelves are in use in collection mode, a shelf code is scanned on a temporary page
        /// first, and an empty result stops the opening with an alert. The document page then
        /// receives the resolved type, the send/receive type, the shelf code and a copy of the
        /// document.
        /// </summary>
        public async Task OpenDocumentLine(DocumentModel document)
        {
            try
            {
                if (useShelfs && documentForCheckType == DocumentForCheckTypes.Collection)
                {
                    var newPage = new BaseSetTempShelfCodePage();
                    await Navigation.PushAsync(newPage);

                    // The pushed page supplies its result before it is popped, so the navigation
                    // stack is back to this page before the document page is pushed.
                    var shelfCodeResult = await newPage.ReturnSetTempShelfCodePageResult();
                    await Navigation.PopAsync();

                    if (string.IsNullOrEmpty(shelfCodeResult))
                    {
                        throw new Exception("Не сте маркирали количка, в която ще се събира стоката!");
                    }

                    currentShelfCodeCollection = shelfCodeResult;
                }

                var documentType = GetDocumentForCheckType(document);
                // The array is positional and must match what CreatePage.CreateContentPage expects
                // for this page id.
                var parameters = new object[] { documentType, documentForCheckSendReceiveType, currentShelfCodeCollection, BindDocument(document) };
                var DocumentPage = CreatePage.CreateContentPage(40130, parameters);
                await Navigation.PushAsync(DocumentPage);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, "Грешка", "Ok");
            }
        }

        /// <summary>
        /// In collection mode every document opens as Collection. Otherwise the document's own
        /// numeric type is cast to the enum.
        /// </summary>
        public DocumentForCheckTypes GetDocumentForCheckType(DocumentModel document)
        {
            return documentForCheckType == DocumentForCheckTypes.Collection ? documentForCheckType : (DocumentForCheckTypes)document.DocumentType;
        }

        /// <summary>
        /// Virtual so a derived view model can change what happens when a search finds exactly one
        /// document.
        /// </summary>
        protected virtual async Task OpenDocumentLineIfDocCountIsEqualToOne(GetDocumentsByTypeResultModel documentsResult)
        {
            await OpenDocumentLine(BindDocumentModel(documentsResult.Documents.First()));
        }

        /// <summary>
        /// Appends the current batch to the bound collection and decides whether more pages remain.
        /// </summary>
        protected void CreateDocumentsCollection(GetDocumentsByTypeResultModel documents)
        {
            documentsSource.AddRange(documents.Documents);

            foreach (var doc in documentsSource)
            {
                DocumentsCollection.Add(BindDocumentModel(doc));
            }

            // Paging stops on the last page or when nothing exists. TotalPages 3 with currentPage
            // 3 gives false, TotalItems 0 gives false, and TotalPages 3 with currentPage 2 gives
            // true.
            loadMorePages = !(documents.TotalPages == currentPage || documents.TotalItems == 0);
        }

        /// <summary>
        /// Field-by-field copy into the bound model. Any field added here must also be added to
        /// BindDocument, or it is lost on the way to the document page.
        /// </summary>
        protected DocumentModel BindDocumentModel(Document document)
        {
            var documentForCheck = new DocumentModel()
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
                VendorDocumentNo = document.VendorDocumentNo,
                BoxId = document.BoxId,
            };

            return documentForCheck;
        }

        /// <summary>
        /// Reverse copy of BindDocumentModel, used to hand a service-side Document to the opened
        /// page.
        /// </summary>
        private Document BindDocument(DocumentModel document)
        {
            var doc = new Document()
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
                VendorDocumentNo = document.VendorDocumentNo,
                BoxId = document.BoxId,
            };

            return doc;
        }

        /// <summary>
        /// Requests one page of documents of the current type, filtered by document number when
        /// searchText is given. The page size comes from the base class, and currentPage must
        /// already hold the wanted page.
        /// </summary>
        private async Task<GetDocumentsByTypeResultModel> GetDocumentsByType(string searchText)
        {
            var documents = await documentService.GetDocumentsByType(new GetDocumentsByTypeRequestModel
            {
                BusinessGroup_Id = localBusinessGroup.Id,
                User_Id = localUser.Id,
                DocumentNo = searchText,
                DocumentType = (int)documentForCheckType,
                Page = currentPage,
                PageSize = pageSize,
                IsPreCollectionChecked = (preCollectionChecked == true) ? 1 : 0
            });

            return documents;
        }

        #endregion Public Methods
    }
}

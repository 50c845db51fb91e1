/*
 * Drives a list page of documents awaiting check, loaded page by page from DocumentService and
 * filtered by a document type that can switch between incoming (purchase and credit sale) and
 * transfer-receive. GetDocumentsForCheckSetCountAndLoadDocument fetches per-type counts, picks the
 * type to show and announces it through MessagingCenter. UpdateDocumentsCollection reloads page
 * one for a search or scan, and UpdateDocumentsCollectionOnScroll appends the next page; both
 * refresh the counts first. documentsSource, currentPage and loadMorePages are shared by these two
 * paths, and IsBusy keeps reloads from overlapping. Picking a document converts it back to a
 * service Document and pushes a detail page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SelveVik.Managers.PageOperations;
using SelveVik.Models.Documents.Enums;
using SelveVik.Models.Documents.Sale;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Services;
using SelveVik.ViewModels.Base;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage.SalePage
{
    public class PurchaseDocumentListPageViewModel : BaseViewModel
    {
        private readonly DocumentService documentService;
        /// <summary>
        /// Holds only the latest fetched batch; it is cleared before each fetch so
        /// CreateDocumentsCollection does not add earlier documents to the visible collection a
        /// second time.
        /// </summary>
        private List<Document> documentsSource;
        /// <summary>
        /// The type actually queried and announced; it starts as the constructor value but can be
        /// replaced by ChangeDocumentForCheckType.
        /// </summary>
        private DocumentForCheckTypes documentForCheckType;
        /// <summary>
        /// Fixed at construction in this class; it is sent as the type for the count request and
        /// passed on to the detail page.
        /// </summary>
        private DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType;
        private int currentPage = 1;
        /// <summary>
        /// Set false after a reload and recomputed by CreateDocumentsCollection from the server's
        /// page totals.
        /// </summary>
        public bool loadMorePages = true;
        private string purchaseCountText;
        private string transferCountText;
        private string searchText;

        public PurchaseDocumentListPageViewModel(INavigation navigation, DocumentForCheckTypes documentForCheckType, DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType)
        {
            Navigation = navigation;
            this.documentForCheckType = documentForCheckType;
            this.documentForCheckSendReceiveType = documentForCheckSendReceiveType;
            documentService = new DocumentService(apiUrlAddress);
            documentsSource = new List<Document>();
            DocumentsCollection = new ObservableCollection<DocumentModel>();
            // Search and scan input both go through ScannerBarcodeOperations, so the scanner
            // prefix is stripped before any reload.
            SearchCommand = new Command<string>(async (searchQuery) => await ScannerBarcodeOperations(searchQuery));
        }

        public ObservableCollection<DocumentModel> DocumentsCollection { get; set; }

        public ICommand SearchCommand { get; set; }

        public string PurchaseCountText
        {
            get => purchaseCountText;
            set
            {
                SetProperty(ref purchaseCountText, value);
            }
        }

        public string TransferCountText
        {
            get => transferCountText;
            set
            {
                SetProperty(ref transferCountText, value);
            }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                SetProperty(ref searchText, value);
            }
        }

        /// <summary>
        /// Branches are checked in order. The current type is kept when the response lists any
        /// entry of that type, even with a zero count; otherwise the first type with a positive
        /// count wins. Example: type Incoming with only a TransferRecive entry of count 3 fails the
        /// first three tests and switches to TransferRecive.
        /// </summary>
        public async Task GetDocumentsForCheckSetCountAndLoadDocument()
        {
            try
            {
                ShowLoading(Resources.Resx.SharedResources.PleaseWait);

                var documentsForCheck = await GetDocumentsForCheckAndSetCounts();

                if (documentForCheckType == DocumentForCheckTypes.Incoming && documentsForCheck.DocumentsInfo.Any(d => d.DocumentType == DocumentForCheckTypes.Purchase || d.DocumentType == DocumentForCheckTypes.CreditSale))
                {
                    MessagingCenter.Send<object, DocumentForCheckTypes>(this, "MessagingCallback_UpdateDocument_PurchaseDocumentListPage", documentForCheckType);
                }
                else if (documentForCheckType == DocumentForCheckTypes.TransferRecive && documentsForCheck.DocumentsInfo.Any(d => d.DocumentType == DocumentForCheckTypes.TransferRecive))
                {
                    MessagingCenter.Send<object, DocumentForCheckTypes>(this, "MessagingCallback_UpdateDocument_PurchaseDocumentListPage", documentForCheckType);
                }
                else if (documentsForCheck.DocumentsInfo.Any(d => d.DocumentType == DocumentForCheckTypes.Purchase && d.Count > 0 || d.DocumentType == DocumentForCheckTypes.CreditSale && d.Count > 0 ))
                {
                    ChangeDocumentForCheckType(DocumentForCheckTypes.Incoming);
                    MessagingCenter.Send<object, DocumentForCheckTypes>(this, "MessagingCallback_UpdateDocument_PurchaseDocumentListPage", documentForCheckType);
                }
                else if (documentsForCheck.DocumentsInfo.Any(d => d.DocumentType == DocumentForCheckTypes.TransferRecive && d.Count > 0))
                {
                    ChangeDocumentForCheckType(DocumentForCheckTypes.TransferRecive);
                    MessagingCenter.Send<object, DocumentForCheckTypes>(this, "MessagingCallback_UpdateDocument_PurchaseDocumentListPage", documentForCheckType);
                }
                else
                {
                    MessagingCenter.Send<object, DocumentForCheckTypes>(this, "MessagingCallback_UpdateDocument_PurchaseDocumentListPage", documentForCheckType);
                }
            }
            catch (Exception e)
            {
                // On any failure the counts are zeroed and Incoming is announced regardless of the
                // current type, so subscribers still get a type to load.
                PurchaseCountText = "0";
                TransferCountText = "0";
                MessagingCenter.Send<object, DocumentForCheckTypes>(this, "MessagingCallback_UpdateDocument_PurchaseDocumentListPage", DocumentForCheckTypes.Incoming);
                await ShowAlertAsync(e.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Throws when the response code is not 1, using the server message, so callers show it in
        /// their alert. The request type is the send/receive direction, not the list type.
        /// </summary>
        private async Task<GetDocumentsForCheckCountResultModel> GetDocumentsForCheckAndSetCounts()
        {
            var documentsForCheck = await documentService.GetDocumentsForCheckCount(new GetDocumentsForCheckCountRequestModel
            {
                BusinessGroup_Id = localBusinessGroup.Id,
                User_Id = localUser.Id,
                DocumentType = (int)documentForCheckSendReceiveType
            });

            if (documentsForCheck.Code != 1)
            {
                throw new Exception(documentsForCheck.Message);
            }
            if (documentsForCheck.DocumentsInfo.Any(d => d.DocumentType == DocumentForCheckTypes.Purchase) || documentsForCheck.DocumentsInfo.Any(d => d.DocumentType == DocumentForCheckTypes.CreditSale))
            {
                // Purchase and credit sale are summed into one figure; Purchase 2 plus CreditSale
                // 3 shows "5".
                var purchaseCount = documentsForCheck.DocumentsInfo.Where(x => x.DocumentType == DocumentForCheckTypes.Purchase || x.DocumentType == DocumentForCheckTypes.CreditSale).Sum(x => x.Count);
                PurchaseCountText = purchaseCount.ToString();
            }
            else
            {
                PurchaseCountText = "0";
            }
            if (documentsForCheck.DocumentsInfo.Any(d => d.DocumentType == DocumentForCheckTypes.TransferRecive))
            {
                // Only the first TransferRecive entry is read; any further entries of that type
                // are not counted.
                TransferCountText = documentsForCheck.DocumentsInfo.First(d => d.DocumentType == DocumentForCheckTypes.TransferRecive).Count.ToString();
            }
            else
            {
                TransferCountText = "0";
            }
            return documentsForCheck;
        }

        /// <summary>
        /// A barcode such as "^^ 123 " becomes "123": every leading caret is removed, then
        /// surrounding spaces. A lone "^" is searched as it is.
        /// </summary>
        public async Task ScannerBarcodeOperations(string docCodeBarcode)
        {
            try
            {
                if (docCodeBarcode.StartsWith("^") && docCodeBarcode.Length > 1)
                {
                    docCodeBarcode = docCodeBarcode.TrimStart('^').Trim();
                }

                await UpdateDocumentsCollection(docCodeBarcode);
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, "Грешка", "Ok");
            }
            finally
            {
                // While another reload still holds IsBusy, its loading indicator is left for that
                // reload to hide.
                if (!IsBusy)
                {
                    HideLoading();
                }
            }
        }

        /// <summary>
        /// A call made while a reload is running is dropped, not queued. The counts are refreshed
        /// first, so a failure there shows an alert and leaves the list as it was.
        /// </summary>
        public async Task UpdateDocumentsCollection(string searchText)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                ShowLoading(Resources.Resx.SharedResources.PleaseWait);

                await GetDocumentsForCheckAndSetCounts();
                
                // скрол винаги започва от 1вата страница. 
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

                if (documentsResult.Code != 1)
                {
                    throw new Exception(documentsResult.Message);
                }

                // An empty result is an error only for a real search; an empty search text lists
                // all documents of the type.
                if (documentsResult.Documents.Count == 0 && !string.IsNullOrEmpty(searchText))
                {
                    throw new Exception("Не е намерен документ по търсения критерий :  " + searchText);
                }
                else if(documentsResult.Documents.Count() == 1 && !string.IsNullOrEmpty(searchText))
                {
                    // A search that matches exactly one document opens it directly; the list is
                    // still rebuilt afterwards so it shows that document on return.
                    await OpenDocumentLineIfDocCountIsEqualToOne(documentsResult);
                }

                loadMorePages = false;
         
                // При търсене на документ chistim документите и начинаме отново от вързваме новатта търсена стойност. 
                documentsSource.Clear();
                // Both the batch and the visible collection are emptied so the new search result
                // replaces everything instead of appending.
                DocumentsCollection.Clear();
                CreateDocumentsCollection(documentsResult);
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, "Грешка", "Ok");
            }
            finally
            {
                // Clears the bound search text whether the search worked or not. Only the backing
                // field changes here; the method parameter of the same name is unaffected.
                SearchText = null;
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Unlike UpdateDocumentsCollection there is no IsBusy check, and only carets at the start
        /// are removed, without trimming spaces.
        /// </summary>
        public async Task UpdateDocumentsCollectionOnScroll(string searchText)
        {
            try
            {
                ShowLoading(Resources.Resx.SharedResources.PleaseWait);

                await GetDocumentsForCheckAndSetCounts();

                searchText = !string.IsNullOrWhiteSpace(searchText) && searchText.Contains("^") ? searchText?.TrimStart('^') : searchText;
                
                // Advanced before the request and taken back if the request fails.
                currentPage++;
                // Only the batch is cleared; the visible collection keeps earlier pages and
                // receives the new page appended.
                documentsSource.Clear();

                var detailsResult = await documentService.GetDocumentsByType(new GetDocumentsByTypeRequestModel
                {
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id,
                    DocumentNo = searchText,
                    DocumentType = (int)documentForCheckType,
                    Page = currentPage,
                    PageSize = pageSize
                });

                if (detailsResult.Code != 1)
                {
                    currentPage--;
                    throw new Exception(detailsResult.Message);
                }

                CreateDocumentsCollection(detailsResult);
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
        /// Only changes the filter; nothing is reloaded until one of the update methods runs.
        /// </summary>
        public void ChangeDocumentForCheckType(DocumentForCheckTypes newDocType)
        {
            this.documentForCheckType = newDocType;
        }

        /// <summary>
        /// The detail page receives its arguments in this order: the document's own type, the
        /// send/receive direction, null, and the converted Document. Failures while creating or
        /// pushing the page are shown as an alert.
        /// </summary>
        public async Task OpenDocumentLine(DocumentModel document)
        {
            try
            {
                object[] arguments = new object[] 
                {
                    (DocumentForCheckTypes)document.DocumentType,
                    documentForCheckSendReceiveType,
                    null,
                    BindDocument(document)
                };

                var page = CreatePage.CreateContentPage(40130, arguments);
                await Navigation.PushAsync(page, true);
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, "Грешка", "Ok");
            }
        }

        /// <summary>
        /// Virtual so a derived list page can handle a single search hit differently. The Document
        /// is converted to a DocumentModel here and back again inside OpenDocumentLine.
        /// </summary>
        protected virtual async Task OpenDocumentLineIfDocCountIsEqualToOne(GetDocumentsByTypeResultModel documentsResult)
        {
            await OpenDocumentLine(BindDocumentModel(documentsResult.Documents.First()));
        }

        /// <summary>
        /// Appends the new batch, then adds every document in documentsSource to the visible
        /// collection, which relies on callers having cleared documentsSource. Paging stops when
        /// the last page is reached or there are no items: with TotalPages 3, page 3 gives false
        /// and page 2 gives true.
        /// </summary>
        private void CreateDocumentsCollection(GetDocumentsByTypeResultModel documents)
        {
            documentsSource.AddRange(documents.Documents);

            foreach (var doc in documentsSource)
            {
                DocumentsCollection.Add(BindDocumentModel(doc));
            }

            loadMorePages = documents.TotalPages == currentPage || documents.TotalItems == 0 ? false : true;
        }

        /// <summary>
        /// Copies the same thirteen properties as BindDocument in the other direction; a property
        /// added to only one of the two mappings is lost on the round trip to the detail page.
        /// </summary>
        private DocumentModel BindDocumentModel(Document document)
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
                VendorDocumentNo = document.VendorDocumentNo,
            };
        }

        private Document BindDocument(DocumentModel document)
        {
            return new Document()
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
            };
        }
    }
}

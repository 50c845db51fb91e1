/*
 * Lists the lines of one document header and loads them from DocumentService one page at a time.
 * It also opens a detailed page or a serial numbers page for a line the user picks.
 * CreatePageCollection loads the first page and resets the paging state. UpdatePageCollection
 * appends later pages while loadMorePages stays true. Both hand each reply to
 * CreateUpdateCollection, which sets that flag, can keep only lines whose quantities differ, and
 * adds the page's lines to the bound collection. Most service replies with a Code other than 1 are
 * turned into exceptions and shown as alerts.
 */
using SelveVik.Models.Documents;
using SelveVik.Models.Documents.Enums;
using SelveVik.Models.References.Enums;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Services;
using SelveVik.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SelveVik.Managers.PageOperations;
using SelveVik.Views.Documents.BasePage;
using SelveVik.Views.Base;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage
{
    /// <summary>
    ///  ViewModel for <see cref="ReferencePage"/>
    /// </summary>
    public class ReferencePageViewModel : BaseViewModel
    {
        #region Private members
        private readonly DocumentService documentService;
        /// <summary>
        /// Running result of all loaded pages: the first page is assigned here and later pages are
        /// appended. It is also what PurchaseItemDetailedPage receives.
        /// </summary>
        private GetDocumentLinesResultModel documentLines;
        private Document documentHeader;
        /// <summary>
        /// Holds only the page currently being added, because both loaders clear it before
        /// CreateUpdateCollection runs.
        /// </summary>
        private List<DocumentLine> documentLinesSource;
        private DocumentForCheckTypes documentForCheckType;
        private DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType;
        /// <summary>
        /// When this is GetDifferences, CreateUpdateCollection drops every line whose checked
        /// quantity equals the document quantity.
        /// </summary>
        private ReferencesType differences;

        /// <summary>
        /// Number of the last page requested; it stays 0 until CreatePageCollection sets it to 1.
        /// </summary>
        private int currentPage;
        private string currentShelfCodeCollection;
        #endregion Private members

        #region Public members
        /// <summary>
        /// Load more for ListView
        /// </summary>
        public bool loadMorePages = true;
        #endregion  Public members

        #region Properties

        public ObservableCollection<DocumentLineModel> DocumentLinesCollection { get; set; }
        /// <summary>
        /// Raises property change through SetProperty so bindings see the new result after the
        /// first load.
        /// </summary>
        public GetDocumentLinesResultModel DocumentLines
        {
            get { return documentLines; }
            set
            {
                SetProperty(ref documentLines, value);
            }
        }
        /// <summary>
        /// Shelf code given by the caller. It is forwarded to the detailed pages, while the serial
        /// numbers page gets null in its place.
        /// </summary>
        public string CurrentShelfCodeCollection { get => currentShelfCodeCollection; set => currentShelfCodeCollection = value; }
        #endregion Properties

        #region Constructor/Initializer
        /// <summary>
        /// Start ReferencePageViewModel
        /// </summary>
        /// <param name="navigation"></param>
        /// <param name="documentForCheckType"></param>
        /// <param name="documentForCheckSendReceiveType"></param>
        /// <param name="documentHeader"></param>
        /// <param name="currentShelfCodeCollection"></param>
        public ReferencePageViewModel(INavigation navigation,
                                      DocumentForCheckTypes documentForCheckType,
                                      DocumentForCheckSendReceiveTypes documentForCheckSendReceiveType,
                                      Document documentHeader,
                                      ReferencesType differences,
                                      string currentShelfCodeCollection)
        {
            Navigation = navigation;
            // The service is built from the base view model's apiUrlAddress and is reused for
            // every request and for the bound document line.
            documentService = new DocumentService(apiUrlAddress);
            DocumentLinesCollection = new ObservableCollection<DocumentLineModel>();
            documentLinesSource = new List<DocumentLine>();
            documentLines = new GetDocumentLinesResultModel();
            this.documentForCheckType = documentForCheckType;
            this.documentForCheckSendReceiveType = documentForCheckSendReceiveType;
            this.documentHeader = documentHeader;
            this.differences = differences;
            DocumentLinesCollection.Clear();
            CurrentShelfCodeCollection = currentShelfCodeCollection;
        }
        #endregion Constructor/Initializer


        #region Public methods
        /// <summary>
        /// Loads page 1 and restarts the list, so it also works as a full reload.
        /// </summary>
        public async Task CreatePageCollection()
        {
            try
            {
                ShowLoading(SharedResources.PleaseWait);
                // Type 3 with isSale 1 is the listing request; the list uses pageSizeReference as
                // its page size.
                var documentLinesResult = await GetDocumentLines(3, 1, pageSizeReference);
                if (documentLinesResult.Code != 1)
                {
                    throw new Exception(documentLinesResult.Message);
                }
                // Clearing happens only after a successful reply, so a failed reload never empties
                // the lists itself.
                DocumentLinesCollection.Clear();
                documentLinesSource.Clear();
                currentPage = 1;
                DocumentLines = documentLinesResult;
                CreateUpdateCollection(documentLinesResult);
            }
            catch (Exception e)
            {
                // A failed first load leaves nothing to show, so the page is closed after the
                // alert.
                await ShowAlertAsync(e.Message, "Грешка", "Ok");
                await Navigation.PopAsync();
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Appends the next page, meant for load-more requests from the list.
        /// </summary>
        public async Task UpdatePageCollection()
        {
            try
            {
                // CreateUpdateCollection clears loadMorePages once the last page is in, so further
                // calls make no request.
                if (!loadMorePages)
                {
                    return;
                }
                ShowLoading(SharedResources.PleaseWait);
                // currentPage is still 0 only when no first page was loaded, so the list starts
                // over from page 1.
                if (currentPage == 0)
                {
                    DocumentLinesCollection.Clear();
                }
                // The page number is advanced before the request is made. If the request fails,
                // it is taken back and the next call asks for the same page again.
                currentPage++;
                // Without this clear, CreateUpdateCollection would add the lines of earlier pages
                // to the bound collection again.
                documentLinesSource.Clear();
                var documentLinesResult = await GetDocumentLines(3, 1, pageSizeReference, currentPage);
                if (documentLinesResult.Code != 1)
                {
                    currentPage--;
                    throw new Exception(documentLinesResult.Message);
                }
                // The accumulated DocumentLines grows with each page and is later handed to the
                // purchase detailed page.
                DocumentLines.Lines.AddRange(documentLinesResult.Lines);
                CreateUpdateCollection(documentLinesResult);
            }
            catch (Exception e)
            {
                // Unlike a failed first load, a failed later page keeps the user on the list.
                await ShowAlertAsync(e.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Choose deatiled page or serial numbers page
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public async Task ChooseSerialNumbersOrDetailedPage(DocumentLineModel document)
        {
            try
            {
                // The sheet offers a single option, the detailed page, plus cancel. Its title
                // falls back to an empty string when the line has no item id.
                ActionSheetConfig actionSheetMain = new ActionSheetConfig();
                List<ActionSheetOption> optionsActionSheet = new List<ActionSheetOption>();
                Dictionary<byte, string> activity = new Dictionary<byte, string>()
                {
                    {0, "Детайлна страница" },
                };

                optionsActionSheet.Add(new ActionSheetOption(activity[0],
                                             async () => await ClickedItemOpenDetailedPage(document),
                                             null));
                actionSheetMain.Options = optionsActionSheet;
                actionSheetMain.SetCancel("Отказ");
                actionSheetMain.SetTitle(document.ItemId ?? "");
                // ActionSheet is not awaited. The chosen option runs ClickedItemOpenDetailedPage,
                // which catches its own errors.
                UserDialogs.Instance.ActionSheet(actionSheetMain);
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, "Грешка", "Ok");
            }
        }

        /// <summary>
        /// Open detailed page
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public async Task ClickedItemOpenDetailedPage(DocumentLineModel document)
        {
            // IsBusy stops a second tap from starting another navigation while one is running. The
            // finally block resets it even when opening fails.
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);
                await OpenSaleItemDetailedPage(document);
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }
        #endregion  Public methods

        #region Private methods
        /// <summary>
        /// Create or update collection
        /// </summary>
        /// <param name="documentLines"></param>
        private void CreateUpdateCollection(GetDocumentLinesResultModel documentLines)
        {
            // The flag turns false once the last page is loaded or the document has no lines. With
            // TotalPages 3 it stays true after pages 1 and 2 and turns false when currentPage is
            // 3.
            loadMorePages = !((documentLines.TotalPages == currentPage) || (documentLines.TotalItems == 0));

            // Collection checks compare DocumentQuantity with CollectedQuantity, and other checks
            // compare it with Quantity. For example, 5 and 5 is dropped while 5 and 3 is kept. The
            // filtered list replaces Lines on the passed result object.
            if (this.differences == ReferencesType.GetDifferences)
            {
                if (documentForCheckType == DocumentForCheckTypes.Collection)
                {
                    documentLines.Lines = documentLines.Lines.Where(l => l.DocumentQuantity != l.CollectedQuantity).ToList();
                }
                else
                {
                    documentLines.Lines = documentLines.Lines.Where(l => l.DocumentQuantity != l.Quantity).ToList();
                }
            }

            documentLinesSource.AddRange(documentLines.Lines);

            // At this point documentLinesSource holds only this page's lines, so each line is
            // added to the bound collection once.
            foreach (var item in documentLinesSource)
            {
                DocumentLinesCollection.Add(BindDocumentLineModel(item, documentForCheckType));
            }
        }
        /// <summary>
        /// Open page detailed
        /// </summary>
        /// <param name="documentLine"></param>
        /// <returns></returns>
        private async Task OpenSaleItemDetailedPage(DocumentLineModel documentLine)
        {
            try
            {
                // Send documents reload page 1 of the list with pageSizeForList and fetch the
                // item's shelf locations. They then build the page registered under 40150 from the
                // argument array in this order.
                if (documentForCheckSendReceiveType == DocumentForCheckSendReceiveTypes.Send)
                {
                    //взимаме документния ред от базата данни
                    var documentLinesResult = await GetDocumentLines(3, 1, pageSizeForList);
                    if (documentLinesResult.Code != 1)
                    {
                        throw new Exception(documentLinesResult.Message);
                    }

                    //Взимаме рафтовете на които е артикула
                    var itemShelfLocationResult = await GetItemShelfLocation(documentLine);
                    if (itemShelfLocationResult.Code != 1)
                    {
                        throw new Exception($"Грешка с взимане на рафтовете на артикул {documentLine.ItemId}! {itemShelfLocationResult.Message}");
                    }

                    // The line is matched by item id only and searched only within that first
                    // page, so FirstOrDefault gives null when the item is not there.
                    var currentDocumentLine = documentLinesResult.Lines
                                                                    .FirstOrDefault(x => x.Item.Id == documentLine.ItemId);

                    var currentIsShelfLocation = itemShelfLocationResult.ItemShelfsLocations
                                                                        .FirstOrDefault(x => x.ShelfCode == currentDocumentLine.Item.ItemLastShelfNo);

                    Object[] parameters = new Object[] { documentForCheckType, documentHeader, documentLinesResult, currentDocumentLine, itemShelfLocationResult, CurrentShelfCodeCollection };

                    var createPage = CreatePage.CreateContentPage(40150, parameters) as BaseItemDetailedPage;

                    await Navigation.PushAsync(createPage);
                    return;
                }

                // Other documents search with type 2 and isSale 0. The item id is the search
                // string and the part number narrows the result.
                var findItem = await GetDocumentLines(2, 0, pageSize, 1, documentLine.ItemId, documentLine.PartNo);
                if (findItem.Code != 1)
                {
                    throw new Exception(findItem.Message);
                }
                // An empty search result is reported as no item found with that code or barcode.
                if (!findItem.Lines.Any())
                {
                    throw new Exception($"Не е намерен артикул с код/баркод № {documentLine.ItemId}");
                }

                // The match needs both item id and part number. First throws when none match, and
                // the catch below shows that as an alert.
                var item = findItem.Lines.First(i => i.Item.Id == documentLine.ItemId && i.PartNo == documentLine.PartNo);
                // The found line goes through the line view model and back to a document line that
                // is given documentService; the allocation call below is made on it.
                var currDocLine = BindDocumentLine(BindDocumentLineModel(item, documentForCheckType), documentService);

                // For document type 3, the allocation of received goods to customers is loaded on
                // the line before the page opens.
                if (documentHeader.DocumentType == 3)
                {
                    await currDocLine.GetAllocateOfReceivedGoodsToCustomers(documentHeader.BusinessGroup_Id, localUser.Id, documentHeader.Id);
                }

                // This path passes an empty shelf location result and the accumulated
                // DocumentLines, not a fresh list request.
                var itemForAcceptation = new PurchaseItemDetailedPage(documentForCheckType, documentHeader, documentLines, currDocLine, new GetItemShelfLocationResultModel(), CurrentShelfCodeCollection);
                await Navigation.PushAsync(itemForAcceptation, true);
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, "Грешка", "Ok");
            }
        }
        #region Serial numbers
        /// <summary>
        /// Open serial numbers page
        /// </summary>
        /// <param name="documentLine"></param>
        /// <returns></returns>
        public async Task ClickedItemOpenItemSerialNumbersPage(DocumentLineModel document)
        {
            // Same busy guard and loading handling as ClickedItemOpenDetailedPage; only the
            // alert's button text differs.
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);
                await OpenSerialNumbersPage(document);
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, "Грешка", "Излез");
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Open serial numbers page
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        private async Task OpenSerialNumbersPage(DocumentLineModel document)
        {
            try
            {
                // Serial numbers are requested by item id within this document for the header's
                // business group and the local user.
                var getSerialNumbers = await documentService.GetSerialNumbers(new GetSerialNumbersRequestModel()
                {
                    BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                    User_Id = localUser.Id,
                    DocumentForCheckId = documentHeader.Id,
                    ItemId = document.ItemId,
                    SerialNumbersSearchType = SerialNumbersSearchTypes.ByItemId
                });
                if (getSerialNumbers.Code != 1)
                {
                    throw new Exception(getSerialNumbers.Message);
                }

                //взимаме документния ред от базата данни
                var documentLinesResult = await GetDocumentLines(3, 1, pageSizeForList);
                if (documentLinesResult.Code != 1)
                {
                    throw new Exception(documentLinesResult.Message);
                }

                //Взимаме рафтовете на които е артикула
                var itemShelfLocationResult = await GetItemShelfLocation(document);

                // The line is matched by item id in page 1 of a list loaded with pageSizeForList.
                // Its ItemLastShelfNo then selects the shelf entry passed to the page.
                var currentDocumentLine = documentLinesResult.Lines
                                                                .FirstOrDefault(x => x.Item.Id == document.ItemId);

                var currentShelf = itemShelfLocationResult.ItemShelfsLocations
                                                                    .FirstOrDefault(x => x.ShelfCode == currentDocumentLine.Item.ItemLastShelfNo);

                // The serial numbers page is always given the Receiving type, whatever check type
                // this list was opened with.
                DocumentForCheckTypes documentForCheckTypes = DocumentForCheckTypes.Receiving;

                // The shelf code slot is null on this path. CreatePage builds the page registered
                // under 40120 from these arguments in this order.
                Object[] parameters = new Object[] { documentForCheckTypes, documentHeader, currentDocumentLine, getSerialNumbers, currentShelf, null };

                var createPage = CreatePage.CreateContentPage(40120, parameters) as BaseItemSerialNumbersPage;

                await Navigation.PushAsync(createPage);
            }
            catch (Exception e)
            {
                await ShowAlertAsync(e.Message, "Грешка", "Ok");
            }
        }
        #endregion Serial numbers
        /// <summary>
        /// Взимане на документни редове
        /// </summary>
        /// <returns></returns>
        private async Task<GetDocumentLinesResultModel> GetDocumentLines(int type, int isSale, int pageSize, int page=1, string searchString=null, string partNo=null)
        {
            // Every request carries the header's business group, the local user and the document
            // id. IsCombinedCheck is 0 only when CombinedNo is the text "0", and CheckType is 1
            // for collection checks and 0 otherwise. ExpiryDate is the current time. Page defaults
            // to 1 and the search string and part number to null.
            return await documentService.GetDocumentLines(new GetDocumentLinesRequestModel()
            {
                BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                User_Id = localUser.Id,
                Document_Id = documentHeader.Id,
                Type = type,
                SearchString = searchString,
                IsSale = isSale,
                IsCombinedCheck = documentHeader.CombinedNo == "0" ? 0 : 1,
                CheckType = documentForCheckType == DocumentForCheckTypes.Collection ? 1 : 0,
                ExpiryDate = DateTime.Now,
                SerialNo = null,
                PartNo = partNo,
                Page = page,
                PageSize = pageSize
            });
        }

        private async Task<GetItemShelfLocationResultModel> GetItemShelfLocation(DocumentLineModel document)
        {
            // Uses the local business group rather than the document header's. Collection checks
            // ask for all of the item's shelf locations and other checks ask for
            // ItemShelfLocations.
            return await documentService.GetItemShelfLocation(new GetItemShelfLocationRequestModel()
            {
                BusinessGroup_Id = localBusinessGroup.Id,
                User_Id = localUser.Id,
                ItemId = document.ItemId,
                DocumentForCheckHeaderId = documentHeader.Id,
                PartNo = document.PartNo,
                ItemShelfLocationSearchType = documentForCheckType == DocumentForCheckTypes.Collection ? ItemShelfLocationSearchTypes.AllItemShelfLocations : ItemShelfLocationSearchTypes.ItemShelfLocations
            });
        }
        #endregion Private methods
    }
}

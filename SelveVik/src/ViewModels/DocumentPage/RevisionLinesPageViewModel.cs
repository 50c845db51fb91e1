/*
 * Drives the page that lists the lines of one revision. The user can load the lines page by page,
 * search by barcode or shelf code, pick a shelf, open item details or statistics, and close the
 * revision. CreatePageCollection loads page one and resets the paging counter.
 * UpdatePageCollection then fetches the following pages, and both hand each page to
 * CreateUpdateCollection, which attaches picture info and appends rows to RevisionLinesCollection.
 * Searches go from ScannerBarcodeOperations to ItemOperations, which opens
 * RevisionItemDetailedPage for a single hit or shows an action sheet for several. IsBusy is shared
 * by ItemOperations, OpenItemDetailsPage and SelectShelf so that their work does not overlap.
 */
using Acr.UserDialogs;
using SelveVik.Models.Documents.Enums;
using SelveVik.Models.Revision;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Locations.RequestModels;
using SelveVik.Services.Models.Pictures;
using SelveVik.Services.Models.Pictures.RequestModels;
using SelveVik.Services.Models.Pictures.ResultModels;
using SelveVik.Services.Models.Revisions;
using SelveVik.Services.Models.Revisions.Enums;
using SelveVik.Services.Models.Revisions.RequestModels;
using SelveVik.Services.Models.Revisions.ResultModels;
using SelveVik.Services.Services;
using SelveVik.ViewModels.Base;
using SelveVik.Views.Base;
using SelveVik.Views.Documents.BasePage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage
{
    public class RevisionLinesPageViewModel : BaseViewModel
    {
        #region Private Fields

        /// <summary>
        /// Header of the revision being shown. Its Id and BusinessGroupId go into the service
        /// requests, and its ShelfId and ShelfCode seed the shelf label.
        /// </summary>
        private RevisionHeader revisionHeader;
        /// <summary>
        /// Passed unchanged to RevisionItemDetailedPage whenever an item is opened.
        /// </summary>
        private RevisionTypes revisionType;
        /// <summary>
        /// Backing field for RevisionLines. It holds the first page's result, and rows from later
        /// pages are appended to its ItemsForRevision list.
        /// </summary>
        private GetItemsForRevisionResultModel revisionLines;
        private readonly DocumentService documentService;
        private readonly RevisionService revisionService;
        protected PictureService pictureService;
        private string shelfText;
        //pagination
        private int currentPage;
        public string searchText;
        private string currentShelf;
        public EndingWithDifferencesTypes endingWithDifferencesType;
        /// <summary>
        /// Set by CreateUpdateCollection. Once it is false, UpdatePageCollection returns without
        /// requesting anything.
        /// </summary>
        public bool loadMorePages = true;
        #endregion Private Fields

        #region Ctr

        /// <summary>
        /// Wires the three services to the base class's apiUrlAddress and creates the commands. No
        /// data is loaded here, so the page must call CreatePageCollection to get the first page.
        /// </summary>
        public RevisionLinesPageViewModel(INavigation navigation, RevisionHeader revisionHeader, RevisionTypes revisionType)
        {
            Navigation = navigation;
            this.documentService = new DocumentService(apiUrlAddress);
            this.revisionService = new RevisionService(apiUrlAddress);
            this.pictureService = new PictureService(apiUrlAddress);

            RevisionLinesCollection = new ObservableCollection<RevisionLineModel>();
            RevisionLines = new GetItemsForRevisionResultModel();
            this.revisionHeader = revisionHeader;
            this.revisionType = revisionType;

            CloseRevisionCheckCommand = new Command
            (
           execute: async () =>
           {
               await CloseRevisionCheck();
           },
           canExecute: () =>
           {
               return true;
           });

            OpenRevisionStatisticCommand = new Command
            (
           execute: async () =>
           {
               await OpenRevisionStatistic();
           },
           canExecute: () =>
           {
               return true;
           });

            SearchCommand = new Command<string>(async (searchQuery) =>
            {
                await ScannerBarcodeOperations(searchQuery);
            });

            SelectShelfCommand = new Command
           (
          execute: async () =>
          {
              await SelectShelf();
          },
          canExecute: () =>
          {
              return true;
          });

            // The shelf label is filled only when the revision already has a shelf. Otherwise it
            // stays null until SelectShelf sets it.
            if (this.revisionHeader.ShelfId != null)
            {
                ShelfText = "Рафт: " + this.revisionHeader.ShelfCode;
            }
        }

        #endregion Ctr

        #region Public properties

        public ObservableCollection<RevisionLineModel> RevisionLinesCollection { get; set; }

        #endregion Public properties

        #region Commands

        public Command CloseRevisionCheckCommand { get; set; }

        public Command OpenRevisionStatisticCommand { get; set; }

        public Command SelectShelfCommand { get; set; }

        public ICommand SearchCommand { get; set; }

        #endregion Commands

        #region Public properies

        /// <summary>
        /// True when the stored result has at least one row. Only the RevisionLines setter raises a
        /// change for it, so the view re-reads it when CreatePageCollection replaces the result.
        /// </summary>
        public bool IsVisibleSlListView
        {
            get
            {
                return revisionLines.ItemsForRevision.Count > 0;
            }
        }

        public string SearchText
        {
            get { return searchText; }
            set { SetProperty(ref searchText, value); }
        }

        public GetItemsForRevisionResultModel RevisionLines
        {
            get
            {
                return revisionLines;
            }
            set
            {
                SetProperty(ref revisionLines, value);
                OnPropertyChanged(nameof(IsVisibleSlListView));
            }
        }

        public string ShelfText
        {
            get
            {
                return shelfText;
            }
            set
            {
                SetProperty(ref shelfText, value);
            }
        }

        /// <summary>
        /// Set by SelectShelf to the Id of the shelf just added to the revision. It raises no
        /// change notification.
        /// </summary>
        public string CurrentShelf
        {
            get
            {
                return currentShelf;
            }
            set
            {
                currentShelf = value;
            }
        }

        #endregion Public properies

        #region Public Methods

        /// <summary>
        /// Loads page one with the base pageSize (GetRevisionLines defaults page to 1) and replaces
        /// both the stored result and the visible rows. On a Code other than 1, or any exception,
        /// it shows the message and pops this page off the navigation stack.
        /// </summary>
        public async Task CreatePageCollection()
        {
            try
            {
                ShowLoading(SharedResources.PleaseWait);
                var result = await GetRevisionLines(RevisionSearchItemTypes.RevisionItems, null, pageSize);
                if (result.Code != 1)
                {
                    throw new Exception(result.Message);
                }
                RevisionLines = result;
                RevisionLinesCollection.Clear();
                // Marks page one as loaded. The next UpdatePageCollection therefore requests page
                // 2, and CreateUpdateCollection compares TotalPages with 1.
                currentPage = 1;

                CreateUpdateCollection(revisionLines);
            }
            catch (Exception exp)
            {
                await ShowAlertAsync(exp.Message, "Грешка", "Ok");
                await Navigation.PopAsync();
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// Fetches the page after currentPage and appends its rows. Example: after
        /// CreatePageCollection, currentPage is 1, so this requests page 2. If TotalPages is 2,
        /// CreateUpdateCollection then sets loadMorePages to false and later calls do nothing.
        /// </summary>
        public async Task UpdatePageCollection()
        {
            try
            {
                if (!loadMorePages)
                {
                    return;
                }

                ShowLoading(SharedResources.PleaseWait);

                // currentPage 0 means no page has been loaded yet, so any rows left in the
                // collection are dropped before page 1 is fetched.
                if (currentPage == 0)
                {
                    RevisionLinesCollection.Clear();
                }

                currentPage++;
                var result = await GetRevisionLines(RevisionSearchItemTypes.RevisionItems, null, pageSize, currentPage);

                if (result.Code != 1)
                {
                    // Rolls the counter back so the next call asks for the same page again instead
                    // of skipping it.
                    currentPage--;
                    throw new Exception(result.Message);
                }

                // Keeps RevisionLines holding every loaded row, while CreateUpdateCollection
                // receives only the new page.
                RevisionLines.ItemsForRevision.AddRange(result.ItemsForRevision);
                CreateUpdateCollection(result);
            }
            catch (Exception exp)
            {
                await ShowAlertAsync(exp.Message, SharedResources.Error, SharedResources.Ok);
            }
            finally
            {
                HideLoading();
            }
        }

        /// <summary>
        /// A leading caret marks a shelf code: "^A12" is searched as shelf "A12", and any other
        /// text is searched as a barcode. A lone "^" has length 1, so it is searched as a barcode.
        /// </summary>
        public async Task ScannerBarcodeOperations(string searchText)
        {
            try
            {
                var revisionSearchItemType = RevisionSearchItemTypes.BarcodeItems;

                if (searchText.StartsWith("^") && searchText.Length > 1)
                {
                    searchText = searchText.TrimStart('^').Trim();
                    revisionSearchItemType = RevisionSearchItemTypes.Shelf;
                }

                await ItemOperations(searchText, revisionSearchItemType);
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

        public async Task OpenRevisionStatistic()
        {
            try
            {
                await Navigation.PushAsync(new RevisionStatisticPage(this.revisionHeader), true);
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

        /// <summary>
        /// Asks for confirmation first, and only on OK calls the service. Only a result Code of 1
        /// leads to the toast and popping back; a cancelled dialog does nothing.
        /// </summary>
        public async Task CloseRevisionCheck()
        {
            try
            {
                if (await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = "Внимание!",
                    Message = "Сигурни ли сте, че искате да приключите ревизия № " + this.revisionHeader.DocumentNo + "?",
                    OkText = "Приключи",
                    CancelText = "Назад"
                }))
                {
                    ShowLoading(SharedResources.PleaseWait);
                    var result = await revisionService.CloseRevisionCheck(new CloseRevisionCheckRequestModel
                    {
                        BusinessGroup_Id = this.revisionHeader.BusinessGroupId,
                        User_Id = localUser.Id,
                        RevisionId = this.revisionHeader.Id
                    });
                    if (result.Code != 1)
                    {
                        throw new Exception(result.Message);
                    }

                    ShowToast("Успешно приключихте ревизия " + this.revisionHeader.DocumentNo + "!");
                    await Navigation.PopAsync();
                }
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

        /// <summary>
        /// When getFullDetails is true, the item is re-read from the service by ItemId (search type
        /// Item), and the first row returned is opened instead of the row passed in. The method
        /// returns at once while IsBusy is set, so callers that already hold IsBusy must clear it
        /// before calling.
        /// </summary>
        public async Task OpenItemDetailsPage(ItemForRevision itemForRevision, bool getFullDetails = false)
        {
            try
            {
                if (IsBusy)
                {
                    return;
                }

                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);

                if (getFullDetails)
                {
                    var resultModel = await GetRevisionLines(RevisionSearchItemTypes.Item, itemForRevision.ItemId, pageSizeForList);

                    if (resultModel.Code != 1)
                    {
                        throw new Exception("Грешка с взимане  на артикул " + itemForRevision.ItemId + "! "
                                   + resultModel.Message);
                    }

                    if (resultModel.ItemsForRevision.Count == 0)
                    {
                        throw new Exception("В документа не е намерен артикул с код/баркод № " + searchText);
                    }

                    itemForRevision = resultModel.ItemsForRevision.First();
                }

                await Navigation.PushAsync(new RevisionItemDetailedPage(this.revisionHeader, itemForRevision, revisionType));
            }
            catch (Exception exp)
            {
                await ShowAlertAsync(exp.Message, "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
                // Cleared in finally so that a failed lookup or push does not leave the other
                // IsBusy-guarded actions blocked.
                IsBusy = false;
            }
        }

        public async Task ShowSelectShelfPopUp()
        {
            await SelectShelf();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Works on one page's result. It sets loadMorePages, fetches pictures for that page's
        /// items, and copies each picture info onto the row with the same ItemId before binding the
        /// rows. Because it is declared async void, callers continue before the rows are added.
        /// </summary>
        private async void CreateUpdateCollection(GetItemsForRevisionResultModel revisionLines)
        {
            // Paging stops when the page just loaded is the last one or the result is empty. For
            // example, TotalPages 3 with currentPage 3 gives false, while currentPage 2 gives
            // true.
            loadMorePages = revisionLines.TotalPages == currentPage || revisionLines.TotalItems == 0 ? false : true;
            GetPictureInfoResultModel pictures = await GetItemPictures(revisionLines.ItemsForRevision);

            foreach (var item in pictures.Pictures)
            {
                revisionLines.ItemsForRevision.FirstOrDefault(x => x.ItemId == item.ItemId).PictureInfo = item;
            }

            // Adds only the rows of the page passed in, so rows are not added twice.
            foreach (var item in revisionLines.ItemsForRevision)
            {
                RevisionLinesCollection.Add(BindRevisionLineModel(item));
            }
        }

        /// <summary>
        /// Runs a lookup for the given search type with pageSizeForList. Empty or null text does
        /// nothing beyond the finally block. No rows throws, one row opens the details page, and
        /// several rows show an action sheet listing their ItemIds.
        /// </summary>
        private async Task ItemOperations(string searchText, RevisionSearchItemTypes revisionSearchItemType)
        {
            try
            {
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;
                ShowLoading(SharedResources.PleaseWait);
                if (!string.IsNullOrEmpty(searchText))
                {
                    var resultModel = await GetRevisionLines(revisionSearchItemType, searchText, pageSizeForList);

                    if (resultModel.Code != 1)
                    {
                        throw new Exception(resultModel.Message);
                    }

                    if (resultModel.ItemsForRevision.Count == 0)
                    {
                        throw new Exception("Не е намерен артикул с код/баркод № " + searchText);
                    }

                    if (resultModel.ItemsForRevision.Count == 1)
                    {
                        var ItemForRevision = resultModel.ItemsForRevision.First();
                        // OpenItemDetailsPage returns early while IsBusy is true, so the flag is
                        // cleared before handing over.
                        IsBusy = false;
                        // A shelf search already returns that shelf's rows, so only the other
                        // search types re-fetch the item by ItemId.
                        bool getFullDetails = revisionSearchItemType != RevisionSearchItemTypes.Shelf ? true : false;
                        await OpenItemDetailsPage(ItemForRevision, getFullDetails);
                    }
                    else
                    {
                        var config = new ActionSheetConfig();
                        var options = new List<ActionSheetOption>();

                        foreach (var documentLine in resultModel.ItemsForRevision)
                        {
                            options.Add(new ActionSheetOption(
                                documentLine.ItemId, async () =>
                                {
                                    // Runs later, when the user taps an option. The action sheet
                                    // call is not awaited, so by then the finally block below has
                                    // already cleared IsBusy.
                                    await OpenItemDetailsPage(documentLine, true);
                                }));
                        }

                        config.Options = options;
                        config.SetCancel("Отказ");
                        config.SetTitle("Избери артикул");

                        UserDialogs.Instance.ActionSheet(config);
                    }
                }
            }
            catch (Exception exp)
            {
                await ShowAlertAsync(exp.Message, "Грешка", "Продължи");
            }
            finally
            {
                // Clears the bound search box after every attempt, whether it succeeded or not.
                SearchText = null;
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sends one GetItemsForRevision request for this revision, with the business group and
        /// user taken from the base class. searchString is null for a plain page listing.
        /// </summary>
        private async Task<GetItemsForRevisionResultModel> GetRevisionLines(RevisionSearchItemTypes revisionSearchItemType, string searchString
            , int pageSize, int page = 1)
        {
            var result = await revisionService.GetItemsForRevision(new GetItemsForRevisionRequestModel
            {
                SearchParam = searchString,
                RevisionId = this.revisionHeader.Id,
                RevisionSearchItemType = revisionSearchItemType,
                BusinessGroup_Id = localBusinessGroup.Id,
                User_Id = localUser.Id,
                Page = page,
                PageSize = pageSize
            });

            return result;
        }

        private RevisionLineModel BindRevisionLineModel(ItemForRevision revisionLine)
        {
            return new RevisionLineModel
            {
                ItemId = revisionLine.ItemId,
                Description = revisionLine.Description,
                Quantity = revisionLine.Quantity,
                PictureInfo = revisionLine.PictureInfo,
            };
        }

        /// <summary>
        /// Pushes a barcode scan page, waits for its result and pops it. The shelf is accepted only
        /// when CheckIfShelfExists returns an Id and CheckIfShelfInRevision reports InRevision 0.
        /// Its items are then added to the revision, and if that call returns Code 1, the shelf
        /// label is updated and the list is reloaded from page one.
        /// </summary>
        private async Task SelectShelf()
        {
            try
            {
                if (IsBusy)
                {
                    return;
                }

                IsBusy = true;

                var rqCheckShelf = new CheckIfShelfExistsRequestModel();
                var rqAddRevisionLineItems = new AddShelfRevisionLineItemsRequestModel();

                rqCheckShelf.BusinessGroup_Id = localBusinessGroup.Id;
                var newPage = new BaseScanBarcodePage(title: "Сканиране на рафт",
                             message: "Моля, сканирайте рафт.",
                             errorIfEmpty: "Моля, сканирайте рафт номер.", hasToBeANumber: false);
                await Navigation.PushAsync(newPage);
                var shelfCodeResult = await newPage.ReturnPageResult();
                await Navigation.PopAsync();

                if (string.IsNullOrEmpty(shelfCodeResult))
                {
                    throw new Exception("Не сте маркирали рафт!");
                }

                rqCheckShelf.Shelf_Id = shelfCodeResult;

                ShowLoading(SharedResources.PleaseWait);
                var resultCheckIfShelfExists = await revisionService.CheckIfShelfExists(rqCheckShelf);

                var resultCheckIfShelfInRevision = await revisionService.CheckIfShelfInRevision(shelfCodeResult, localBusinessGroup.Id);

                if (resultCheckIfShelfExists.Id != null && resultCheckIfShelfInRevision.InRevision == 0)
                {
                    rqAddRevisionLineItems.ClearTable = 0;
                    rqAddRevisionLineItems.BusinessGroup_Id = localBusinessGroup.Id;
                    rqAddRevisionLineItems.Revision_Id = this.revisionHeader.Id;
                    rqAddRevisionLineItems.User_Id = localUser.Id;
                    rqAddRevisionLineItems.Lang_Id = localUser.Lang_Id;
                    rqAddRevisionLineItems.Shelf_Code = resultCheckIfShelfExists.ShelfCode;

                    var addRevisionShelfResult = await revisionService.AddShelfRevisionLineItems(rqAddRevisionLineItems);

                    if (addRevisionShelfResult.Code == 1)
                    {
                        CurrentShelf = resultCheckIfShelfExists.Id;
                        ShelfText = "Рафт: " + resultCheckIfShelfExists.ShelfCode;

                        // Reloads from page one so the list includes the items just added for the
                        // shelf. This runs while IsBusy is still set, which CreatePageCollection
                        // does not check.
                        await CreatePageCollection();
                    }
                }
                else
                {
                    // InRevision 1 means the shelf is already in a revision. Every other failing
                    // case, including an unknown shelf, is reported as not found.
                    if (resultCheckIfShelfInRevision.InRevision == 1)
                    {
                        throw new Exception("Този рафт присъства в ревизия и не може да бъде избран!");
                    }

                    throw new Exception("Не е намерен рафт!");
                }
            }
            catch (Exception exp)
            {
                await ShowAlertAsync(exp.Message, "Грешка", "Продължи");
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Requests picture info for all given items in one call, passing their ItemIds joined by
        /// commas, e.g. "A1,B2". Any exception yields a new, empty result model instead of failing
        /// the page load.
        /// </summary>
        private async Task<GetPictureInfoResultModel> GetItemPictures(List<ItemForRevision> items)
        {
            var picturesInfo = new GetPictureInfoResultModel();

            try
            {
                List<string> itemIds = items.Select(x => x.ItemId).ToList();
                string ids = string.Join(",", itemIds);

                picturesInfo = await pictureService.GetPictureInfo(new GetPictureInfoRequestModel
                {
                    ItemIds = ids,
                    BusinessGroup_Id = revisionHeader.BusinessGroupId,
                    User_Id = localUser.Id

                });
                return picturesInfo;
            }
            catch (Exception)
            {
                return picturesInfo;
            }
        }

        #endregion Private Methods
    }
}

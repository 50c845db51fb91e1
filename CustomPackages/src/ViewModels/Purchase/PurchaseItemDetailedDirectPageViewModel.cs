/*
 * Drives a detail screen for one purchase document line whose quantity is split among receivers by
 * scanning packages. The constructor stores the caller's document, line and distribution list,
 * builds the commands, and fills the bindable labels through UpdateContent. A scan enters
 * ScannerBarcodeOperations, which passes only codes starting with '@' to ShelfOperations. That
 * method resolves the package's receiver, picks the receiver's distribution row, may ask for a
 * country of origin, and calls SubmitQty. SubmitQty checks the typed quantity and the package,
 * posts the line, and reloads it through UpdateDocumentLinesAndDistribution, which pops the page
 * once the line is gone or fully collected.
 */
using Acr.UserDialogs;
using CustomPackages.UserInterface.ListViews.Models;
using CustomPackages.Views.Packages;
using CustomPackages.Views.Purchase;
using SelveVik;
using SelveVik.Helpers;
using SelveVik.Managers;
using SelveVik.Resources.Resx;
using SelveVik.Services;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Custom.VelvaLix.RequestModels;
using SelveVik.Services.Models.Custom.VelvaLix.ResultModels;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Models.Items.RequestModels;
using SelveVik.Services.Models.Pictures.ResultModels;
using SelveVik.Services.Services;
using SelveVik.Services.Services.Custom.VelvaLix;
using SelveVik.ViewModels.Base;
using SelveVik.Views.Documents.BasePage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CustomPackages.ViewModels.Purchase
{
    /// <summary>
    /// View model behind the direct purchase item page; relies on BaseViewModel for Navigation,
    /// IsBusy, localUser, localBusinessGroup, apiUrlAddress, printerNumber, pageSizeForList and the
    /// alert, toast and loading helpers.
    /// </summary>
    public class PurchaseItemDetailedDirectPageViewModel : BaseViewModel
    {
        protected Document documentHeader;
        /// <summary>
        /// Last line list fetched from the server; UpdateDocumentLinesAndDistribution replaces it
        /// on every reload and then looks up the current line inside it.
        /// </summary>
        protected GetDocumentLinesResultModel documentLines;
        protected readonly DocumentForCheckTypes documentForCheckType;

        protected readonly DocumentService documentService;
        protected readonly ItemService itemService;
        protected readonly RevisionService revisionService;
        private readonly VelvaLixService service;

        /// <summary>
        /// The line being worked on. It is replaced on every reload by the matching line from the
        /// fresh list, and most bindable properties and visibility flags read through it.
        /// </summary>
        private DocumentLine currentDocumentLine;
        /// <summary>
        /// First customer allocation of the line, or null when there is none; its presence hides
        /// the quantity grid via IsVisibleGridQuantities.
        /// </summary>
        private AllocateOfReceivedGoods currentAllocateOfReceivedGoods;
        /// <summary>
        /// Only ever set to an empty Shelf in the constructor, so the three shelf visibility flags
        /// depend solely on the Id a new Shelf carries.
        /// </summary>
        private Shelf currentItemShelf;
        /// <summary>
        /// Receivers and their needed and collected quantities for the current item;
        /// ShelfOperations searches it by receiver code and UpdateContent copies it into the list
        /// view collection.
        /// </summary>
        private GetItemDistributionResultModel distributionList;
        /// <summary>
        /// Distribution row of the receiver whose package was last scanned; SubmitQty checks the
        /// quantity against it and sends its DocumentLineId.
        /// </summary>
        private DistributionPurch currentDistributionList;
        private string itemId;
        private string description;
        private string description2;
        private string partNo;
        private string producerName;
        private string catalogNo;
        private string documentQuantityFormatted;
        private string packageValue;
        private string neededQuantityFormatted;
        private string collectedQuantityFormatted;
        private string markQuantity;
        private DistributionPurchLVModel selectedClient;
        /// <summary>
        /// Fixed shelf id sent with every posted distribution line, since this page never resolves
        /// a real shelf.
        /// </summary>
        private readonly string ShelfId = "DefaultShelf";

        /// <summary>
        /// Expects currentDocumentLine, its Item and its AllocateOfReceivedGoodsToCustomers to be
        /// non-null. itemShelfLocations and currentShelfCodeCollection are accepted but not stored.
        /// </summary>
        public PurchaseItemDetailedDirectPageViewModel(INavigation navigation,
                                                       DocumentForCheckTypes documentForCheckType,
                                                       Document documentHeader,
                                                       GetDocumentLinesResultModel documentLines,
                                                       DocumentLine currentDocumentLine,
                                                       GetItemShelfLocationResultModel itemShelfLocations,
                                                       string currentShelfCodeCollection,
                                                       GetItemDistributionResultModel distributionList)
        {
            Navigation = navigation;

            this.documentHeader = documentHeader;
            this.documentLines = documentLines;
            this.documentForCheckType = documentForCheckType;
            this.currentDocumentLine = currentDocumentLine;
            this.distributionList = distributionList;
            currentDistributionList = new DistributionPurch();
            // FirstOrDefault leaves the field null when the line has no allocations, which shows
            // the quantity grid.
            currentAllocateOfReceivedGoods = this.currentDocumentLine.AllocateOfReceivedGoodsToCustomers.FirstOrDefault();
            currentItemShelf = new Shelf();
            
            service = new VelvaLixService(apiUrlAddress);
            documentService = new DocumentService(apiUrlAddress);
            itemService = new ItemService(apiUrlAddress);

            DistributionPurchLVCollection = new ObservableCollection<DistributionPurchLVModel>();

            // Each command's can-execute delegate returns true, so the buttons are never disabled
            // by the commands themselves.
            CreatePackageCommand = new Command(async () => await CreatePackage(), () => true);
            // The lambdas read the fields when they run, so after a reload they act on the
            // replaced currentDocumentLine rather than the one passed in.
            AddCheckForPrintCommand = new Command(async () => await AddCheckForPrint(this.currentDocumentLine.Item.Id, this.documentForCheckType), () => true);
            InsertBarcodeCommand = new Command(async () => await InsertBarcode(this.documentHeader.BusinessGroup_Id, this.currentDocumentLine.Item.Id), () => true);

            // Must run after the services and the collection exist, because it fills
            // DistributionPurchLVCollection and reads distributionList; any exception here is
            // shown as an alert rather than thrown from the constructor.
            UpdateContent();

            OnPropertyChanged(nameof(IsVisibleDescription2));
            OnPropertyChanged(nameof(IsVisiblePartNo));
        }

        public ObservableCollection<DistributionPurchLVModel> DistributionPurchLVCollection { get; set; }
        public Command CreatePackageCommand { get; set; }
        public Command AddCheckForPrintCommand { get; set; }
        public Command InsertBarcodeCommand { get; set; }

        public string ItemId
        {
            get => itemId;

            set => SetProperty(ref itemId, value);
        }
        public string Description
        {
            get => description;

            set => SetProperty(ref description, value);
        }
        public string Description2
        {
            get => description2;

            // Raises the visibility change as well, so the label hides when UpdateContent sets
            // this to null.
            set
            {
                SetProperty(ref description2, value);
                OnPropertyChanged(nameof(IsVisibleDescription2));
            }
        }
        public string PartNo
        {
            get => partNo;

            // PartNo holds the already prefixed text built in UpdateContent, or null when the line
            // has no batch, which hides it.
            set
            {
                SetProperty(ref partNo, value);
                OnPropertyChanged(nameof(IsVisiblePartNo));
            }
        }
        public string ProducerName
        {
            get => producerName;

            set
            {
                SetProperty(ref producerName, value);
                OnPropertyChanged(nameof(IsVisibleProducerName));
            }
        }
        public string CatalogNo
        {
            get => catalogNo;

            set
            {
                SetProperty(ref catalogNo, value);
                OnPropertyChanged(nameof(IsVisibleCatalogNo));
            }
        }
        public string DocumentQuantityFormatted
        {
            get => documentQuantityFormatted;

            set => SetProperty(ref documentQuantityFormatted, value);
        }
        public string PackageValue
        {
            get => packageValue;

            set => SetProperty(ref packageValue, value);
        }
        public string CollectedQuantityFormatted
        {
            get => collectedQuantityFormatted;

            set => SetProperty(ref collectedQuantityFormatted, value);
        }
        public DistributionPurchLVModel SelectedClient
        {
            get => selectedClient;

            set => SetProperty(ref selectedClient, value);
        }
        public string MarkedQuantity
        {
            get => markQuantity;

            // A value containing '^' is dropped: the field keeps its previous text and no change
            // is raised. That character is also stripped from scanned and typed barcodes elsewhere
            // in this class.
            set
            {
                if (value.Contains("^"))
                    return;

                SetProperty(ref markQuantity, value);
            }
        }
        /// <summary>
        /// The visibility flags are computed on each read; only the four text ones are raised by
        /// setters, so the shelf, grid and entry flags reflect state only when the view reads them.
        /// </summary>
        public bool IsVisibleDescription2 => !string.IsNullOrWhiteSpace(Description2);
        public bool IsVisiblePartNo => !string.IsNullOrWhiteSpace(PartNo);
        public bool IsVisibleProducerName => !string.IsNullOrWhiteSpace(ProducerName);
        public bool IsVisibleCatalogNo => !string.IsNullOrWhiteSpace(CatalogNo);
        public bool IsVisibleShelfNotFoundMsg => currentItemShelf.Id is null;
        public bool IsVisibleItemLastShelfNo => currentItemShelf.Id is null && !string.IsNullOrWhiteSpace(currentDocumentLine.Item.ItemLastShelfNo);
        public bool IsVisibleShelfControls => currentItemShelf.Id is not null;
        public bool IsVisibleGridQuantities => currentAllocateOfReceivedGoods is null;
        /// <summary>
        /// Items with tracking hide the manual quantity entry.
        /// </summary>
        public bool IsVisibleEntryMarkQty => !currentDocumentLine.Item.ItemTracking;
        public ImageSource ImageSource
        {
            // Picks the first available source: a URL, then inline Base64 data, then a bundled
            // placeholder image. For example, a line with both Url and Base64String set loads from
            // the URL.
            get
            {
                if (currentDocumentLine is not null && currentDocumentLine.PictureInfo is not null && currentDocumentLine.PictureInfo.Url is not null)
                    return new UriImageSource { Uri = new Uri(currentDocumentLine.PictureInfo.Url) };
                else if (currentDocumentLine is not null && currentDocumentLine.PictureInfo is not null && currentDocumentLine.PictureInfo.Base64String is not null)
                    return ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(currentDocumentLine.PictureInfo.Base64String)));
                else
                    return ImageSource.FromFile("ImgNotFound55x55.png");
            }
        }

        /// <summary>
        /// Only warns; it does not change the marked quantity or block further work.
        /// </summary>
        public async Task CheckOrderMultiple()
        {
            // Warning!! за привеждане на артикули в кашони
            if (currentDocumentLine.Item.OrderMultiple > 1)
                await ShowAlertAsync("В кутията може да има повече от 1 бройка.", "Внимание!", "Продължи");
        }
        /// <summary>
        /// Fetches a picture only when the line has none or has neither a URL nor Base64 data;
        /// FirstOrDefault stores null when the server returns no pictures, so ImageSource falls
        /// back to the placeholder. ImageSource is raised in every case so the view re-reads it.
        /// </summary>
        public async Task LoadImage()
        {
            if (currentDocumentLine is not null && (currentDocumentLine.PictureInfo == null || currentDocumentLine.PictureInfo.Url == null && currentDocumentLine.PictureInfo.Base64String == null))
            {
                var res = await GetItemPicture(currentDocumentLine.Item.Id, documentHeader.BusinessGroup_Id);
                currentDocumentLine.PictureInfo = res.Pictures.FirstOrDefault();
            }

            OnPropertyChanged(nameof(ImageSource));
        }

        /// <summary>
        /// Entry point for scanner input. Only one scan is handled at a time through IsBusy, and
        /// every error, including non-package codes, ends in an alert.
        /// </summary>
        public async Task ScannerBarcodeOperations(string barcode)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                BaseViewModel.ShowLoading(SharedResources.PleaseWait);
                // Strips leading '^' characters and surrounding whitespace; for example "^^@123 "
                // becomes "@123".
                barcode = barcode.TrimStart('^').Trim();

                if (barcode.StartsWith("@"))
                {
                    // IsBusy is cleared before the shelf flow, so the guard above does not reject
                    // scans made while that flow is waiting on the country page; the finally block
                    // clears it again.
                    IsBusy = false;
                    await ShelfOperations(barcode);
                }
                else
                {
                    throw new Exception("Моля, сканирайте пакет!");
                }
            }
            catch (Exception x)
            {
                await ShowAlertAsync(x.Message, "Грешка", "Продължи");
            }
            finally
            {
                BaseViewModel.HideLoading();
                IsBusy = false;
            }
        }
        /// <summary>
        /// Thin wrapper that fills the common request fields from the header and user.
        /// IsCombinedCheck is 0 only when CombinedNo is exactly "0", and any other value, including
        /// null, gives 1.
        /// </summary>
        private async Task<GetDocumentLinesResultModel> GetDocumentLines(int type, int isSale, string searchString, int page = 1) => await documentService.GetDocumentLines(new GetDocumentLinesRequestModel
        {
            BusinessGroup_Id = documentHeader.BusinessGroup_Id,
            User_Id = localUser.Id,

            Document_Id = documentHeader.Id,

            DocumentForCheckType = (DocumentForCheckTypes)documentHeader.DocumentType,
            Type = type,
            SearchString = searchString,

            IsSale = isSale,
            IsCombinedCheck = documentHeader.CombinedNo == "0" ? 0 : 1,
            CheckType = 0,
            ExpiryDate = DateTime.Now,
            SerialNo = null,
            PartNo = null,

            Page = page,
            PageSize = pageSizeForList,
        });

        /// <summary>
        /// Looks up lines matching a barcode. One match is handled directly; several open a picker
        /// labelled with item ids. An empty barcode does nothing.
        /// </summary>
        private async Task ItemOperations(string itemBarCode, int type)
        {
            try
            {
                if (!string.IsNullOrEmpty(itemBarCode))
                {
                    var documentLinesResult = await GetDocumentLines(type, 0, itemBarCode, 1);

                    if (documentLinesResult.Code != 1)
                        throw new Exception(documentLinesResult.Message);
                    else if (documentLinesResult.Lines.Count == 0)
                        throw new Exception("Не е намерен артикул с баркод № " + itemBarCode);
                    else if (documentLinesResult.Lines.Count == 1)
                    {
                        await MarkQuantityOrOpenNewItem(documentLinesResult.Lines.First(), itemBarCode);
                    }
                    else
                    {
                        ActionSheetConfig actionSheetConfig = new ActionSheetConfig();
                        List<ActionSheetOption> actionSheetOptions = new List<ActionSheetOption>();

                        foreach (DocumentLine line in documentLinesResult.Lines)
                        {
                            actionSheetOptions.Add(new ActionSheetOption(line.Item.Id, async () => await MarkQuantityOrOpenNewItem(line, itemBarCode)));
                        }

                        actionSheetConfig.Options = actionSheetOptions;
                        actionSheetConfig.SetCancel("Отказ");
                        actionSheetConfig.SetTitle("Избери артикул");

                        // The action sheet is not awaited, so this method returns before the user
                        // chooses; the chosen option's callback runs afterward, outside this try
                        // block.
                        UserDialogs.Instance.ActionSheet(actionSheetConfig);
                    }
                }
            }
            catch (Exception x)
            {
                await ShowAlertAsync(x.Message, "Грешка", "Продължи");
            }
        }

        /// <summary>
        /// Switches to the given line only when its line id or item id differs from the current
        /// one, then reloads it with itemScanned true so the page stays open even if the line is
        /// complete. A scan of the current line changes nothing.
        /// </summary>
        private async Task MarkQuantityOrOpenNewItem(DocumentLine newDocumentLine, string itemBarCode)
        {
            if (currentDocumentLine.Id != newDocumentLine.Id || currentDocumentLine.Item.Id != newDocumentLine.Item.Id)
            {
                currentDocumentLine = newDocumentLine;

                await UpdateDocumentLinesAndDistribution(true, true);

                await LoadImage();
            }
        }
        /// <summary>
        /// Handles a package code: asks the server which contragent owns the package, maps that to
        /// a distribution row, and submits the marked quantity into the package. Any failure plays
        /// the sound and shows a warning.
        /// </summary>
        private async Task ShelfOperations(string box)
        {
            try
            {
                var boxResultTask = GetBoxContragent(box);
                var boxResult = await boxResultTask;
                

                if (boxResult.Code != 1)
                    throw new Exception("Пакетът не е намерен или е за друг контрагент.!");

                // Prefers the receiver's first row that still needs quantity. Otherwise it falls
                // back to any row for that receiver, so SubmitQty can reject the quantity as
                // already collected instead of reporting an unknown package.
                currentDistributionList = distributionList.List.Where(e => e.ReceiverCode == boxResult.ContragentCode && e.NeededQuantity > 0).FirstOrDefault();

                if (currentDistributionList == null)
                    currentDistributionList = distributionList.List.Where(e => e.ReceiverCode == boxResult.ContragentCode).FirstOrDefault();

                if (currentDistributionList != null)
                {
                    string countryOfOrigin = string.Empty;

                    // Foreign receivers need a country of origin before the quantity can be
                    // posted; domestic ones send an empty string.
                    if (await IsReceiverForeign(currentDistributionList.ReceiverCode))
                    {
                        var loadCountryOfOriginResult = await LoadCountryOfOrigin(currentDocumentLine.Item.Id);

                        // The loading overlay is hidden before the country page is pushed so the
                        // user can interact with it.
                        BaseViewModel.HideLoading();

                        ChooseItemCountryOfOrigin newPage = new ChooseItemCountryOfOrigin(loadCountryOfOriginResult.CountryOfOrigin);

                        await Navigation.PushAsync(newPage);

                        // Waits until the pushed page reports a choice; an empty result aborts the
                        // submit with an error.
                        countryOfOrigin = await newPage.ReturnPageResult();

                        await Navigation.PopAsync();

                        if (string.IsNullOrEmpty(countryOfOrigin))
                            throw new Exception("Моля изберете държава за произход на стоката!");
                    }

                    await SubmitQty(box, countryOfOrigin);
                }
                else
                    throw new Exception("Пакетът не е намерен или е за друг контрагент.!");
            }
            catch (Exception x)
            {
                AudioPlayerManager.Play();
                await ShowAlertAsync(x.Message, "Внимание", "Продължи");
            }
        }
        /// <summary>
        /// Treats Code 1 as foreign. Every other code, including a failed call, counts as domestic,
        /// so no country is asked for in that case.
        /// </summary>
        private async Task<bool> IsReceiverForeign(string receiverCode)
        {
            var isContragentForeignResult = await service.IsContragentForeign(new IsContragentForeignRequestModel
            {
                BusinessGroup_Id = localBusinessGroup.Id,
                User_Id = localUser.Id,
                Code = receiverCode
            });

            if (isContragentForeignResult.Code != 1)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Validates in order: the text must parse as a decimal in the current culture, be at least
        /// 1, and not exceed the receiver's NeededQuantity. For example, with NeededQuantity 3, a
        /// value of "2" passes, while "0.5" and "4" are rejected.
        /// </summary>
        private async Task SubmitQty(string box, string countryOfOrigin)
        {
            if (!decimal.TryParse(MarkedQuantity, out decimal quantity))
                throw new Exception("Не сте въвели количество!");
            else if (quantity < 1)
                throw new Exception("Количеството трябва да е по-голямо от 0!");
            else if (currentDistributionList == null || quantity > currentDistributionList.NeededQuantity)
                throw new Exception($"Количеството за {currentDistributionList.ReceiverCode} - {currentDistributionList.ReceiverName} е събрано!");

            // ValidateBox either returns true or throws, so reaching the block below means the
            // package was accepted.
            var boxResult = await ValidateBox(box);

            if (boxResult == true)
            {
                // Posts against the distribution row's DocumentLineId with the fixed ShelfId,
                // direction 0 and shelf use 1.
                var resultModel = await SendTheDistLineQuanty(documentHeader.Id, currentDistributionList.DocumentLineId, ShelfId, 0, 1, 0, quantity, box, countryOfOrigin);
                
                // Unlike the other service calls in this class, this one treats Code 0 as success.
                if (resultModel.Code != 0)
                    throw new Exception(resultModel.Message);

                // Reloads with itemScanned false, so the page pops itself once the line's
                // collected quantity reaches its document quantity.
                await UpdateDocumentLinesAndDistribution(false, false);
            }
        }
        /// <summary>
        /// Server-side check that the package may take goods for the selected receiver. Code -2
        /// means the package is already packed; any other code other than 1 means it is unknown or
        /// belongs to another receiver.
        /// </summary>
        private async Task<bool> ValidateBox(string box)
        {
            var validateBoxResult = await service.ValidateBox(new ValidateBoxRequestModel
            {
                BusinessGroup_Id = localBusinessGroup.Id,
                User_Id = localUser.Id,
                BoxId = box,
                ReceiverId = currentDistributionList.ReceiverCode
            });
                        

            if (validateBoxResult.Code != 1) {
                if (validateBoxResult.Code == -2)
                    throw new Exception("Сканираният пакет е вече пакетиран!");
                else
                    throw new Exception("Пакетът не е намерен или е за друг получател!");
            }
                 
            return true;
        }
        /// <summary>
        /// Wraps the marked quantity as a line carrying the item id, the line's document and
        /// checked quantities, and the detail id, then posts it together with the package and
        /// origin.
        /// </summary>
        private async Task<BaseResultModel> SendTheDistLineQuanty(string docId, string lineId, string shelfId, int locationDirection, int useShelf, int checkBeforeAdd, decimal qty, string box_id, string countryOfOrigin)
        {
            var distributionLine = new DocumentLineVelvaLix
            {
                Item = new Item { Id = this.currentDocumentLine.Item.Id },
                DocumentQuantity = currentDocumentLine.DocumentQuantity,
                CheckedQuantity = currentDocumentLine.Quantity,
                Current = qty,
                ScanedOrTyped = 1,
                Barcode = "",
                CheckBeforeAdd = 1,
                LineDetail_Id = lineId,
            };

            var resultModel = await service.InsertUntrackableDocumentLine(new UntrackableInsertVelvaLixRequest
            {
                BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                User_Id = localUser.Id,
                DocId = documentHeader.Id,
                ShelfId = ShelfId,
                LocationDirection = locationDirection,
                UseShelf = useShelf,
                Line = distributionLine,
                ActionType = 0,
                CartCode = "",
                PrinterNo = (int)printerNumber,
                Box_Id = box_id,
                CountryOfOrigin = countryOfOrigin
            });

            return resultModel;
        }

        /// <summary>
        /// Looks up a package by its code with the current business group and user.
        /// </summary>
        private async Task<GetBoxByCodeResultModel> GetBoxByCode(string boxId) => await service.GetBoxByCode(new GetBoxByCodeRequestModel
        {
            BusinessGroup_Id = localBusinessGroup.Id,
            User_Id = localUser.Id,
            BoxNo = boxId
        });
        /// <summary>
        /// Resolves which contragent a package belongs to; ShelfOperations compares its
        /// ContragentCode with the receiver codes in the distribution list.
        /// </summary>
        private async Task<GetBoxContragentResultModel> GetBoxContragent(string boxId) => await service.GetBoxContragent(new GetBoxByCodeRequestModel
        {
            BusinessGroup_Id = localBusinessGroup.Id,
            User_Id = localUser.Id,
            BoxNo = boxId
        });

        /// <summary>
        /// Refreshes the current line from the server and either redraws the page or leaves it.
        /// Errors from the line query are thrown to the caller.
        /// </summary>
        private async Task UpdateDocumentLinesAndDistribution(bool clearCurrentItemShelf, bool itemScanned)
        {
            // A line with no id and zero document quantity is queried with type 2 and not as a
            // sale; every other line with type 4 as a sale. Both search by item id and take only
            // the first page.
            if (currentDocumentLine.Id == null && currentDocumentLine.DocumentQuantity == 0)
                documentLines = await GetDocumentLines(2, 0, currentDocumentLine.Item.Id, 1);
            else
                documentLines = await GetDocumentLines(4, 1, currentDocumentLine.Item.Id, 1);

            if (documentLines.Code != 1)
                throw new Exception(documentLines.Message);

            // Matches by line id inside the fresh list; a line missing from the first page ends up
            // null and closes the page.
            currentDocumentLine = documentLines.Lines
                                               .Where(l => l.Id == currentDocumentLine.Id)
                                               .FirstOrDefault();

            // Pops when the line is gone, or when this reload follows a submit and the collected
            // quantity equals the document quantity. For example, DocumentQuantity 10 and Quantity
            // 10 after a submit pops, while the same values after a line switch redraw the page.
            if (currentDocumentLine is null || !itemScanned && currentDocumentLine.DocumentQuantity == currentDocumentLine.Quantity)
                await Navigation.PopAsync(true);
            else if (currentDocumentLine is not null)
            {
                // Requests the distribution with quantity 1 before redrawing, so the receiver rows
                // match the refreshed line.
                distributionList = await GetItemDistribution(currentDocumentLine.Item.Id, 1);
                UpdateContent();
            }
            else
                await Navigation.PopAsync(true);
        }
        /// <summary>
        /// Never throws: errors are shown as alerts. Callers get the server's result when its Code
        /// is not 1, or the initial empty model when the call itself throws.
        /// </summary>
        private async Task<GetItemDistributionResultModel> GetItemDistribution(string itemId, decimal quantity)
        {
            GetItemDistributionResultModel result = new GetItemDistributionResultModel();
            try
            {
                result = await service.GetItemDistribution(new GetItemDistributionRequestModel
                {
                    BusinessGroup_Id = localBusinessGroup.Id,
                    User_Id = localUser.Id,

                    DocumentId = documentHeader.Id,
                    ItemId = itemId,
                    Quantity = quantity,
                });

                if (result.Code != 1)
                    throw new Exception("Възникна грешка с вземането на артикули");
            }
            catch (Exception x)
            {
                await ShowAlertAsync(x.Message ?? "", "Грешка", "Ok");
            }
            return result;
        }
        /// <summary>
        /// Rebuilds every label and the receiver list from currentDocumentLine and
        /// distributionList, resets the marked quantity to 1, and signals the page. Exceptions are
        /// shown with the non-async alert so the constructor can call it.
        /// </summary>
        private void UpdateContent()
        {
            try
            {
                ItemId = currentDocumentLine.Item.Id;
                Description = currentDocumentLine.Item.Description;
                Description2 = currentDocumentLine.Item.Description2;
                // Blank optional fields become null rather than a bare prefix, so their visibility
                // flags hide them.
                PartNo = !string.IsNullOrWhiteSpace(currentDocumentLine.PartNo) ? $"партида: {currentDocumentLine.PartNo}" : null;
                ProducerName = !string.IsNullOrWhiteSpace(currentDocumentLine.Item.ProducerName) ? $"производител: {currentDocumentLine.Item.ProducerName}" : null;
                CatalogNo = !string.IsNullOrWhiteSpace(currentDocumentLine.Item.CatalogNo) ? $"каталог №: {currentDocumentLine.Item.CatalogNo}" : null;
                DocumentQuantityFormatted = $"{currentDocumentLine.DocumentQuantity.ConvertDecimalToString()} бр";
                CollectedQuantityFormatted = $"{currentDocumentLine.Quantity.ConvertDecimalToString()} бр";
                PackageValue = "Сканирайте пакет!";

                DistributionPurchLVCollection.Clear();

                foreach (var e in distributionList.List)
                {
                    // This holds when NeededQuantity is zero. Those rows get Prio 1 on the shared
                    // distribution objects, and the mark persists across later redraws.
                    if (e.CollectedQuantity + e.NeededQuantity == e.CollectedQuantity)
                        e.Prio = 1;
                }
                
                // OrderBy is stable, so rows keep the server's order within each Prio value, and
                // rows with a lower Prio come before those marked 1.
                foreach (var e in distributionList.List.OrderBy(e => e.Prio))
                {
                    DistributionPurchLVCollection.Add(new DistributionPurchLVModel
                    {
                        Id = e.Id,
                        DocumentId = e.DocumentId,
                        DocumemtNo = e.DocumemtNo,
                        DocumentType = e.DocumentType,
                        DocumentLineId = e.DocumentLineId,
                        ReceiverCode = e.ReceiverCode,
                        ReceiverName = e.ReceiverName,
                        NeededQuantity = e.NeededQuantity,
                        PlaceQuantity = e.PlaceQuantity,
                        Comment = e.Comment,
                        CollectedQuantity = e.CollectedQuantity,
                    });
                }

                // Set after the list is rebuilt so each redraw starts from one unit; the
                // MessagingCenter message that follows notifies subscribers to this key that the
                // redraw is done.
                MarkedQuantity = "1";

                MessagingCenter.Send((object)this, "MessagingCallback_EntryMarkQtySetFocus_PurchaseItemDetailedDirectPage");
            }
            catch (Exception x)
            {
                ShowAlert(x.Message ?? "", "Грешка", "Ok");
            }
        }
        /// <summary>
        /// Opens the package creation page for the selected receiver. When none is selected, the
        /// first distribution row's receiver code and name are used.
        /// </summary>
        public async Task CreatePackage()
        {
            try
            {
                if (IsBusy == true) return;
                IsBusy = true;

                BaseViewModel.ShowLoading(SharedResources.PleaseWait);

                if (SelectedClient == null)
                {
                    // With an empty distribution list this leaves SelectedClient null, and reading
                    // it below raises an exception that is shown in the alert.
                    SelectedClient = distributionList.List.Select(x => new DistributionPurchLVModel
                    {
                        ReceiverCode = x.ReceiverCode,
                        ReceiverName = x.ReceiverName
                    }).FirstOrDefault();
                }

                var clientInfo = new PurchaseClientInfoLVModel
                {
                    Id = SelectedClient.ReceiverCode,
                    Name = SelectedClient.ReceiverName
                };

                await Navigation.PushAsync(new CreatePackagesPage(documentHeader, clientInfo));
            }
            catch (Exception x)
            {
                await ShowAlertAsync(x.Message ?? "", "Грешка", "Ok");
            }
            finally
            {
                BaseViewModel.HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches the item's stored country of origin, which seeds the choice page; any code other
        /// than 1 throws.
        /// </summary>
        private async Task<LoadCountryOfOriginResultModel> LoadCountryOfOrigin(string itemId)
        {
            var loadCountryOfOriginResult = await service.LoadCountryOfOrigin(new LoadCountryOfOriginRequestModel
            {
                BusinessGroup_Id = localBusinessGroup.Id,
                User_Id = localUser.Id,
                ItemId = itemId
            });

            if (loadCountryOfOriginResult.Code != 1)
                throw new Exception("Възникна грешка с вземането на информация за произход на стоката");

            return loadCountryOfOriginResult;
        }

        /// <summary>
        /// Confirms, asks for a label count on a pushed page, then queues a label print for the
        /// item. The loading overlay is hidden in finally whether the user printed, cancelled or
        /// failed.
        /// </summary>
        protected async Task AddCheckForPrint(string itemId, DocumentForCheckTypes documentForCheckType)
        {
            try
            {
                var response = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = "Внимание!",
                    Message = "Сигурни ли сте, че искате да принтирате етикет?",
                    OkText = "Принтирай",
                    CancelText = "Отказ"
                });

                if (response == true)
                {
                    BaseEnterQtyPage newPage = new BaseEnterQtyPage("Печат на етикет", "Моля, въведете брой етикети:", "Не сте въвели брой етикети!", 1);
                    await Navigation.PushAsync(newPage);
                    decimal quantity = await newPage.ReturnEnterQtyPageResult();
                    await Navigation.PopAsync();

                    BaseViewModel.ShowLoading(SharedResources.PleaseWait);

                    // The printer check happens after the count is entered, so a missing printer
                    // setting is reported only once the count page has closed.
                    if (string.IsNullOrWhiteSpace(AWMSData.Settings.PrinterNo))
                        throw new Exception("Изберете принтер от меню настройки!");

                    // The fixed "AddCheckForPrintAWMS" ids are sent in place of real document and
                    // line ids, with no barcode or line detail.
                    var addCheckForPrintResult = await itemService.AddCheckForPrint(new AddForPrintRequestModel
                    {
                        BusinessGroup_Id = localBusinessGroup.Id,
                        User_Id = localUser.Id,
                        DocumentForCheckId = "AddCheckForPrintAWMS",
                        DocumentForCheckLineId = "AddCheckForPrintAWMS",
                        Barcode = null,
                        ItemId = itemId,
                        Quantity = quantity,
                        CheckType = (byte)documentForCheckType,
                        LineDetailId = null,
                        DocumentType = 0,
                        PrinterNo = printerNumber
                    });

                    if (addCheckForPrintResult.Code != 1)
                        throw new Exception(addCheckForPrintResult.Message);

                    ShowToast("Успешно принтирахте етикет!");
                }
            }
            catch (Exception x)
            {
                await ShowAlertAsync($"Неуспешно принтиране на етикет! {x.Message}", "Грешка", "Ok");
            }
            finally {
                BaseViewModel.HideLoading();
            }
        }

        /// <summary>
        /// Prompts for a barcode and links it to the item. Cancelling or leaving the text empty
        /// skips the call; failures are shown as an alert.
        /// </summary>
        protected async Task InsertBarcode(string businessGroupId, string itemId)
        {
            PromptResult result = await UserDialogs.Instance.PromptAsync(new PromptConfig
            {
                Title = "Добавяне на баркод",
                Message = "към артикул " + itemId + ". Моля сканирайте или въведете баркод номер?",
                InputType = InputType.Default,
                Placeholder = "въведи/сканирай баркод..",
                MaxLength = 51,
                OnTextChanged = (args) =>
                {
                    // The OK button is enabled only after at least two characters are entered.
                    args.IsValid = args.Value.Count() > 1;
                },
                OkText = "Запиши",
                CancelText = "Назад"
            });

            if (result.Ok && !string.IsNullOrEmpty(result.Text))
            {
                try
                {
                    BaseViewModel.ShowLoading(SharedResources.PleaseWait);

                    var barcode = result.Text;
                    // Leading '^' characters are removed the same way as for scanned package
                    // codes.
                    barcode = barcode.StartsWith("^") ? barcode.TrimStart('^') : barcode;

                    var insertBarcodeResult = await itemService.InsertBarcode(new InsertBarcodeRequestModel
                    {
                        BusinessGroup_Id = businessGroupId,
                        User_Id = localUser.Id,
                        ItemId = itemId,
                        Barcode = barcode
                    });

                    if (insertBarcodeResult.Code != 1)
                        throw new Exception(insertBarcodeResult.Message);

                    ShowToast("Успешно добавихте баркод с № " + barcode + " към артикул " + itemId + " .");
                }
                catch (Exception x)
                {
                    await ShowAlertAsync("Неуспешно добавяне на баркод! " + x.Message, "Грешка", "Ok");
                }
                finally
                {
                    BaseViewModel.HideLoading();
                }
            }
        }
    }
}

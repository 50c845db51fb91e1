/*
 * Drives a page that lists an item's serial numbers on one document line and lets the user add one
 * by scanning or delete one. A scan posts a checked quantity of one carrying the serial number. A
 * delete removes the serial and updates the line quantity. On success both call the
 * ChangeCurrentMarkedQtyCustom hook. Afterwards the code reloads the line and its serial list from
 * the server, except that a scan in the sale-module mode closes the page instead. The list is kept
 * twice: itemSerialNumberSource holds the server objects, and ItemSerialNumbersCollection holds
 * copies carrying only Id and SerialNo. IsBusy keeps a scan or delete from starting while another
 * one runs.
 */
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Models.Items.RequestModels;
using SelveVik.Services.Models.User.Enums;
using SelveVik.Services.Services;
using SelveVik.Resources.Resx;
using SelveVik.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using SelveVik.Helpers;

namespace SelveVik.ViewModels.DocumentPage.Base
{
    public class SerialNumbersPageViewModel : BaseViewModel
    {
        DocumentService documentService;
        ItemService itemService;

        protected Document documentHeader;
        protected DocumentLine currentDocumentLine;
        protected DocumentForCheckTypes documentForCheckType;
        /// <summary>
        /// Holds the server's serial numbers. It is readonly, so each refresh clears and refills it
        /// instead of replacing it.
        /// </summary>
        readonly List<SerialNumber> itemSerialNumberSource;
        /// <summary>
        /// Its ShelfCode is sent with scans only when useShelfs is on. The null-conditional access
        /// lets this field be null.
        /// </summary>
        protected Shelf currentItemShelf;

        public SerialNumbersPageViewModel(INavigation navigation,
            DocumentForCheckTypes documentForCheckType,
            Document documentHeader,
            DocumentLine currentDocumentLine,
            GetSerialNumbersResultModel serialNumbers,
            Shelf currentItemShelf,
            string currentShelfCodeCollection)
        {
            // All fields are assigned before CreateItemSerialNumbersCollection and UpdateContent
            // run, because UpdateContent reads currentDocumentLine and documentForCheckType.
            Navigation = navigation;

            documentService = new DocumentService(apiUrlAddress);
            itemService = new ItemService(apiUrlAddress);
            itemSerialNumberSource = new List<SerialNumber>();

            ItemSerialNumbersCollection = new ObservableCollection<SerialNumber>();

            this.documentForCheckType = documentForCheckType;
            this.documentHeader = documentHeader;
            this.currentDocumentLine = currentDocumentLine;
            this.currentItemShelf = currentItemShelf;
            this.currentShelfCodeCollection = currentShelfCodeCollection;

            // Each submitted search text is treated as a scanned serial number and goes straight
            // to MarkItemSerialNo.
            SearchCommand = new Command<string>(async (searchQuery) =>
            {
                await MarkItemSerialNo(searchQuery);
            });
            CreateItemSerialNumbersCollection(serialNumbers);
            UpdateContent();
        }
        /// <summary>
        /// Fills the header properties from currentDocumentLine. The marked count is
        /// CollectedQuantity for Collection checks and Quantity otherwise, and it is shown against
        /// DocumentQuantity. For example, a Collection line with CollectedQuantity 2 and
        /// DocumentQuantity 5 puts the formatted 2 before the formatted 5.
        /// </summary>
        private void UpdateContent()
        {
            this.ItemId = currentDocumentLine.Item.Id;
            this.Description = currentDocumentLine.Item.Description;

            // The ?? "" fallback keeps the total from being inserted as null when the helper
            // returns null.
            string quantityFormatted = StringHelper.ConvertDecimalToString(currentDocumentLine.DocumentQuantity) ?? "";
            decimal markedQuantity = documentForCheckType == DocumentForCheckTypes.Collection ?
                currentDocumentLine.CollectedQuantity : currentDocumentLine.Quantity;
            this.MarkedQuantityFormatted = $"{StringHelper.ConvertDecimalToString(markedQuantity)} от {quantityFormatted} бр";
        }
        public ObservableCollection<SerialNumber> ItemSerialNumbersCollection { get; set; }
        public ICommand SearchCommand { get; set; }
        public ICommand DeleteCommand { get; set; }

        // Private fields
        string searchText;
        string itemId;
        string description;
        string markedQuantityFormatted;
        /// <summary>
        /// Sent as TmpShelf_Code, and only for Collection checks.
        /// </summary>
        string currentShelfCodeCollection;

        // Public properties
        public string SearchText
        {
            get { return searchText; }
            set { SetProperty(ref searchText, value); }
        }
        public string ItemId
        {
            get { return itemId; }
            set { SetProperty(ref itemId, value); }
        }
        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }
        public string MarkedQuantityFormatted
        {
            get { return markedQuantityFormatted; }
            set { SetProperty(ref markedQuantityFormatted, value); }
        }
        /// <summary>
        /// Appends to the source list without clearing it, then copies the Id and SerialNo of every
        /// source entry into new objects in the observable collection. Without a prior clear of
        /// both lists, earlier entries would be added again, so a refresh must empty both first, as
        /// UpdateItemSerialNumbersCollection does.
        /// </summary>
        private void CreateItemSerialNumbersCollection(GetSerialNumbersResultModel serialNumbers)
        {
            this.itemSerialNumberSource.AddRange(serialNumbers.ItemSerialNumbers);
            foreach (SerialNumber serialNumber in this.itemSerialNumberSource)
            {
                ItemSerialNumbersCollection.Add(new SerialNumber
                {
                    Id = serialNumber.Id,
                    SerialNo = serialNumber.SerialNo
                });
            }
        }
        /// <summary>
        /// Reloads the current line first and then its serial numbers. The order matters because
        /// the serial request and UpdateContent both read the reloaded line.
        /// </summary>
        public async Task UpdateItemSerialNumbersCollection()
        {
            try
            {
                ShowLoading(SharedResources.PleaseWait);
                // Asks for lines of this document filtered by the item's Id, first page of 50. The
                // check type follows the same rule as scans: pieces for Collection, serial-number
                // pieces otherwise.
                var resultLines = await documentService.GetDocumentLines(
                    new GetDocumentLinesRequestModel
                    {
                        BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                        User_Id = localUser.Id,
                        Document_Id = documentHeader.Id,
                        Type = 3,
                        SearchString = currentDocumentLine.Item.Id,
                        IsSale = (int)IsSale.Purchase,
                        IsCombinedCheck = documentHeader.CombinedNo == "0" ? (int)IsCombinedCheckType.No : (int)IsCombinedCheckType.Yes,
                        CheckType = documentForCheckType == DocumentForCheckTypes.Collection ? (int)DocLineProductTypes.DocLineProductPcs : (int)DocLineProductTypes.DocLineProductSerialNoPcs,
                        ExpiryDate = DateTime.Now,
                        SerialNo = null,
                        PartNo = null,
                        Page = 1,
                        PageSize = 50
                    });

                if (resultLines.Code != (int)FenraNorBaseResponseCodeTypes.OK)
                {
                    throw new Exception(resultLines.Message);
                }

                // Picks the line with the same Id from the returned page. If it isn't there,
                // currentDocumentLine becomes null and the next Item access throws into the catch.
                this.currentDocumentLine = resultLines.Lines.Where(l => l.Id == currentDocumentLine.Id).FirstOrDefault();

                // Both lists are emptied before the serial request, so if that request fails the
                // page shows no serial numbers until a later refresh.
                this.ItemSerialNumbersCollection.Clear();
                this.itemSerialNumberSource.Clear();

                var result = await documentService.GetSerialNumbers(
                    new GetSerialNumbersRequestModel
                    {
                        BusinessGroup_Id = AWMSData.LocalData.BusinessGroup.Id,
                        User_Id = AWMSData.LocalData.User.Id,
                        DocumentForCheckId = documentHeader.Id,
                        ItemId = currentDocumentLine.Item.Id,
                        SerialNumbersSearchType = SerialNumbersSearchTypes.Normal
                    });

                if (result.Code != (int)FenraNorBaseResponseCodeTypes.OK)
                {
                    throw new Exception(result.Message);
                }

                // The header is refreshed from the reloaded line, and then the list is rebuilt
                // from the new result.
                UpdateContent();
                CreateItemSerialNumbersCollection(result);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync($"{ex.Message}", "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
            }
        }
        /// <summary>
        /// IsBusy drops repeated scans while one request is running; the check is before the try,
        /// so that early return leaves the running request's IsBusy and loading alone.
        /// </summary>
        public async Task MarkItemSerialNo(string serialNo = null)
        {
            if (IsBusy) { return; }

            try
            {
                IsBusy = true;

                ShowLoading(SharedResources.PleaseWait);
                // The '^' prefix is removed only when something follows it. For example, "^^AB12 "
                // becomes "AB12", while a lone "^" is sent unchanged.
                if (serialNo.StartsWith("^") && serialNo.Length > 1)
                {
                    serialNo = serialNo.TrimStart('^').Trim();
                }

                // Posts a quantity of one for the current item together with the serial number.
                // The shelf code is included only when useShelfs is on, and the temporary shelf
                // only for Collection checks.
                var result = await documentService.PublishCheckedQty(
                    new PublishCheckedQtyRequestModel
                    {
                        BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                        User_Id = localUser.Id,
                        DocumentForCheckId = documentHeader.Id,
                        Scanned = (byte)IsScanned.NotScanned,
                        Barcode = null,
                        ShelfCode = useShelfs ? currentItemShelf?.ShelfCode : null,
                        ItemId = currentDocumentLine.Item.Id,
                        Quantity = decimal.One,
                        CheckType = (byte)(documentForCheckType == DocumentForCheckTypes.Collection ? (int)DocLineProductTypes.DocLineProductPcs : (int)DocLineProductTypes.DocLineProductSerialNoPcs),
                        TmpShelf_Code = documentForCheckType == DocumentForCheckTypes.Collection ? currentShelfCodeCollection : null,
                        LineDetail_Id = null,
                        PrinterNo = printerNumber,
                        SerialNo = serialNo,
                    });

                if (result.Code != (int)FenraNorBaseResponseCodeTypes.OK)
                {
                    throw new Exception(result.Message);
                }

                // Runs only after the server has accepted the scan, so a subclass can raise its
                // own marked count.
                ChangeCurrentMarkedQtyCustom(isPlus: true);

                ShowToast($"Успешно добавихте сериен номер към артикул {currentDocumentLine.Item.Id}", 3,
                    ToastMessageType.Success, Acr.UserDialogs.ToastPosition.Top);

                // In the sale-module mode the page closes after a single serial. Otherwise the
                // list reloads while IsBusy is still true, so scans made during the refresh are
                // dropped.
                if (AWMSData.LocalData.SerialNumbersTypeCheck == SerialNumbersTypeCheck.SaleModule)
                {
                    await Navigation.PopAsync(true);
                }
                else
                {
                    await UpdateItemSerialNumbersCollection();
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync($"{ex.Message ?? ""}", "Грешка", "Ok");
            }
            finally
            {
                // SearchText is cleared after both success and failure, so the next scan starts
                // from an empty query.
                SearchText = null;
                HideLoading();
                IsBusy = false;
            }
        }
        /// <summary>
        /// Empty hook that subclasses override. It is called with isPlus true after a successful
        /// scan and false after a successful delete.
        /// </summary>
        protected virtual void ChangeCurrentMarkedQtyCustom(bool isPlus)
        {

        }
        /// <summary>
        /// Asks for confirmation, then deletes the serial by its Id on the server, which also
        /// updates the document line's quantity, and reloads the list afterwards. Cancelling does
        /// nothing except run the finally block.
        /// </summary>
        public async Task DeleteItemSerialNo(string itemSerialNoId)
        {
            // Shares the IsBusy guard with MarkItemSerialNo, so a delete is ignored while a scan
            // runs, and a scan is ignored while a delete runs.
            if (IsBusy) { return; }

            try
            {
                IsBusy = true;

                var res = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig
                {
                    Title = "Внимание!",
                    Message = "Сигурни ли сте, че желаете да изтриете серийния номер?",
                    OkText = "Изтрий",
                    CancelText = "Отказ",
                });

                if (res)
                {
                    ShowLoading(SharedResources.PleaseWait);
                    var result = await itemService.DeleteItemSerialNoAndUpdateDocQtyLine(
                        new DeleteItemSerialNoAndUpdateDocQtyLineRequestModel
                        {
                            BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                            User_Id = localUser.Id,
                            DocumentForCheckHeaderId = documentHeader.Id,
                            DocumentForCheckLineId = currentDocumentLine.Id,
                            ItemSerialNoId = itemSerialNoId,
                            ItemId = currentDocumentLine.Item.Id
                        });

                    if (result.Code != (int)FenraNorBaseResponseCodeTypes.OK)
                    {
                        throw new Exception(result.Message);
                    }

                    // Called only after the server confirmed the delete, so a subclass lowers its
                    // count just once per removed serial.
                    ChangeCurrentMarkedQtyCustom(isPlus: false);

                    ShowToast($"Серийният номер е изтрит успешно", 3,
                        ToastMessageType.Success, Acr.UserDialogs.ToastPosition.Top);

                    // The reload runs while IsBusy is still true, so the refreshed line and list
                    // arrive before another scan or delete can start.
                    await UpdateItemSerialNumbersCollection();
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync($"{ex.Message ?? ""}", "Грешка", "Ok");
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }
    }
}

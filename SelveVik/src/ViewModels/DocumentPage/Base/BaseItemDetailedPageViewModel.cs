/*
 * Base view model for item detail pages used in document checks and revisions. It offers three
 * actions on one item: opening its shelf movements for the current document, adding a scanned
 * barcode to it, and printing labels for it. The navigation-only constructor creates the document
 * and item services. The document constructor also stores the header, lines and check type. The
 * revision constructor also creates the revision service and stores the revision data. The barcode
 * and label actions push a helper page, await its result and pop it before calling the item
 * service.
 */
using SelveVik.Managers.PageOperations;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Models.Items.RequestModels;
using SelveVik.Services.Models.Nomenclature;
using SelveVik.Services.Models.Revisions;
using SelveVik.Services.Models.Revisions.Enums;
using SelveVik.Services.Models.User.Enums;
using SelveVik.Services.Services;
using SelveVik.Resources.Resx;
using SelveVik.ViewModels.Base;
using SelveVik.Views;
using SelveVik.Views.Documents;
using SelveVik.Views.Documents.BasePage;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage.Base
{
    public class BaseItemDetailedPageViewModel : BaseViewModel
    {
        protected readonly DocumentService documentService;
        protected readonly ItemService itemService;
        /// <summary>
        /// Only the revision constructor creates this service, so it stays null when the object is
        /// built through the other constructors.
        /// </summary>
        protected readonly RevisionService revisionService;

        /// <summary>
        /// Set by the document constructor. OpenShelfMovements reads its Id, so that action relies
        /// on this constructor.
        /// </summary>
        protected Document documentHeader;
        protected GetDocumentLinesResultModel documentLines;
        /// <summary>
        /// Readonly and assigned only by the document constructor. The other constructors leave it
        /// at the enum's default value.
        /// </summary>
        protected readonly DocumentForCheckTypes documentForCheckType;

        protected RevisionHeader revisionHeader;
        protected ItemForRevision currentItemForRevision;
        protected RevisionTypes revisionType;


        public BaseItemDetailedPageViewModel(INavigation navigation)
        {
            Navigation = navigation;
            documentService = new DocumentService(apiUrlAddress);
            itemService = new ItemService(apiUrlAddress);

        }
        /// <summary>
        /// Chains to the navigation constructor so the services exist first, then keeps the header,
        /// lines and check type for subclasses.
        /// </summary>
        public BaseItemDetailedPageViewModel(INavigation navigation,
            DocumentForCheckTypes documentForCheckType,
            Document documentHeader,
            GetDocumentLinesResultModel documentLines,
            DocumentLine currentDocumentLine,
            GetItemShelfLocationResultModel itemShelfLocations,
            string currentShelfCodeCollection) : this(navigation)
        {
            this.documentHeader = documentHeader;
            this.documentLines = documentLines;
            this.documentForCheckType = documentForCheckType;

        }
        /// <summary>
        /// Also chains to the navigation constructor, then adds the revision service, which the
        /// other constructors don't create.
        /// </summary>
        public BaseItemDetailedPageViewModel(INavigation navigation,
            RevisionHeader revisionHeader,
            ItemForRevision currentItemForRevision,
            RevisionTypes revisionType) : this(navigation)
        {
            revisionService = new RevisionService(apiUrlAddress);

            this.revisionHeader = revisionHeader;
            this.currentItemForRevision = currentItemForRevision;
            this.revisionType = revisionType;
        }
        //ICommands 
        public Command OpenItemShelfsCommand { get; set; }
        public Command MarkQuantityCommand { get; set; }
        public Command CustomEntryCommand { get; set; }
        public Command BtnArrowNextCommand { get; set; }
        public Command BtnArrowPreviousCommand { get; set; }
        public ICommand AddCheckForPrintCommand { get; set; }
        public ICommand InsertBarcodeCommand { get; set; }
        public ICommand ShelfMovementCommand { get; set; }

        /// <summary>
        /// Builds the shelf-movements request from the given business group and item plus the
        /// current document's Id, then pushes the movements page. A navigation failure is shown as
        /// an alert, and the loading indicator is hidden on every path.
        /// </summary>
        public async Task OpenShelfMovements(string businessGroupId, string itemId) 
        {
            GetShelfMovementsRequestModel request = new GetShelfMovementsRequestModel()
            {
                BusinessGroup_Id = businessGroupId,
                DocId = this.documentHeader.Id,
                ItemId = itemId
            };
            try
            {
                await Navigation.PushAsync(new ShelfMovementsPage(request));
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
        /// Pushes a scan page, awaits the entered barcode, pops the page, then posts the barcode
        /// for the given item under the local user.
        /// </summary>
        protected async Task InsertBarcode(string businessGroupId, string itemId)
        {
            BaseScanBarcodePage newPage = new BaseScanBarcodePage("Добавяне на баркод",
                $"Моля сканирайте или въведете баркод номер за артикул {itemId}?",
                "Моля, сканирайте баркод!", false);

            await Navigation.PushAsync(newPage);
            string barcode = await newPage.ReturnPageResult();
            await Navigation.PopAsync();

            // An empty result throws before the try, so this exception reaches the caller instead
            // of the alert below.
            if (string.IsNullOrEmpty(barcode))
            {
                throw new Exception("Не сте сканирали баркод!");
            }

            if (!string.IsNullOrEmpty(barcode))
            {
                try
                {
                    ShowLoading(Resources.Resx.SharedResources.PleaseWait);

                    // Leading '^' characters are stripped. For example, "^^123" becomes "123",
                    // because TrimStart removes every leading '^'.
                    barcode = barcode.StartsWith("^") ? barcode.TrimStart('^') : barcode;

                    var result = await itemService.InsertBarcode(new InsertBarcodeRequestModel()
                    {
                        BusinessGroup_Id = businessGroupId,
                        User_Id = localUser.Id,
                        ItemId = itemId,
                        Barcode = barcode
                    });

                    // Any response code other than OK becomes an exception, so the catch shows the
                    // server message after the failure prefix.
                    if (result.Code != (int)FenraNorBaseResponseCodeTypes.OK)
                    {
                        throw new Exception(result.Message);
                    }

                    ShowToast($"Успешно добавихте баркод с № {barcode} към артикул {itemId} .", 3,
                        ToastMessageType.Success, Acr.UserDialogs.ToastPosition.Top);
                }
                catch (Exception ex)
                {
                    await ShowAlertAsync($"Неуспешно добавяне на баркод! {ex.Message}",
                        "Грешка", "Ok");
                }
                finally
                {
                    HideLoading();
                }
            }
        }
        /// <summary>
        /// Asks for confirmation, then for a label count starting at 1, then sends a print request.
        /// Cancelling the confirmation skips everything, and only the finally block runs.
        /// </summary>
        protected async Task AddCheckForPrint(string itemId, DocumentForCheckTypes documentForCheckType)
        {
            try
            {

                var res = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig
                {
                    Title = "Внимание!",
                    Message = "Сигурни ли сте, че искате да принтирате етикет?",
                    OkText = "Принтирай",
                    CancelText = "Отказ",
                });

                if (res)
                {

                    BaseEnterQtyPage enterQtyPage = new BaseEnterQtyPage("Печат на етикет",
                        "Моля, въведете брой етикети:",
                        "Не сте въвели брой етикети!", 1);
                    await Navigation.PushAsync(enterQtyPage);
                    // The quantity page is popped before the printer check, so a missing printer
                    // is reported only after the count has been entered.
                    decimal quantity = await enterQtyPage.ReturnEnterQtyPageResult();
                    await Navigation.PopAsync();
                    ShowLoading(Resources.Resx.SharedResources.PleaseWait);

                    // A blank printer setting stops the request. The throw lands in the catch and
                    // is shown as a print failure.
                    if (string.IsNullOrWhiteSpace(AWMSData.Settings.PrinterNo))
                    {
                        throw new Exception("Изберете принтер от меню настройки!");
                    }

                    // Sends the entered count as Quantity. The document type is always Purchase,
                    // both check ids are the same fixed string, and barcode and line detail are
                    // null.
                    var result = await itemService.AddCheckForPrint(
                        new AddForPrintRequestModel()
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
                            DocumentType = (byte)DocumentTypeForGetRow.Purchase,
                            PrinterNo = printerNumber
                        });


                    // A non-OK code becomes an exception, so the user sees the server message
                    // instead of the success toast.
                    if (result.Code != (int)FenraNorBaseResponseCodeTypes.OK)
                    {
                        throw new Exception(result.Message);
                    }

                    ShowToast("Успешно принтирахте етикет!", 3,
                        ToastMessageType.Success, Acr.UserDialogs.ToastPosition.Top);
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync($"Неуспешно принтиране на етикет! {ex.Message}",
                    "Грешка", "Ok");
            }
            finally
            {
                // Runs on success, cancellation and failure alike, so the loading indicator never
                // stays up.
                HideLoading();
            }
        }
    }
}

/*
 * Shows the boxes entered on the previous page as a numbered list and, once the user confirms,
 * saves them to the document and then ends the document. The page must call CreateBoxesCollection
 * to fill the list, because the constructor only stores its inputs. SaveBoxes first sends the
 * boxes; only if that succeeds does it call EndDocument, and only if that also succeeds does it
 * reset the navigation stack and open the sale document list. EndDocument is virtual, so a
 * subclass can change the ending step without changing the save flow.
 */
using SelveVik.Models.Base;
using SelveVik.Models.Documents;
using SelveVik.Models.Documents.Enums;
using SelveVik.Models.DocumentsPages.Internal;
using SelveVik.Services.Models;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Boxes;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents.Boxes.RequestModels;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Services;
using SelveVik.ViewModels.Base;
using SelveVik.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage.SalePage.BoxesPage
{
    public class ReferenceSetBoxesDataPageViewModel : BaseViewModel
    {
        #region Variables
        readonly DocumentService documentService;

        protected Document documentHeader;
        /// <summary>
        /// Read only to choose the confirmation text: any lines select the "end with differences"
        /// message, none select the plain one.
        /// </summary>
        GetDocumentLinesResultModel documentLines;
        public EndingWithDifferencesTypes endingWithDifferencesType;
        /// <summary>
        /// The boxes from the previous page; shown in the list and sent to the service as they are.
        /// </summary>
        List<Box> allBoxes;
        #endregion

        #region Constructors
        public ReferenceSetBoxesDataPageViewModel(INavigation navigation, Document documentHeader, List<Box> allBoxes, GetDocumentLinesResultModel documentLines, EndingWithDifferencesTypes endingWithDifferencesType)
        {
            Navigation = navigation;
            documentService = new DocumentService(apiUrlAddress);

            // The can-execute check always returns true; repeated taps are stopped by the IsBusy
            // check inside SaveBoxes instead.
            SaveBoxesCommand = new Command(async () => await SaveBoxes(), () => true);

            BoxesCollection = new ObservableCollection<BoxListViewModel>();
            this.documentHeader = documentHeader;
            this.documentLines = documentLines;
            this.endingWithDifferencesType = endingWithDifferencesType;
            this.allBoxes = allBoxes;
        }
        #endregion

        #region Objects
        //Collection view items source
        public ObservableCollection<BoxListViewModel> BoxesCollection { get; set; }
        #endregion

        #region Commands
        public Command SaveBoxesCommand { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Clearing first means calling this again rebuilds the list instead of appending
        /// duplicates. Count is the 1-based position, so three boxes show 1, 2, 3.
        /// </summary>
        public void CreateBoxesCollection()
        {
            BoxesCollection.Clear();
            int boxCount = 1;
            foreach (Box box in allBoxes)
            {
                BoxesCollection.Add(new BoxListViewModel
                {
                    Description = box.Description,
                    Height = box.Height,
                    Weight = box.Weight,
                    Width = box.Width,
                    Length = box.Length,
                    Count = boxCount++,
                });
            }
        }

        public async Task SaveBoxes()
        {
            // IsBusy guards against a second tap starting a parallel save; the check is before the
            // try, and the finally block clears it when the save ends, so it cannot stay stuck
            // true.
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                #region btnCompeteSave
                //Question complete
                ShowLoading(Resources.Resx.SharedResources.PleaseWait);
                //Soru inputları oluşturuluyor.
                string message = (documentLines.Lines.Count > 0) ? string.Format(Resources.Resx.DocumentResources.AreYouSureToEndDocumentWithDifferences, documentHeader.DocumentNo) : string.Format(Resources.Resx.DocumentResources.AreYouSureToEndDocument, documentHeader.DocumentNo);
                // If the user declines, nothing is sent, and the finally block still hides the
                // loading indicator shown above.
                var isConfirmed = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig { Title = Resources.Resx.SharedResources.Warning, Message = message, OkText = Resources.Resx.SharedResources.Finished, CancelText = Resources.Resx.SharedResources.Rejection });

                if (isConfirmed)
                {
                    ShowLoading(Resources.Resx.SharedResources.PleaseWait);

                    // The boxes are saved against documentHeader.Id, while EndDocument uses
                    // documentHeader.DocumentId.
                    var boxesSaveResult = await documentService.SaveBoxesToDocumentForCheck(new SaveBoxesToDocumentForCheckRequestModel()
                    {
                        BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                        User_Id = localUser.Id,
                        DocumentForCheckId = documentHeader.Id,
                        Boxes = allBoxes
                    });

                    // A Code of 1 means success; any other code throws, so the catch shows the
                    // service message and the document is never ended.
                    if (boxesSaveResult.Code != 1) { throw new Exception(boxesSaveResult.Message); }

                    var documentEndResult = await EndDocument();

                    if (documentEndResult.Code != 1) { throw new Exception(documentEndResult.Message); }

                    // The stack is reset before the push, so the new menu page is not stacked on
                    // top of the finished document pages.
                    ResetNavigationPageChildWithoutCurrentPage();
                    await Navigation.PushAsync(new MainMenuPage(MainPagesTypes.SaleDocumentListPage));
                    ShowToast(Resources.Resx.DocumentResources.SuccessfullyCompletedDocument + " " + documentHeader.DocumentNo + "!", 2, ToastMessageType.Success, Acr.UserDialogs.ToastPosition.Top);
                }
                #endregion
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, Resources.Resx.SharedResources.Error, Resources.Resx.SharedResources.Ok);
            }
            finally
            {
                HideLoading();
                IsBusy = false;
            }
        }

        /// <summary>
        /// The enum passed to the constructor is cast to its integer value and sent as
        /// DocumentType.
        /// </summary>
        protected async virtual Task<BaseResultModel> EndDocument()
        {
            //Belgeyi onayla.
            return await documentService.EndingWithDifferences(new EndingWithDifferencesRequestModel()
            {
                BusinessGroup_Id = documentHeader.BusinessGroup_Id,
                User_Id = localUser.Id,
                DocumentId = documentHeader.DocumentId,
                DocumentType = (int)endingWithDifferencesType
            });
        }
        #endregion
    }
}

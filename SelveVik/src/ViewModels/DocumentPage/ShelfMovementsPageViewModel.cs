/*
 * Fetches the shelf movements for one item and document and shows them in ShelfMovementCollection.
 * The constructor only stores the request model. UpdateShelfMovementLinesCollection sends a new
 * request built from that model's BusinessGroup_Id, ItemId and DocId. A result with Code 1 goes to
 * CreateShelfMovementLinesCollection, which turns each movement into a display row.
 */
using SelveVik.Models.Documents;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Services;
using SelveVik.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace SelveVik.ViewModels.DocumentPage
{
    public class ShelfMovementsPageViewModel : BaseViewModel
    {
        private List<ShelfMovement> shelfMovements;
        private readonly DocumentService documentService;
        private readonly GetShelfMovementsRequestModel shelfMovementsRequestModel;

        public ShelfMovementsPageViewModel(GetShelfMovementsRequestModel requestModel)
        {
            ShelfMovementCollection = new ObservableCollection<ShelfMovementModel>();
            shelfMovements = new List<ShelfMovement>();
            this.documentService = new DocumentService(apiUrlAddress);
            shelfMovementsRequestModel = requestModel;
            ShelfMovementCollection.Clear();
        }

        public ObservableCollection<ShelfMovementModel> ShelfMovementCollection { get; set; }

        public async Task UpdateShelfMovementLinesCollection()
        {
            try
            {
                // Loads at most once per instance: after any movement has been stored, later calls
                // return without calling the service. An empty result leaves the list empty, so
                // the next call requests again.
                if (shelfMovements.Count>0)
                {
                    return;
                }

                ShowLoading(SharedResources.PleaseWait);

                shelfMovements.Clear();

                var result = await documentService.GetShelfMovements(new GetShelfMovementsRequestModel
                {
                  BusinessGroup_Id = this.shelfMovementsRequestModel.BusinessGroup_Id,
                  ItemId = this.shelfMovementsRequestModel.ItemId,
                  DocId =this.shelfMovementsRequestModel.DocId
                });

                if (result.Code != 1)
                {
                    throw new Exception(result.Message);
                }

                CreateShelfMovementLinesCollection(result);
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
        /// Appends the result to shelfMovements and adds a row for each stored movement. Because
        /// this runs only when the list was empty, each movement is added once.
        /// </summary>
        private void CreateShelfMovementLinesCollection(GetShelfMovementsResultModel result)
        {
            shelfMovements.AddRange(result.ShelfMovements);
            foreach (var item in shelfMovements)
            {
                // Each row carries the date as text in the custom pattern month/day/year followed
                // by hours and minutes on a 24-hour clock.
                ShelfMovementCollection.Add(new ShelfMovementModel
                {
                    Date = item.Date.ToString("MM/dd/yyyy HH:mm"),
                    Quantity = item.Quantity,
                    ShelfCode = item.ShelfCode
                });
            }
        }
    }
}

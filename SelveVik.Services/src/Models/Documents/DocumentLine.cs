using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelveVik.Models.Documents;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Services;

namespace SelveVik.Services.Models.Documents
{
    /// <summary>
    /// Needs a DocumentService so the line can load its own allocations, and it has no
    /// parameterless constructor.
    /// </summary>
    public class DocumentLine
    {
        private readonly DocumentService documentService;

        public DocumentLine(DocumentService documentService)
        {
            this.documentService = documentService;
        }

        public string Id { get; set; }
        public string ItemId { get; set; }
        public Item Item { get; set; }
        public string Description { get; set; }
        public int DocumentQuantity { get; set; }
        public decimal CollectedQuantity { get; set; }
        public int Quantity { get; set; }
        public string MarkedQuantityFormatted { get; set; }
        public string PartNo { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public int Priority { get; set; }
        public PictureInfoModel PictureInfo { get; set; }
        /// <summary>
        /// Starts as an empty list, so the line is usable before the allocations are loaded.
        /// </summary>
        public List<AllocateOfReceivedGoods> AllocateOfReceivedGoodsToCustomers { get; set; } = new List<AllocateOfReceivedGoods>();

        /// <summary>
        /// Loads how the received quantity of this line is allocated to customers.
        /// </summary>
        public async Task GetAllocateOfReceivedGoodsToCustomers(string businessGroupId, string userId, string documentId)
        {
            var result = await documentService.GetAllocateOfReceivedGoodsToCustomers(new GetAllocateOfReceivedGoodsRequestModel
            {
                BusinessGroup_Id = businessGroupId,
                User_Id = userId,
                DocumentForCheckId = documentId,
                DocumentForCheckLineId = Id
            });
            // Code 1 is success. Any other code, including a transport failure, becomes an
            // exception carrying the message, and the current list is left unchanged.
            if (result.Code != 1)
            {
                throw new Exception(result.Message);
            }
            // Replaces the list entirely. Because the result's list has no initializer, this can
            // set it to null.
            AllocateOfReceivedGoodsToCustomers = result.AllocateOfReceivedGoods;
        }
    }
}

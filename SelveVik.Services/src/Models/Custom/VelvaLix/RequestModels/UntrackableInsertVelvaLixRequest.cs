namespace SelveVik.Services.Models.Custom.VelvaLix.RequestModels
{
    /// <summary>
    /// Carries one DocumentLineVelvaLix as Line, which is null unless set. The int fields
    /// ActionType, LocationDirection and UseShelf default to 0.
    /// </summary>
    public class UntrackableInsertVelvaLixRequest : BaseRequestModel
    {
        public int ActionType { get; set; }
        public string Box_Id { get; set; }
        public string CartCode { get; set; }
        public string CountryOfOrigin { get; set; }
        public string DocId { get; set; }
        public DocumentLineVelvaLix Line { get; set; }
        public int LocationDirection { get; set; }
        public int PrinterNo { get; set; }
        public string ShelfId { get; set; }
        public int UseShelf { get; set; }
    }
}

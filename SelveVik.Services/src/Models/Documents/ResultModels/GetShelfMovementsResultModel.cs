using System.Collections.Generic;

namespace SelveVik.Services.Models.Documents.ResultModels
{
    /// <summary>
    /// This is an IEnumerable, so it may be enumerated lazily and is null unless set.
    /// </summary>
    public class GetShelfMovementsResultModel : BaseResultModel
    {
        public IEnumerable<ShelfMovement> ShelfMovements { get; set; }
    }
}

using System.Collections.Generic;
using SelveVik.Services.Models.Documents.Boxes;

namespace SelveVik.Services.Models.Documents.Boxes.RequestModels
{
    /// <summary>
    /// Boxes has no initializer, so it is null unless a list is assigned.
    /// </summary>
    public class SaveBoxesToDocumentForCheckRequestModel : BaseRequestModel
    {
        public List<Box> Boxes { get; set; }
        public string DocumentForCheckId { get; set; }
    }
}

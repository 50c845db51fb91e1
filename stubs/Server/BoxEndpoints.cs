using SelveVik.Services.Models;
using SelveVik.Services.Models.Documents.Boxes.ResultModels;

namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// Box types, and the boxes and packages recorded per document.
    /// </summary>
    public static class BoxEndpoints
    {
        public static void Map(WebApplication app)
        {
            app.MapPost("/api/Documents/GetBoxes", (BaseRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    return new GetBoxesResultModel { Code = 1, Boxes = s.BoxTypes.ToList() };
                }
            });
        }
    }
}

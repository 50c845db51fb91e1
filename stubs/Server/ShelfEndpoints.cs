using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Models.Locations.RequestModels;
using SelveVik.Services.Models.Locations.ResultModels;

namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// Shelves by code. A temporary copy for the location jobs; the revision area writes the kept one.
    /// </summary>
    public static class ShelfEndpoints
    {
        public static void Map(WebApplication app)
        {
            app.MapPost("/api/Location/CheckIfShelfExists", (CheckIfShelfExistsRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var shelf = s.FindShelf(req.BusinessGroup_Id, req.Shelf_Id);
                    return shelf == null
                        ? new GetShelfIdResultModel { Code = -1, Message = $"Няма рафт с код {req.Shelf_Id}." }
                        : new GetShelfIdResultModel { Code = 1, Id = shelf.Id, ShelfCode = shelf.ShelfCode };
                }
            });

            app.MapPost("/api/Documents/GetShelf", (GetShelfRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var shelf = s.FindShelf(req.BusinessGroup_Id, req.ShelfCode);
                    return shelf == null
                        ? new GetShelfResultModel { Code = -1, Message = $"Няма рафт с код {req.ShelfCode}." }
                        : new GetShelfResultModel { Code = 1, Shelf = new Shelf { Id = shelf.Id, ShelfCode = shelf.ShelfCode, Description = shelf.Description, IsCart = shelf.IsCart } };
                }
            });
        }
    }
}

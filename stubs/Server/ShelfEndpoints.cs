// Part of the stand-in for the WMS API server (stubs/Server): shelf lookups.
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Models.Locations.RequestModels;
using SelveVik.Services.Models.Locations.ResultModels;

namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// Shelf lookups by a scanned code, shared by the revision, location and relocation pages.
    /// </summary>
    public static class ShelfEndpoints
    {
        public static void Map(WebApplication app)
        {
            // The app sends the scanned code (e.g. "#R-01") in Shelf_Id.
            app.MapPost("/api/Location/CheckIfShelfExists", (CheckIfShelfExistsRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var shelf = s.FindShelf(req.BusinessGroup_Id, req.Shelf_Id);
                    return shelf == null
                        ? Refusal.Of<GetShelfIdResultModel>(Refusal.NoShelf(req.Shelf_Id))
                        : new GetShelfIdResultModel { Code = 1, Id = shelf.Id, ShelfCode = shelf.ShelfCode };
                }
            });

            // An unknown shelf is Code 1 with no Shelf: the pages tell "not found" from an error.
            app.MapPost("/api/Documents/GetShelf", (GetShelfRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var shelf = s.FindShelf(req.BusinessGroup_Id, req.ShelfCode);
                    if (shelf == null)
                    {
                        return new GetShelfResultModel { Code = 1, Message = Refusal.NoShelf(req.ShelfCode) };
                    }
                    var stock = s.Stock.Where(x => x.ShelfId == shelf.Id && x.ItemId == req.ItemId).ToList();
                    return new GetShelfResultModel
                    {
                        Code = 1,
                        Shelf = new Shelf
                        {
                            Id = shelf.Id,
                            ShelfCode = shelf.ShelfCode,
                            Description = shelf.Description,
                            IsCart = shelf.IsCart,
                            Quantity = stock.Sum(x => x.Quantity),
                            Priority = stock.Select(x => x.Priority).FirstOrDefault(),
                            MainPriority = stock.Select(x => x.MainPriority).FirstOrDefault(),
                        },
                    };
                }
            });
        }
    }
}

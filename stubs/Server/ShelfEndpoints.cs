using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents.ResultModels;

namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// Temporary, for receiving until the location area's version joins: a shelf (or cart) by code.
    /// </summary>
    public static class ShelfEndpoints
    {
        public static void Map(WebApplication app)
        {
            app.MapPost("/api/Documents/GetShelf", (GetShelfRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var code = "#" + (req.ShelfCode ?? "").TrimStart('#');
                    var shelf = s.FindShelf(req.BusinessGroup_Id, code);
                    return shelf == null
                        ? new GetShelfResultModel { Code = -1, Message = $"Няма рафт с код {code}." }
                        : new GetShelfResultModel
                        {
                            Code = 1,
                            Shelf = new Shelf
                            {
                                Id = shelf.Id, ShelfCode = shelf.ShelfCode, Description = shelf.Description, IsCart = shelf.IsCart, InRevision = shelf.InRevision ? 1 : 0,
                                Quantity = s.Stock.Where(x => x.ShelfId == shelf.Id && x.ItemId == req.ItemId).Sum(x => x.Quantity),
                            },
                        };
                }
            });
        }
    }
}

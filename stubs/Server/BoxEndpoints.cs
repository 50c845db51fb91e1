using SelveVik.Services.Models;
using SelveVik.Services.Models.Documents.Boxes;
using SelveVik.Services.Models.Documents.Boxes.RequestModels;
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

            app.MapPost("/api/Documents/GetActiveDetailedPackage", (GetActiveDetailedPackageRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    // No open package: a package without an id.
                    var open = s.Packages.FirstOrDefault(p => p.DocumentId == req.DocumentForCheckId && !p.Closed);
                    return new GetActiveDetailedPackageResultModel
                    {
                        Code = 1,
                        Package = new Box { Id = open?.Id, Description = open?.Description, Height = open?.Height, Width = open?.Width, Length = open?.Length },
                    };
                }
            });
        }
    }
}

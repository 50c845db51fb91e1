// Part of the stand-in for the WMS API server (stubs/Server): box types, and the packages and boxes recorded per document.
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

            app.MapPost("/api/Documents/CRUDDetailedPackage", (CRUDDetailedPackageRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var doc = s.FindOpenDocument(req.BusinessGroup_Id, req.DocumentForCheckId);
                    var open = s.DocumentPackages.FirstOrDefault(p => p.DocumentId == req.DocumentForCheckId && !p.Closed);
                    if (doc == null)
                    {
                        return Refusal.Of<CRUDDetailedPackageResultModel>(Refusal.DocumentNotOpen);
                    }
                    if (req.CRUDTypes == CRUDTypes.Create)
                    {
                        if (open != null)
                        {
                            return Refusal.Of<CRUDDetailedPackageResultModel>($"Пакет {open.Id} още е отворен.");
                        }
                        // Packages are numbered per document: ПР-1001/1, ПР-1001/2, ...
                        var id = doc.DocumentNo + "/" + (s.DocumentPackages.Count(p => p.DocumentId == doc.Id) + 1);
                        s.DocumentPackages.Add(new DocumentPackageData { Id = id, DocumentId = doc.Id });
                        doc.BoxId = id;
                        return new CRUDDetailedPackageResultModel { Code = 1, BoxId = id };
                    }
                    if (open == null || open.Id != req.BoxId)
                    {
                        return Refusal.Of<CRUDDetailedPackageResultModel>($"Пакет {req.BoxId} не е отворен.");
                    }
                    open.Closed = true;
                    (open.Description, open.Height, open.Width, open.Length) = (req.Box?.Description, req.Box?.Height, req.Box?.Width, req.Box?.Length);
                    doc.BoxId = null;
                    return new CRUDDetailedPackageResultModel { Code = 1, BoxId = open.Id };
                }
            });

            app.MapPost("/api/Documents/SaveBoxesToDocumentForCheck", (SaveBoxesToDocumentForCheckRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    if (s.FindOpenDocument(req.BusinessGroup_Id, req.DocumentForCheckId) == null || !(req.Boxes?.Count > 0))
                    {
                        return Refusal.Of("Няма такъв отворен документ или кашони за записване.");
                    }
                    // Saved again, the boxes replace the ones saved before.
                    s.DocumentBoxes.RemoveAll(b => b.DocumentId == req.DocumentForCheckId);
                    s.DocumentBoxes.AddRange(req.Boxes.Select(b => new DocumentBoxData
                    {
                        DocumentId = req.DocumentForCheckId, Id = b.Id, Description = b.Description, Height = b.Height, Width = b.Width, Length = b.Length, Weight = b.Weight,
                    }));
                    return new BaseResultModel { Code = 1 };
                }
            });

            app.MapPost("/api/Documents/GetActiveDetailedPackage", (GetActiveDetailedPackageRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    // No open package: a package without an id.
                    var open = s.DocumentPackages.FirstOrDefault(p => p.DocumentId == req.DocumentForCheckId && !p.Closed);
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

// Part of the stand-in for the WMS API server (stubs/Server): the add-on's direct purchase.
using SelveVik.Services.Models;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Custom.VelvaLix.RequestModels;
using SelveVik.Services.Models.Custom.VelvaLix.ResultModels;

namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// The add-on's direct purchase: the clients of a document, the distribution of a line to
    /// them, putting quantities into their packages ('@' codes), countries of origin, creating
    /// packages, and the lines left with differences at the end.
    /// </summary>
    public static class PurchaseEndpoints
    {
        public static void Map(WebApplication app)
        {
            // The clients the document's lines go to: their articles, pieces and weight.
            app.MapPost("/api/VelvaLix/GetDocumentPackageStat", (GetDocumentPackageStatRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    if (s.FindOpenDocument(req.BusinessGroup_Id, req.DocumentForCheckHeaderId) == null)
                    {
                        return Refusal.Of<GetDocumentPackageStatResultModel>(Refusal.DocumentNotOpen);
                    }
                    return new GetDocumentPackageStatResultModel
                    {
                        Code = 1,
                        Clients = s.Distributions.Where(d => d.DocumentId == req.DocumentForCheckHeaderId).GroupBy(d => d.ReceiverId).Select(g =>
                        {
                            var receiver = s.FindReceiver(g.Key);
                            return new PurchaseClientInfo
                            {
                                Id = receiver.Code, Name = receiver.Name, Count = g.Select(d => d.LineId).Distinct().Count(),
                                TotalQty = (int)g.Sum(d => d.NeededQuantity + d.CollectedQuantity),
                                TotalWeight = g.Sum(d => (d.NeededQuantity + d.CollectedQuantity) * (s.PurchaseItems.FirstOrDefault(i => i.ItemId == ItemOf(s, d))?.Weight ?? 0)),
                            };
                        }).ToList(),
                    };
                }
            });

            app.MapPost("/api/VelvaLix/GetItemDistribution", (GetItemDistributionRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var doc = s.FindOpenDocument(req.BusinessGroup_Id, req.DocumentId);
                    if (doc == null)
                    {
                        return Refusal.Of<GetItemDistributionResultModel>(Refusal.DocumentNotOpen);
                    }
                    return new GetItemDistributionResultModel
                    {
                        Code = 1,
                        List = s.Distributions.Where(d => d.DocumentId == doc.Id && ItemOf(s, d) == req.ItemId).Select(d =>
                        {
                            var receiver = s.FindReceiver(d.ReceiverId);
                            return new DistributionPurch
                            {
                                Id = d.Id, DocumentId = doc.Id, DocumemtNo = d.OrderNo, DocumentType = doc.DocumentType, DocumentLineId = d.Id,
                                ReceiverCode = receiver.Code, ReceiverName = receiver.Name, NeededQuantity = d.NeededQuantity, CollectedQuantity = d.CollectedQuantity,
                            };
                        }).ToList(),
                    };
                }
            });

            app.MapPost("/api/VelvaLix/GetBoxContragent", (GetBoxByCodeRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var box = s.FindPackage(req.BusinessGroup_Id, req.BoxNo);
                    var receiver = s.FindReceiver(box?.ReceiverId);
                    return receiver == null
                        ? Refusal.Of<GetBoxContragentResultModel>(Refusal.NoPackage(req.BoxNo))
                        : new GetBoxContragentResultModel { Code = 1, ContragentCode = receiver.Code };
                }
            });

            // Code 1: the client is foreign (its goods need a country of origin).
            app.MapPost("/api/VelvaLix/IsContragentForeign", (IsContragentForeignRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var receiver = s.Receivers.FirstOrDefault(r => r.Code == req.Code);
                    return receiver == null ? Refusal.Of($"Няма контрагент {req.Code}.")
                        : new BaseResultModel { Code = receiver.Foreign ? 1 : 0 };
                }
            });

            app.MapPost("/api/VelvaLix/LoadCountryOfOrigin", (LoadCountryOfOriginRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    return s.FindItem(req.ItemId) != null
                        ? new LoadCountryOfOriginResultModel { Code = 1, CountryOfOrigin = s.PurchaseItems.FirstOrDefault(i => i.ItemId == req.ItemId)?.CountryOfOrigin }
                        : Refusal.Of<LoadCountryOfOriginResultModel>(Refusal.NoItem(req.ItemId));
                }
            });

            // A quantity of the line goes into a package of the client it is distributed to.
            // Success is Code 0 here.
            app.MapPost("/api/VelvaLix/InsertUntrackableDocumentLine", (UntrackableInsertVelvaLixRequest req, Store s) =>
            {
                lock (s.Lock)
                {
                    var doc = s.FindOpenDocument(req.BusinessGroup_Id, req.DocId);
                    var row = s.Distributions.FirstOrDefault(d => d.DocumentId == doc?.Id && d.Id == req.Line?.LineDetail_Id);
                    var line = doc?.Lines.FirstOrDefault(l => l.Id == row?.LineId && l.ItemId == req.Line.Item?.Id);
                    var box = s.FindPackage(req.BusinessGroup_Id, req.Box_Id);
                    if (line == null || box == null || box.ReceiverId != row.ReceiverId)
                    {
                        return Refusal.Of("Редът, пакетът или получателят не е намерен.");
                    }
                    var quantity = req.Line.Current;
                    if (quantity <= 0 || quantity > row.NeededQuantity)
                    {
                        return Refusal.Of($"За получателя остават {row.NeededQuantity} бр.");
                    }
                    row.NeededQuantity -= quantity;
                    row.CollectedQuantity += quantity;
                    line.Quantity += (int)quantity;
                    box.Add(line.ItemId, quantity);
                    if (!string.IsNullOrEmpty(req.CountryOfOrigin))
                    {
                        row.CountryOfOrigin = s.PurchaseItem(line.ItemId).CountryOfOrigin = req.CountryOfOrigin;
                    }
                    return new BaseResultModel { Code = 0 };
                }
            });

            // Count new packages for the client, numbered after the highest package number.
            app.MapPost("/api/VelvaLix/CreateBox", (CreateBoxRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var receiver = s.Receivers.FirstOrDefault(r => r.Code == req.Receiver);
                    if (s.FindOpenDocument(req.BusinessGroup_Id, req.DocumentForCheckHeaderId) == null || receiver == null || req.Count < 1 || req.Count > 40)
                    {
                        return Refusal.Of("Няма такъв документ или клиент, или броят не е между 1 и 40.");
                    }
                    var next = s.Packages.Max(p => int.TryParse(p.BoxNo.TrimStart('@'), out var n) ? n : 0);
                    var created = Enumerable.Range(next + 1, req.Count).Select(n => new PackageData
                    {
                        BoxNo = "@" + n, BusinessGroup_Id = req.BusinessGroup_Id, Length = req.Length, Width = req.Width, Height = req.Height,
                        ReceiverId = receiver.Id, ReceiverType = receiver.Type, LabelPrinterNo = req.PrinterNo,
                    }).ToList();
                    s.Packages.AddRange(created);
                    return new BaseResultModel { Code = 1, Message = string.Join(", ", created.Select(p => p.BoxNo)) };
                }
            });

            // The lines still short (marked, or with CheckType 1 collected), without those an
            // option was chosen for unless GetAll is 1.
            app.MapPost("/api/VelvaLix/GetPendingLinesForStatistic", (GetPendingLinesForStatisticRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var doc = s.FindOpenDocument(req.BusinessGroup_Id, req.DocumentForCheckHeaderId);
                    if (doc == null)
                    {
                        return Refusal.Of<GetPendingLinesForStatisticResultModel>(Refusal.DocumentNotOpen);
                    }
                    var chosen = s.PurchaseChoices.Where(c => c.DocumentId == doc.Id && c.Option != null).Select(c => c.ItemId).ToList();
                    return new GetPendingLinesForStatisticResultModel
                    {
                        Code = 1,
                        Lines = doc.Lines.Where(l => (req.CheckType == 1 ? l.CollectedQuantity : l.Quantity) < l.DocumentQuantity && (req.GetAll == 1 || !chosen.Contains(l.ItemId)))
                            .Select(l => new DocumentLineItem
                            {
                                Id = l.Id, ItemId = l.ItemId, Description = s.FindItem(l.ItemId).Description,
                                Quantity = l.Quantity, DocumentQuantity = l.DocumentQuantity, CollectedQuantity = l.CollectedQuantity,
                            }).ToList(),
                    };
                }
            });

            app.MapPost("/api/VelvaLix/InsertMissingItems", (InsertMissingItemsRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var choice = Choice(s, req.BusinessGroup_Id, req.DocumentForCheckId, req.ItemId);
                    if (choice == null)
                    {
                        return Refusal.Of(Refusal.NotInDocument(req.ItemId));
                    }
                    choice.Missing = true;
                    return new BaseResultModel { Code = 1 };
                }
            });

            app.MapPost("/api/VelvaLix/InsertChosenOption", (InsertChosenOptionRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var choice = Choice(s, req.BusinessGroup_Id, req.DocumentForCheckHeaderId, req.ItemId);
                    if (choice == null)
                    {
                        return Refusal.Of(Refusal.NotInDocument(req.ItemId));
                    }
                    choice.Option = req.Type;
                    return new BaseResultModel { Code = 1 };
                }
            });
        }

        private static string ItemOf(Store s, DistributionData d) =>
            s.Documents.First(x => x.Id == d.DocumentId).Lines.First(l => l.Id == d.LineId).ItemId;

        /// <summary>
        /// The choice recorded for an item of the open document, made on first use; null if the
        /// document or item is not there.
        /// </summary>
        private static PurchaseChoiceData Choice(Store s, string businessGroupId, string documentId, string itemId)
        {
            var doc = s.FindOpenDocument(businessGroupId, documentId);
            if (doc == null || !doc.Lines.Any(l => l.ItemId == itemId))
            {
                return null;
            }
            var choice = s.PurchaseChoices.FirstOrDefault(c => c.DocumentId == doc.Id && c.ItemId == itemId);
            if (choice == null)
            {
                s.PurchaseChoices.Add(choice = new PurchaseChoiceData { DocumentId = doc.Id, ItemId = itemId });
            }
            return choice;
        }
    }
}

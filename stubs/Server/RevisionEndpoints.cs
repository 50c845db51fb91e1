// Part of the stand-in for the WMS API server (stubs/Server): revisions (stock counts).
using SelveVik.Services.Models;
using SelveVik.Services.Models.Revisions;
using SelveVik.Services.Models.Revisions.Enums;
using SelveVik.Services.Models.Revisions.RequestModels;
using SelveVik.Services.Models.Revisions.ResultModels;

namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// Stock counts (revisions): the open ones, their items, counted lines, statistics, closing,
    /// and the shelves added to a count by shelf.
    /// </summary>
    public static class RevisionEndpoints
    {
        public static void Map(WebApplication app)
        {
            app.MapPost("/api/Revision/GetRevisions", (GetRevisionRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var useShelfs = s.Group(req.BusinessGroup_Id)?.UseShelfs ?? false;
                    var found = s.Revisions.Where(r => !r.Closed && r.BusinessGroup_Id == req.BusinessGroup_Id
                            && (string.IsNullOrWhiteSpace(req.DocumentNo) || r.DocumentNo.Contains(req.DocumentNo.Trim(), StringComparison.OrdinalIgnoreCase)))
                        .OrderBy(r => r.DocumentDate)
                        .Select(r =>
                        {
                            var shelf = s.FindShelf(r.BusinessGroup_Id, r.ShelfIds.LastOrDefault());
                            return new RevisionHeader
                            {
                                Id = r.Id,
                                BusinessGroupId = r.BusinessGroup_Id,
                                DocumentNo = r.DocumentNo,
                                DocumentDate = r.DocumentDate,
                                Comment = r.Comment,
                                ShelfId = shelf?.Id,
                                ShelfCode = shelf?.ShelfCode,
                                UseShelfs = useShelfs,
                            };
                        }).ToList();
                    var (page, total, pages) = Paging.Take(found, req.Page, req.PageSize);
                    return new GetRevisionsResultModel { Code = 1, Revisions = page, TotalItems = total, TotalPages = pages };
                }
            });

            app.MapPost("/api/Revision/GetItemsForRevision", (GetItemsForRevisionRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var revision = FindOpen(s, req.BusinessGroup_Id, req.RevisionId);
                    if (revision == null)
                    {
                        return Refusal.Of<GetItemsForRevisionResultModel>(NotOpen(s, req.RevisionId));
                    }
                    var code = req.SearchParam?.Trim() ?? "";
                    var shelf = s.FindShelf(req.BusinessGroup_Id, code);
                    var items = req.RevisionSearchItemType switch
                    {
                        RevisionSearchItemTypes.RevisionItems => revision.ItemIds.Select(s.FindItem).Where(i => i != null),
                        // Typed on the lines page: part of a code or barcode.
                        RevisionSearchItemTypes.BarcodeItems => s.Items.Where(i => i.Id.Contains(code, StringComparison.OrdinalIgnoreCase) || i.Barcodes.Any(b => b.Contains(code))),
                        // Scanned on the lines page: a shelf's items, or else as a barcode below.
                        RevisionSearchItemTypes.Shelf when shelf != null => s.ItemIdsOnShelf(shelf.Id).Select(s.FindItem).Where(i => i != null),
                        _ => s.Items.Where(i => i.HasCode(code)),
                    };
                    var (page, total, pages) = Paging.Take(items.Select(i => Row(s, revision, i)).ToList(), req.Page, req.PageSize);
                    return new GetItemsForRevisionResultModel { Code = 1, ItemsForRevision = page, TotalItems = total, TotalPages = pages };
                }
            });

            app.MapPost("/api/Revision/AddRevisionLine", (AddRevisionLineRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var revision = FindOpen(s, req.BusinessGroup_Id, req.RevisionId);
                    var item = s.FindItem(req.ItemId);
                    var refused = revision == null ? NotOpen(s, req.RevisionId)
                        : item == null ? Refusal.NoItem(req.ItemId)
                        : !string.IsNullOrEmpty(req.ShelfCode) && s.FindShelf(req.BusinessGroup_Id, req.ShelfCode) == null ? Refusal.NoShelf(req.ShelfCode)
                        : item.ItemTracking && string.IsNullOrEmpty(req.SerialNo) ? $"Артикул {item.Id} се брои по сериен номер."
                        : item.ItemTracking && revision.Lines.Any(l => l.SerialNo == req.SerialNo) ? $"Сериен номер {req.SerialNo} вече е преброен в ревизия {revision.DocumentNo}."
                        : null;
                    if (refused != null)
                    {
                        return Refusal.Of(refused);
                    }
                    revision.Lines.Add(new RevisionLineData { ItemId = item.Id, ShelfCode = req.ShelfCode, Quantity = req.Quantity, SerialNo = req.SerialNo, User_Id = req.User_Id });
                    if (!revision.ItemIds.Contains(item.Id))
                    {
                        revision.ItemIds.Add(item.Id);
                    }
                    return new BaseResultModel { Code = 1 };
                }
            });

            app.MapPost("/api/Revision/GetRevisionStatistic", (GetRevisionStatisticRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var revision = FindOpen(s, req.BusinessGroup_Id, req.RevisionId);
                    if (revision == null)
                    {
                        return Refusal.Of<GetRevisionStatisticResultModel>(NotOpen(s, req.RevisionId));
                    }
                    var rows = revision.Lines.GroupBy(l => l.ItemId).Select(g =>
                    {
                        var item = s.FindItem(g.Key);
                        return new RevisionStatistic { ItemId = g.Key, Description = item?.Description, No2 = item?.CatalogNo, Quantity = g.Sum(l => l.Quantity) };
                    }).ToList();
                    var (page, total, pages) = Paging.Take(rows, req.Page, req.PageSize);
                    return new GetRevisionStatisticResultModel { Code = 1, RevisionStatistics = page, TotalItems = total, TotalPages = pages };
                }
            });

            app.MapPost("/api/Revision/CloseRevisionCheck", (CloseRevisionCheckRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var revision = FindOpen(s, req.BusinessGroup_Id, req.RevisionId);
                    if (revision == null)
                    {
                        return Refusal.Of(NotOpen(s, req.RevisionId));
                    }
                    revision.Closed = true;
                    return new BaseResultModel { Code = 1 };
                }
            });

            // The app sends the scanned shelf code as ShelfId.
            app.MapPost("/api/Revision/CheckIfShelfInRevision", (CheckIfShelfInRevisionRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var shelf = s.FindShelf(req.BusinessGroup_Id, req.ShelfId);
                    return shelf == null
                        ? Refusal.Of<CheckIfShelfInRevisionResultModel>(Refusal.NoShelf(req.ShelfId))
                        : new CheckIfShelfInRevisionResultModel { Code = 1, InRevision = s.ShelfInRevision(shelf.Id) ? 1 : 0 };
                }
            });

            // The shelf becomes the revision's current shelf and the items on it join the revision.
            app.MapPost("/api/Revision/AddShelfRevisionLineItems", (AddShelfRevisionLineItemsRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var revision = FindOpen(s, req.BusinessGroup_Id, req.Revision_Id);
                    var shelf = s.FindShelf(req.BusinessGroup_Id, req.Shelf_Code);
                    var refused = revision == null ? NotOpen(s, req.Revision_Id)
                        : shelf == null ? Refusal.NoShelf(req.Shelf_Code)
                        : s.ShelfInRevision(shelf.Id) ? $"Рафт {shelf.ShelfCode} вече е в ревизия."
                        : null;
                    if (refused != null)
                    {
                        return Refusal.Of(refused);
                    }
                    revision.ShelfIds.Add(shelf.Id);
                    revision.ItemIds.AddRange(s.ItemIdsOnShelf(shelf.Id).Where(id => !revision.ItemIds.Contains(id)).ToList());
                    return new BaseResultModel { Code = 1 };
                }
            });
        }

        private static RevisionData FindOpen(Store s, string businessGroupId, string revisionId)
        {
            return s.Revisions.FirstOrDefault(r => r.Id == revisionId && r.BusinessGroup_Id == businessGroupId && !r.Closed);
        }

        private static string NotOpen(Store s, string revisionId)
        {
            return $"Ревизия {s.Revisions.FirstOrDefault(r => r.Id == revisionId)?.DocumentNo ?? revisionId} е приключена или не съществува.";
        }

        /// <summary>
        /// An item as the revision shows it: counted so far, in stock, and free (not in a cart).
        /// </summary>
        private static ItemForRevision Row(Store s, RevisionData revision, ItemData item)
        {
            var stock = s.Stock.Where(x => x.BusinessGroup_Id == revision.BusinessGroup_Id && x.ItemId == item.Id).ToList();
            return new ItemForRevision
            {
                ItemId = item.Id,
                Description = item.Description,
                ItemTracking = item.ItemTracking,
                OrderMultiple = item.OrderMultiple,
                Quantity = revision.Lines.Where(l => l.ItemId == item.Id).Sum(l => l.Quantity),
                QtyInStock = stock.Sum(x => x.Quantity),
                FreeQty = stock.Where(x => s.FindShelf(revision.BusinessGroup_Id, x.ShelfId)?.IsCart != true).Sum(x => x.Quantity),
            };
        }
    }
}

// Part of the stand-in for the WMS API server (stubs/Server): document lists, lines, marking, serial numbers, finishing, printing, barcodes and shelf movements.
using SelveVik.Services.Models;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Models.Items.RequestModels;

namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// Outgoing and incoming documents: the lists, their lines, marking quantities and serial
    /// numbers, shelves of an item, finishing, printing and barcodes.
    /// </summary>
    public static class DocumentEndpoints
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/api/Documents/GetDocumentsForCheckCount", (string BusinessGroup_Id, int DocumentType, int IsPreCollectionChecked, Store s) =>
            {
                lock (s.Lock)
                {
                    return new GetDocumentsForCheckCountResultModel
                    {
                        Code = 1,
                        DocumentsInfo = OpenDocuments(s, BusinessGroup_Id, IsPreCollectionChecked).Where(d => d.Direction == DocumentType)
                            .GroupBy(d => d.DocumentType).Select(g => new DocumentForCheckCount { DocumentType = (DocumentForCheckTypes)g.Key, Count = g.Count() }).ToList(),
                    };
                }
            });

            app.MapPost("/api/Documents/GetDocumentsByType", (GetDocumentsByTypeRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    // Sales list inventories too, the incoming tab purchases and sale credits, and
                    // the add-on's direct purchase its own input documents.
                    var types = req.DocumentType switch
                    {
                        (int)DocumentForCheckTypes.Sale => new[] { 1, 7 },
                        (int)DocumentForCheckTypes.Incoming => new[] { 3, 4 },
                        (int)DocumentForCheckTypes.Purchase => new[] { 20, 21, 22, 23, 24, 25, 26 },
                        _ => new[] { req.DocumentType },
                    };
                    var all = OpenDocuments(s, req.BusinessGroup_Id, req.IsPreCollectionChecked)
                        .Where(d => types.Contains(d.DocumentType) && (string.IsNullOrEmpty(req.DocumentNo) || d.DocumentNo.Contains(req.DocumentNo, StringComparison.OrdinalIgnoreCase)))
                        .OrderBy(d => d.DocumentDate).ThenBy(d => d.DocumentNo).ToList();
                    var (page, total, pages) = Paging.Take(all, req.Page, req.PageSize);
                    return new GetDocumentsByTypeResultModel
                    {
                        Code = 1,
                        TotalItems = total,
                        TotalPages = pages,
                        Documents = page.Select(d => new Document
                        {
                            Id = d.Id, DocumentId = d.DocumentId, DocumentNo = d.DocumentNo, DocumentType = d.DocumentType, BusinessGroup_Id = d.BusinessGroup_Id,
                            DocumentDate = d.DocumentDate, ContragentCode = d.ContragentCode, ContragentName = d.ContragentName, Comment = d.Comment,
                            CombinedNo = d.CombinedNo, BoxId = d.BoxId, VendorDocumentNo = d.VendorDocumentNo, IsForCollection = d.IsForCollection,
                        }).ToList(),
                    };
                }
            });

            app.MapPost("/api/Documents/GetDocumentLines", (GetDocumentLinesRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var doc = s.FindOpenDocument(req.BusinessGroup_Id, req.Document_Id);
                    if (doc == null)
                    {
                        return Refusal.Of<GetDocumentLinesResultModel>(Refusal.DocumentNotOpen);
                    }
                    var code = req.SearchString?.Trim();
                    bool ToDo(DocumentLineData l) => (req.CheckType == 1 ? l.CollectedQuantity : l.Quantity) < l.DocumentQuantity;
                    IEnumerable<DocumentLineData> lines = doc.Lines;
                    switch (req.Type)
                    {
                        case 2 when code != null && code.StartsWith("#"):
                            // The lines still to do whose item lies on the scanned shelf.
                            var shelf = s.FindShelf(doc.BusinessGroup_Id, code);
                            if (shelf == null)
                            {
                                return Refusal.Of<GetDocumentLinesResultModel>(Refusal.NoShelf(code));
                            }
                            lines = lines.Where(l => ToDo(l) && s.ItemIdsOnShelf(shelf.Id).Contains(l.ItemId));
                            break;
                        case 2:
                            // One item (and part number) of the document, done or not; an item the
                            // document lacks comes as a line without id and quantity.
                            lines = lines.Where(l => l.ItemId == code && (req.PartNo == null || l.PartNo == req.PartNo)).ToList();
                            if (!lines.Any() && s.FindItem(code) != null)
                            {
                                lines = new[] { new DocumentLineData { ItemId = code, PartNo = req.PartNo } };
                            }
                            break;
                        case 4:
                            // Every line of one item.
                            lines = lines.Where(l => l.ItemId == code);
                            break;
                        default:
                            // 0: a scanned barcode or (part of) an item code; 1: the lines still to
                            // do, a typed code also found in descriptions; 3: every line.
                            lines = lines.Where(l => (req.Type == 3 || ToDo(l)) && (string.IsNullOrEmpty(code) || s.FindItem(l.ItemId).Matches(code, req.Type != 0)));
                            break;
                    }
                    var (page, total, pages) = Paging.Take(lines.OrderBy(l => l.Priority).ThenBy(l => l.Id).ToList(), req.Page, req.PageSize);
                    return new GetDocumentLinesResultModel { Code = 1, TotalItems = total, TotalPages = pages, Lines = page.Select(l => ToLine(s, l)).ToList() };
                }
            });

            app.MapPost("/api/Documents/GetAllocateOfReceivedGoods", (GetAllocateOfReceivedGoodsRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    // A line the document lacks (an item received beyond it) has no receivers.
                    return s.FindOpenDocument(req.BusinessGroup_Id, req.DocumentForCheckId) == null
                        ? Refusal.Of<GetAllocateOfReceivedGoodsResultModel>(Refusal.DocumentNotOpen)
                        : new GetAllocateOfReceivedGoodsResultModel { Code = 1, AllocateOfReceivedGoods = Allocations(s, req.DocumentForCheckLineId) };
                }
            });

            app.MapPost("/api/Documents/GetItemNotInDocument", (GetItemNotInDocumentRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var code = req.SearchString?.Trim();
                    var items = string.IsNullOrEmpty(code) ? new List<ItemData>() : s.Items.Where(i => i.Matches(code, false)).ToList();
                    return new GetDocumentLinesResultModel
                    {
                        Code = 1, TotalItems = items.Count, TotalPages = 1,
                        Lines = items.Select(i => ToLine(s, new DocumentLineData { ItemId = i.Id })).ToList(),
                    };
                }
            });

            app.MapPost("/api/Documents/GetItemShelfLocation", (GetItemShelfLocationRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    // Collection looks at every shelf place of the item, empty ones too; other
                    // checks at the shelves that hold it.
                    var all = req.ItemShelfLocationSearchType == ItemShelfLocationSearchTypes.AllItemShelfLocations;
                    return new GetItemShelfLocationResultModel
                    {
                        Code = 1,
                        ItemShelfsLocations = s.Stock.Where(x => x.BusinessGroup_Id == req.BusinessGroup_Id && x.ItemId == req.ItemId && x.ShelfId != null && (all || x.Quantity > 0))
                            .Select(x => (Stock: x, Shelf: s.FindShelf(req.BusinessGroup_Id, x.ShelfId))).Where(x => !x.Shelf.IsCart)
                            .OrderByDescending(x => x.Stock.MainPriority).ThenBy(x => x.Stock.Priority)
                            .Select(x => new Shelf
                            {
                                Id = x.Shelf.Id, ShelfCode = x.Shelf.ShelfCode, Description = x.Shelf.Description, Quantity = x.Stock.Quantity,
                                Priority = x.Stock.Priority, MainPriority = x.Stock.MainPriority, InRevision = x.Shelf.InRevision ? 1 : 0,
                            }).ToList(),
                    };
                }
            });

            app.MapPost("/api/Documents/CheckShelfCode", (CheckShelfCodeRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var cart = s.FindShelf(req.BusinessGroup_Id, req.ShelfCode);
                    return cart == null ? Refusal.Of($"Няма количка с код {req.ShelfCode}.")
                        : !cart.IsCart ? Refusal.Of($"{req.ShelfCode} е рафт, а не количка.")
                        : new BaseResultModel { Code = 1, Message = cart.Description };
                }
            });

            app.MapPost("/api/Documents/PublishCheckedQty", (PublishCheckedQtyRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    return Publish(s, req);
                }
            });

            app.MapPost("/api/Documents/GetSerialNumbers", (GetSerialNumbersRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    // By shelf: the units in stock there; otherwise the serial numbers marked on the
                    // document for the item.
                    var serials = req.SerialNumbersSearchType == SerialNumbersSearchTypes.ShelfId
                        ? s.SerialsInStock(req.BusinessGroup_Id, req.ItemId).Where(sn => sn.ShelfId == req.ShelfId).Select(sn => new SerialNumber { Id = sn.Id, SerialNo = sn.SerialNo }).ToList()
                        : s.DocumentSerials.Where(x => x.DocumentId == req.DocumentForCheckId && x.ItemId == req.ItemId).Select(x => new SerialNumber { Id = x.Id, SerialNo = x.SerialNo }).ToList();
                    return new GetSerialNumbersResultModel { Code = 1, ItemSerialNumbers = serials };
                }
            });

            app.MapPost("/api/Items/DeleteItemSerialNoAndUpdateDocQtyLine", (DeleteItemSerialNoAndUpdateDocQtyLineRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var marked = s.DocumentSerials.FirstOrDefault(x => x.Id == req.ItemSerialNoId && x.DocumentId == req.DocumentForCheckHeaderId);
                    var doc = s.FindOpenDocument(req.BusinessGroup_Id, req.DocumentForCheckHeaderId);
                    var line = doc?.Lines.FirstOrDefault(l => l.Id == marked?.LineId);
                    if (line == null)
                    {
                        return Refusal.Of("Серийният номер не е маркиран в документа.");
                    }
                    s.DocumentSerials.Remove(marked);
                    // The unit goes back to stock (outgoing) or leaves it (incoming).
                    var unit = s.Serials.First(x => x.BusinessGroup_Id == doc.BusinessGroup_Id && x.ItemId == marked.ItemId && x.SerialNo == marked.SerialNo);
                    unit.Direction = doc.Direction == 1 ? 1 : 0;
                    s.MoveStock(doc.BusinessGroup_Id, unit.ItemId, s.FindShelf(doc.BusinessGroup_Id, unit.ShelfId), doc.Direction == 1 ? 1 : -1, doc.Id);
                    Count(line, marked.Collected, -1);
                    return new BaseResultModel { Code = 1 };
                }
            });

            app.MapPost("/api/Documents/EndingWithDifferences", (EndingWithDifferencesRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var doc = s.Documents.FirstOrDefault(d => d.BusinessGroup_Id == req.BusinessGroup_Id && d.DocumentId == req.DocumentId && !d.Closed);
                    if (doc == null)
                    {
                        return Refusal.Of(Refusal.DocumentNotOpen);
                    }
                    doc.Closed = true;
                    return new BaseResultModel { Code = 1 };
                }
            });

            app.MapPost("/api/Documents/RemovePreCollection", (RemovePreCollectedRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    // The collection list is given up: what was collected goes back to its shelves
                    // and the list leaves the collection tab.
                    var doc = s.Documents.FirstOrDefault(d => d.BusinessGroup_Id == req.BusinessGroup_Id && d.DocumentNo == req.DocumentNo && d.DocumentType == 10 && !d.Closed);
                    if (doc == null)
                    {
                        return Refusal.Of($"Няма предварително събиране по документ {req.DocumentNo}.");
                    }
                    foreach (var m in s.ShelfMovements.Where(m => m.DocumentId == doc.Id).ToList())
                    {
                        s.MoveStock(doc.BusinessGroup_Id, m.ItemId, s.FindShelf(doc.BusinessGroup_Id, m.ShelfCode), -m.Quantity, doc.Id);
                    }
                    doc.Lines.ForEach(l => l.CollectedQuantity = 0);
                    doc.Closed = true;
                    return new BaseResultModel { Code = 1 };
                }
            });

            app.MapPost("/api/Documents/AddDocumentForPrint", (AddForPrintRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    if (s.FindOpenDocument(req.BusinessGroup_Id, req.DocumentForCheckId) == null || req.PrinterNo == 0)
                    {
                        return Refusal.Of("Няма такъв документ или принтер.");
                    }
                    s.PrintJobs.Add(new PrintJobData { DocumentId = req.DocumentForCheckId, PrinterNo = req.PrinterNo, Quantity = 1 });
                    return new BaseResultModel { Code = 1 };
                }
            });

            app.MapPost("/api/Items/AddCheckForPrint", (AddForPrintRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    if (s.FindItem(req.ItemId) == null || req.Quantity <= 0 || req.PrinterNo == 0)
                    {
                        return Refusal.Of("Няма такъв артикул или принтер, или броят не е положителен.");
                    }
                    s.PrintJobs.Add(new PrintJobData { ItemId = req.ItemId, PrinterNo = req.PrinterNo, Quantity = req.Quantity });
                    return new BaseResultModel { Code = 1 };
                }
            });

            app.MapPost("/api/Items/InsertBarcode", (InsertBarcodeRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var item = s.FindItem(req.ItemId);
                    var owner = s.Items.FirstOrDefault(i => i.Barcodes.Contains(req.Barcode));
                    if (item == null || string.IsNullOrWhiteSpace(req.Barcode) || owner != null)
                    {
                        return Refusal.Of(owner != null ? $"Баркод {req.Barcode} вече е на артикул {owner.Id}." : "Няма такъв артикул или баркодът е празен.");
                    }
                    item.Barcodes.Add(req.Barcode);
                    return new BaseResultModel { Code = 1 };
                }
            });

            app.MapPost("/api/Documents/GetShelfMovements", (GetShelfMovementsRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    return new GetShelfMovementsResultModel
                    {
                        Code = 1,
                        ShelfMovements = s.ShelfMovements.Where(m => m.BusinessGroup_Id == req.BusinessGroup_Id && m.ItemId == req.ItemId)
                            .OrderByDescending(m => m.Date).Select(m => new ShelfMovement { ShelfCode = m.ShelfCode, Quantity = m.Quantity, Date = m.Date }).ToList(),
                    };
                }
            });
        }

        /// <summary>
        /// Marks a quantity (or one serial number) of an item on its document line and moves the
        /// stock: off the shelf (into the cart when collecting) or onto the target shelf.
        /// </summary>
        private static BaseResultModel Publish(Store s, PublishCheckedQtyRequestModel req)
        {
            var doc = s.FindOpenDocument(req.BusinessGroup_Id, req.DocumentForCheckId);
            var item = s.FindItem(req.ItemId);
            if (doc == null || item == null)
            {
                return Refusal.Of("Документът или артикулът не е намерен.");
            }
            bool collect = req.CheckType == 1, send = doc.Direction == 1;
            var lines = doc.Lines.Where(l => l.ItemId == item.Id && (req.PartNo == null || l.PartNo == req.PartNo)).ToList();
            var line = lines.FirstOrDefault(l => (collect ? l.CollectedQuantity : l.Quantity) < l.DocumentQuantity) ?? lines.FirstOrDefault();
            if (line == null && send)
            {
                return Refusal.Of(Refusal.NotInDocument(item.Id));
            }
            ShelfData shelf = null, cart = null;
            if (s.Group(doc.BusinessGroup_Id)?.UseShelfs == true)
            {
                shelf = s.FindShelf(doc.BusinessGroup_Id, req.ShelfCode);
                cart = collect ? s.FindShelf(doc.BusinessGroup_Id, req.TmpShelf_Code) : null;
                if (shelf == null || (!send && shelf.IsCart) || (collect && cart?.IsCart != true))
                {
                    return Refusal.Of($"Невалиден рафт {req.ShelfCode}{(collect ? " или количка " + req.TmpShelf_Code : "")}.");
                }
                if (shelf.InRevision)
                {
                    return Refusal.Of($"Рафт {shelf.ShelfCode} е в ревизия.");
                }
            }
            var quantity = string.IsNullOrEmpty(req.SerialNo) ? req.Quantity : 1;
            if (send && (s.Stock.FirstOrDefault(x => x.BusinessGroup_Id == doc.BusinessGroup_Id && x.ItemId == item.Id && x.ShelfId == shelf?.Id)?.Quantity ?? 0) < quantity)
            {
                return Refusal.Of($"Няма достатъчна наличност от {item.Id}{(shelf != null ? " на рафт " + shelf.ShelfCode : "")}.");
            }
            if (!string.IsNullOrEmpty(req.SerialNo))
            {
                var unit = s.Serials.FirstOrDefault(x => x.BusinessGroup_Id == doc.BusinessGroup_Id && x.ItemId == item.Id && x.SerialNo == req.SerialNo);
                if (!item.ItemTracking || s.DocumentSerials.Any(x => x.DocumentId == doc.Id && x.ItemId == item.Id && x.SerialNo == req.SerialNo)
                    || (send ? unit?.Direction != 1 || (shelf != null && unit.ShelfId != shelf.Id) : unit?.Direction == 1))
                {
                    return Refusal.Of($"Сериен номер {req.SerialNo} не може да бъде маркиран за артикул {item.Id}.");
                }
                if (unit == null)
                {
                    s.Serials.Add(unit = new SerialData { Id = Guid.NewGuid().ToString("N"), BusinessGroup_Id = doc.BusinessGroup_Id, ItemId = item.Id, SerialNo = req.SerialNo });
                }
                unit.Direction = send ? 0 : 1;
                unit.ShelfId = send ? unit.ShelfId : shelf?.Id;
            }
            if (line == null)
            {
                // An item received beyond the document gets a line of its own.
                doc.Lines.Add(line = new DocumentLineData { Id = Guid.NewGuid().ToString("N"), ItemId = item.Id, PartNo = req.PartNo, Priority = doc.Lines.Count + 1 });
            }
            if (!string.IsNullOrEmpty(req.SerialNo))
            {
                s.DocumentSerials.Add(new DocumentSerialData { Id = Guid.NewGuid().ToString("N"), DocumentId = doc.Id, LineId = line.Id, ItemId = item.Id, SerialNo = req.SerialNo, Collected = collect });
            }
            Count(line, collect, quantity);
            var package = s.DocumentPackages.FirstOrDefault(p => p.DocumentId == doc.Id && p.Id == req.BoxId && !p.Closed);
            if (package != null)
            {
                package.Quantity += quantity;
            }
            var allocation = s.Allocations.FirstOrDefault(a => a.Id == req.LineDetail_Id && a.LineId == line.Id);
            if (allocation != null)
            {
                allocation.NeededQuantity -= quantity;
                allocation.CollectedQuantity += quantity;
            }
            s.MoveStock(doc.BusinessGroup_Id, item.Id, shelf, send ? -quantity : quantity, doc.Id);
            if (cart != null)
            {
                s.MoveStock(doc.BusinessGroup_Id, item.Id, cart, quantity, doc.Id);
            }
            return new BaseResultModel { Code = 1 };
        }

        private static void Count(DocumentLineData line, bool collected, decimal quantity)
        {
            if (collected)
            {
                line.CollectedQuantity += quantity;
            }
            else
            {
                line.Quantity += (int)quantity;
            }
        }

        private static IEnumerable<DocumentData> OpenDocuments(Store s, string businessGroupId, int hidePreCollected) =>
            s.Documents.Where(d => d.BusinessGroup_Id == businessGroupId && !d.Closed && !(hidePreCollected == 1 && d.IsForCollection));

        private static List<AllocateOfReceivedGoods> Allocations(Store s, string lineId) =>
            s.Allocations.Where(a => lineId != null && a.LineId == lineId).Select(a => new AllocateOfReceivedGoods
            {
                DocumentForCheckSubDetailId = a.Id, ReceiverName = a.ReceiverName, NeededQuantity = a.NeededQuantity, CollectedQuantity = a.CollectedQuantity,
            }).ToList();

        private static DocumentLine ToLine(Store s, DocumentLineData l)
        {
            var i = s.FindItem(l.ItemId);
            return new DocumentLine(null)
            {
                Id = l.Id, ItemId = i.Id, Description = i.Description, DocumentQuantity = l.DocumentQuantity, Quantity = l.Quantity,
                CollectedQuantity = l.CollectedQuantity, PartNo = l.PartNo, ExpiryDate = l.ExpiryDate, Priority = l.Priority, AllocateOfReceivedGoodsToCustomers = Allocations(s, l.Id),
                Item = new Item
                {
                    Id = i.Id, Description = i.Description, Description2 = i.Description2, ProducerName = i.ProducerName, CatalogNo = i.CatalogNo,
                    VendorItemNo = i.VendorItemNo, ItemTracking = i.ItemTracking, OrderMultiple = i.OrderMultiple,
                },
            };
        }
    }
}

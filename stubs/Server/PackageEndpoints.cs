// Part of the stand-in for the WMS API server (stubs/Server): the add-on's packages menu.
using SelveVik.Services.Models;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Custom.VelvaLix.RequestModels;
using SelveVik.Services.Models.Custom.VelvaLix.ResultModels;

namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// The add-on's packages menu: look up, resize and merge packages, move, find and revise the
    /// articles in them.
    /// </summary>
    public static class PackageEndpoints
    {
        public static void Map(WebApplication app)
        {
            app.MapPost("/api/VelvaLix/GetBoxByCode", (GetBoxByCodeRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var p = s.FindPackage(req.BusinessGroup_Id, req.BoxNo);
                    return new GetBoxByCodeResultModel
                    {
                        Code = 1,
                        Box = p == null ? null : new BoxVelvaLix { BoxNo = p.BoxNo, Length = p.Length, Width = p.Width, Height = p.Height, ReceiverId = p.ReceiverId, ReceiverType = p.ReceiverType },
                    };
                }
            });

            app.MapPost("/api/VelvaLix/EditBox", (EditBoxRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var p = s.FindPackage(req.BusinessGroup_Id, req.BoxNo);
                    if (p == null)
                    {
                        return Refusal.Of(Refusal.NoPackage(req.BoxNo));
                    }
                    (p.Length, p.Width, p.Height) = (req.Length, req.Width, req.Height);
                    if (req.IsPrintLabel)
                    {
                        p.LabelPrinterNo = req.PrinterNo;
                    }
                    return new BaseResultModel { Code = 1 };
                }
            });

            app.MapPost("/api/VelvaLix/MergeBoxes", (MergeBoxesRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var from = s.FindPackage(req.BusinessGroup_Id, req.FromBoxId);
                    var to = s.FindPackage(req.BusinessGroup_Id, req.ToBoxId);
                    var refused = Refuse(from, to, req.FromBoxId, req.ToBoxId);
                    if (refused != null)
                    {
                        return refused;
                    }
                    foreach (var row in from.Items)
                    {
                        to.Add(row.ItemId, row.Quantity);
                    }
                    from.Items.Clear();
                    return new BaseResultModel { Code = 1 };
                }
            });

            app.MapPost("/api/VelvaLix/GetArticleFromBox", (GetArticleFromBoxRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var p = s.FindPackage(req.BusinessGroup_Id, req.BoxNo);
                    if (p == null)
                    {
                        return Refusal.Of<GetArticleFromBoxResultModel>(Refusal.NoPackage(req.BoxNo));
                    }
                    // Found by item code (ScanType 0) or barcode (1), and only if the package holds it.
                    var row = p.Items.FirstOrDefault(i => req.ScanType == 1 ? s.FindItem(i.ItemId)?.Barcodes.Contains(req.ItemId) == true : i.ItemId == req.ItemId);
                    return new GetArticleFromBoxResultModel { Code = 1, ItemId = row?.ItemId, Quantity = (int)(row?.Quantity ?? 0) };
                }
            });

            app.MapPost("/api/VelvaLix/TransferArticleBetweenBoxes", (TransferArticleBetweenBoxesRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var from = s.FindPackage(req.BusinessGroup_Id, req.FromBox_Id);
                    var to = s.FindPackage(req.BusinessGroup_Id, req.ToBox_Id);
                    var refused = Refuse(from, to, req.FromBox_Id, req.ToBox_Id);
                    if (refused != null)
                    {
                        return refused;
                    }
                    decimal held = from.Items.FirstOrDefault(i => i.ItemId == req.Item_Id)?.Quantity ?? 0;
                    if (req.Quantity <= 0 || req.Quantity > held)
                    {
                        return Refusal.Of($"В пакет {from.BoxNo} има {held} бр. от {req.Item_Id}.");
                    }
                    from.Add(req.Item_Id, -req.Quantity);
                    to.Add(req.Item_Id, req.Quantity);
                    return new BaseResultModel { Code = 1 };
                }
            });

            app.MapPost("/api/VelvaLix/GetAvailItemsInBoxes", (GetAvailItemsInBoxesRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var packages = s.Packages.Where(p => p.BusinessGroup_Id == req.BusinessGroup_Id);
                    return new GetAvailItemsInBoxesResultModel { Code = 1, Items = Rows(s, packages, req.ItemId, req.ScanType) };
                }
            });

            // SearchType 0: the items of the package (all of them, or those matching ItemId);
            // SearchType 1: the matching items in the other packages.
            app.MapPost("/api/VelvaLix/GetItemsInBox", (GetItemsInBoxRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var packages = s.Packages.Where(p => p.BusinessGroup_Id == req.BusinessGroup_Id && (p.BoxNo == req.BoxId) == (req.SearchType == 0));
                    return new GetItemsInBoxResultModel { Code = 1, Items = Rows(s, packages, req.ItemId, req.ScanType) };
                }
            });

            // The counted quantities of the lines that differ become the package's contents.
            app.MapPost("/api/VelvaLix/EndRevisionPackage", (EndRevisionPackageRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var p = s.FindPackage(req.BusinessGroup_Id, req.BoxId);
                    if (p == null)
                    {
                        return Refusal.Of(Refusal.NoPackage(req.BoxId));
                    }
                    foreach (var counted in req.Items ?? new List<BoxArticle>())
                    {
                        p.Add(counted.ItemId, counted.Quantity - (p.Items.FirstOrDefault(i => i.ItemId == counted.ItemId)?.Quantity ?? 0));
                    }
                    return new BaseResultModel { Code = 1 };
                }
            });
        }

        /// <summary>
        /// Why the contents of one package may not go into the other, or null if they may.
        /// </summary>
        private static BaseResultModel Refuse(PackageData from, PackageData to, string fromNo, string toNo)
        {
            if (from == null || to == null)
            {
                return Refusal.Of(Refusal.NoPackage(from == null ? fromNo : toNo));
            }
            if (from == to || !from.SameReceiver(to))
            {
                return Refusal.Of($"Пакети {from.BoxNo} и {to.BoxNo} не са за един и същи получател.");
            }
            return null;
        }

        /// <summary>
        /// The items of the packages, all of them (no text) or those whose code contains the text
        /// (ScanType 0) or whose barcode is the text (ScanType 1).
        /// </summary>
        private static List<ItemInBox> Rows(Store s, IEnumerable<PackageData> packages, string text, byte scanType)
        {
            return packages.SelectMany(p => p.Items.Select(i => (p, i, item: s.FindItem(i.ItemId))))
                .Where(r => string.IsNullOrEmpty(text) || (scanType == 1
                    ? r.item?.Barcodes.Contains(text) == true
                    : r.i.ItemId.Contains(text, StringComparison.OrdinalIgnoreCase)))
                .Select(r => new ItemInBox { BoxNo = r.p.BoxNo, Item_Id = r.i.ItemId, Item_Desc = r.item?.Description, Quantity = r.i.Quantity })
                .ToList();
        }
    }
}

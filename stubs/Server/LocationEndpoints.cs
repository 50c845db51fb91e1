using SelveVik.Services.Models;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Services.Models.Locations;
using SelveVik.Services.Models.Locations.Enums;
using SelveVik.Services.Models.Locations.RequestModels;
using SelveVik.Services.Models.Locations.ResultModels;

namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// Where an item is (stock, shelves, serial numbers), what a shelf holds, and relocation of a
    /// quantity or a serial number from one shelf (or from stock not on a shelf) to another.
    /// </summary>
    public static class LocationEndpoints
    {
        public static void Map(WebApplication app)
        {
            app.MapPost("/api/Location/GetItemLocations", (GetItemLocationsRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var text = (req.SearchString ?? "").Trim();
                    var found = s.Items.Where(i => req.ItemLocationSearchType switch
                    {
                        ItemLocationSearchTypes.SearchByItemId => i.Id == text,
                        ItemLocationSearchTypes.SearchByBarCode => i.Id == text || i.Barcodes.Contains(text),
                        _ => text != "" && (i.Id.Contains(text, StringComparison.OrdinalIgnoreCase) || i.Barcodes.Contains(text)
                            || (i.Description ?? "").Contains(text, StringComparison.OrdinalIgnoreCase)),
                    }).OrderBy(i => i.Id != text);
                    return new GetItemLocationsResultModel { Code = 1, ItemLocations = found.Select(i => Location(s, req, i)).ToList() };
                }
            });

            app.MapPost("/api/Location/GetRelocationItemSerialNoForShelfs", (GetRelocationItemSerialNoForShelfsRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    return new GetRelocationItemSerialNoForShelfResultModel
                    {
                        Code = 1,
                        ItemSerialsNo = s.Serials.Where(sn => sn.BusinessGroup_Id == req.BusinessGroup_Id && sn.ItemId == req.Item_Id)
                            .Select(sn => new ItemSerialNoForShelf { Id = sn.Id, Item_Id = sn.ItemId, SerialNo = sn.SerialNo, ShelfId = sn.ShelfId, Direction = sn.Direction }).ToList(),
                    };
                }
            });

            // Success is Code 0 here: the app's relocation page opens its confirmation only on 0.
            app.MapPost("/api/Location/ItemRelocation", (RelocationRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var error = Relocate(s, req);
                    return new BaseResultModel { Code = error == null ? 0 : -1, Message = error ?? "Релокацията е извършена." };
                }
            });

            app.MapPost("/api/Location/GetShelfAvailability", (GetShelfAvailabilityRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var shelf = s.FindShelf(req.BusinessGroup_Id, req.ShelfCode);
                    if (shelf == null)
                    {
                        return new GetShelfAvailabilityResultModel { Code = -1, Message = $"Няма рафт с код {req.ShelfCode}." };
                    }
                    return new GetShelfAvailabilityResultModel
                    {
                        Code = 1,
                        ShelfAvailabilities = s.Stock.Where(st => st.BusinessGroup_Id == req.BusinessGroup_Id && st.ShelfId == shelf.Id && st.Quantity > 0)
                            .Select(st => new ShelfAvailability { ShelfCode = shelf.ShelfCode, ItemId = st.ItemId, Quantity = st.Quantity, Description = s.Items.FirstOrDefault(i => i.Id == st.ItemId)?.Description })
                            .ToList(),
                    };
                }
            });
        }

        /// <summary>
        /// The item's serial numbers in stock on the shelf (Documents/GetSerialNumbers by shelf).
        /// </summary>
        public static List<SerialNumber> SerialsOnShelf(Store s, GetSerialNumbersRequestModel req)
        {
            return s.Serials.Where(sn => sn.BusinessGroup_Id == req.BusinessGroup_Id && sn.ItemId == req.ItemId && sn.ShelfId == req.ShelfId && sn.Direction == 1)
                .Select(sn => new SerialNumber { Id = sn.Id, SerialNo = sn.SerialNo }).ToList();
        }

        /// <summary>
        /// The item's stock in the business group; free is what open outgoing documents leave.
        /// </summary>
        private static ItemLocation Location(Store s, GetItemLocationsRequestModel req, ItemData item)
        {
            var stock = s.Stock.Where(st => st.BusinessGroup_Id == req.BusinessGroup_Id && st.ItemId == item.Id && st.Quantity > 0).ToList();
            var inStock = stock.Sum(st => st.Quantity);
            var reserved = s.Documents.Where(d => d.BusinessGroup_Id == req.BusinessGroup_Id && d.Direction == 1 && !d.Closed)
                .SelectMany(d => d.Lines).Where(l => l.ItemId == item.Id).Sum(l => (decimal)l.DocumentQuantity);
            return new ItemLocation
            {
                ItemId = item.Id,
                Description = item.Description,
                ProducerName = item.ProducerName,
                ItemTracking = item.ItemTracking,
                QtyInStock = inStock,
                FreeQuantity = Math.Max(inStock - reserved, 0),
                ItemShelfsLocations = !req.UseShelfs ? new List<Shelf>() : stock.Where(st => st.ShelfId != null)
                    .Select(st => (st, sh: s.Shelves.First(sh => sh.Id == st.ShelfId)))
                    .Select(x => new Shelf { Id = x.sh.Id, ShelfCode = x.sh.ShelfCode, Description = x.sh.Description, IsCart = x.sh.IsCart, Quantity = x.st.Quantity, Priority = x.st.Priority, MainPriority = x.st.MainPriority })
                    .ToList(),
                ItemSerialNumbers = s.Serials.Where(sn => sn.BusinessGroup_Id == req.BusinessGroup_Id && sn.ItemId == item.Id && sn.Direction == 1)
                    .Select(sn => new SerialNumber { Id = sn.Id, SerialNo = sn.SerialNo }).ToList(),
            };
        }

        /// <summary>
        /// Moves the quantity, or the one serial number, from the old shelf (none: stock not on a
        /// shelf) to the new one; the refusal text, or null when moved.
        /// </summary>
        private static string Relocate(Store s, RelocationRequestModel req)
        {
            var bg = req.BusinessGroup_Id;
            var oldShelfId = string.IsNullOrEmpty(req.OldShelfId) ? null : req.OldShelfId;
            var oldShelf = s.Shelves.FirstOrDefault(sh => sh.BusinessGroup_Id == bg && sh.Id == oldShelfId);
            var newShelf = s.Shelves.FirstOrDefault(sh => sh.BusinessGroup_Id == bg && sh.Id == req.NewShelfId);
            var item = s.Items.FirstOrDefault(i => i.Id == req.ItemIds);
            if (item == null || newShelf == null || (oldShelfId != null && oldShelf == null) || newShelf == oldShelf)
            {
                return "Невалиден артикул или рафт за релокация.";
            }
            var from = s.StockRow(bg, item.Id, oldShelfId);
            var where = oldShelf == null ? "извън рафт" : "на рафт " + oldShelf.ShelfCode;
            if (!string.IsNullOrEmpty(req.Serial))
            {
                var serial = s.Serials.FirstOrDefault(sn => sn.BusinessGroup_Id == bg && sn.ItemId == item.Id && sn.SerialNo == req.Serial && sn.Direction == 1);
                if (serial == null || serial.ShelfId != oldShelfId)
                {
                    return $"Сериен номер {req.Serial} не е {where}.";
                }
                serial.ShelfId = newShelf.Id;
                from.Quantity -= 1;
                s.StockRow(bg, item.Id, newShelf.Id).Quantity += 1;
                return null;
            }
            if (item.ItemTracking || req.Quanty <= 0 || from.Quantity < req.Quanty)
            {
                return item.ItemTracking ? $"Артикул {item.Id} се релокира по сериен номер." : $"Няма достатъчно количество от артикул {item.Id} {where}.";
            }
            from.Quantity -= req.Quanty;
            s.StockRow(bg, item.Id, newShelf.Id).Quantity += req.Quanty;
            return null;
        }
    }
}

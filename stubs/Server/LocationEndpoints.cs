// Part of the stand-in for the WMS API server (stubs/Server): item locations, relocation and shelf availability.
using SelveVik.Services.Models;
using SelveVik.Services.Models.Documents;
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
                        ItemLocationSearchTypes.SearchByBarCode => i.HasCode(text),
                        _ => text != "" && i.Matches(text, true),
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
                        return Refusal.Of<GetShelfAvailabilityResultModel>(Refusal.NoShelf(req.ShelfCode));
                    }
                    return new GetShelfAvailabilityResultModel
                    {
                        Code = 1,
                        ShelfAvailabilities = s.Stock.Where(st => st.BusinessGroup_Id == req.BusinessGroup_Id && st.ShelfId == shelf.Id && st.Quantity > 0)
                            .Select(st => new ShelfAvailability { ShelfCode = shelf.ShelfCode, ItemId = st.ItemId, Quantity = st.Quantity, Description = s.FindItem(st.ItemId)?.Description })
                            .ToList(),
                    };
                }
            });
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
                    .Select(st => (st, sh: s.FindShelf(req.BusinessGroup_Id, st.ShelfId)))
                    .Select(x => new Shelf { Id = x.sh.Id, ShelfCode = x.sh.ShelfCode, Description = x.sh.Description, IsCart = x.sh.IsCart, Quantity = x.st.Quantity, Priority = x.st.Priority, MainPriority = x.st.MainPriority })
                    .ToList(),
                ItemSerialNumbers = s.SerialsInStock(req.BusinessGroup_Id, item.Id)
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
            var oldShelf = s.FindShelf(bg, oldShelfId);
            var newShelf = s.FindShelf(bg, req.NewShelfId);
            var item = s.FindItem(req.ItemIds);
            if (item == null || newShelf == null || (oldShelfId != null && oldShelf == null) || newShelf == oldShelf)
            {
                return "Невалиден артикул или рафт за релокация.";
            }
            var from = s.StockRow(bg, item.Id, oldShelfId);
            var where = oldShelf == null ? "извън рафт" : "на рафт " + oldShelf.ShelfCode;
            var quantity = req.Quanty;
            if (!string.IsNullOrEmpty(req.Serial))
            {
                var serial = s.SerialsInStock(bg, item.Id).FirstOrDefault(sn => sn.SerialNo == req.Serial);
                if (serial == null || serial.ShelfId != oldShelfId)
                {
                    return $"Сериен номер {req.Serial} не е {where}.";
                }
                serial.ShelfId = newShelf.Id;
                quantity = 1;
            }
            else if (item.ItemTracking || quantity <= 0 || from.Quantity < quantity)
            {
                return item.ItemTracking ? $"Артикул {item.Id} се релокира по сериен номер." : $"Няма достатъчно количество от артикул {item.Id} {where}.";
            }
            from.Quantity -= quantity;
            s.StockRow(bg, item.Id, newShelf.Id).Quantity += quantity;
            return null;
        }
    }
}

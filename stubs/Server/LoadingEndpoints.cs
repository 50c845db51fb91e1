// Part of the stand-in for the WMS API server (stubs/Server): the add-on's loading lists.
using SelveVik.Services.Models;
using SelveVik.Services.Models.Custom.VelvaLix;
using SelveVik.Services.Models.Custom.VelvaLix.RequestModels;
using SelveVik.Services.Models.Custom.VelvaLix.ResultModels;

namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// The add-on's loading lists: open or create a list, its vehicle, its receivers, the packages
    /// loaded for them, and finishing it.
    /// </summary>
    public static class LoadingEndpoints
    {
        public static void Map(WebApplication app)
        {
            // The open lists of the business group, all of them or those whose number contains DocumentNo.
            app.MapPost("/api/VelvaLix/GetPackageListForLoading", (GetPackageListForLoadingRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var lists = s.PackageLists.Where(l => l.BusinessGroup_Id == req.BusinessGroup_Id && !l.Finished
                        && (string.IsNullOrEmpty(req.DocumentNo) || l.DocumentNo.Contains(req.DocumentNo, StringComparison.OrdinalIgnoreCase)));
                    return new GetPackageListForLoadingResultModel
                    {
                        Code = 1,
                        Packages = lists.Select(l => new PackageListHeader { Id = l.Id, DocumentNo = l.DocumentNo, CreateDate = l.CreateDate, DriverName = l.DriverName, RegistrationNo = l.RegistrationNo }).ToList(),
                    };
                }
            });

            // Without an Id a new list is created (its number is the reply's Message); with one,
            // the list's driver and registration number are kept.
            app.MapPost("/api/VelvaLix/PackageListOperation", (PackageListOperationRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    if (string.IsNullOrEmpty(req.Id))
                    {
                        var created = new PackageListData
                        {
                            Id = Guid.NewGuid().ToString("N"),
                            BusinessGroup_Id = req.BusinessGroup_Id,
                            DocumentNo = $"ПЛ-{s.PackageLists.Count + 1:0000}",
                            User_Id = req.User_Id,
                            CreateDate = DateTime.Now,
                        };
                        s.PackageLists.Add(created);
                        return new BaseResultModel { Code = 1, Message = created.DocumentNo };
                    }
                    var list = Open(s, req.BusinessGroup_Id, req.Id, out var refused);
                    if (list == null)
                    {
                        return refused;
                    }
                    (list.DriverName, list.RegistrationNo) = (req.DriverName, req.RegistrationNo);
                    return new BaseResultModel { Code = 1 };
                }
            });

            app.MapPost("/api/VelvaLix/GetReceivers", (GetReceiversRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var found = s.Receivers.Where(r => r.Type == req.SearchType && !string.IsNullOrEmpty(req.Code)
                        && (r.Code.Contains(req.Code, StringComparison.OrdinalIgnoreCase) || r.Name.Contains(req.Code, StringComparison.OrdinalIgnoreCase)));
                    return new GetReceiversResultModel
                    {
                        Code = 1,
                        Receivers = found.Select(r => new ReceiverModel { Id = r.Id, Code = r.Code, Name = r.Name, Type = r.Type }).ToList(),
                    };
                }
            });

            // Each row's Id is the list's own row; ReceiverId is the receiver's.
            app.MapPost("/api/VelvaLix/GetReceiversForPackage", (GetReceiversForPackageRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var list = s.FindPackageList(req.BusinessGroup_Id, req.PackageId);
                    if (list == null)
                    {
                        return Refusal.Of<GetReceiversForPackageResultModel>($"Няма пакетажен лист {req.PackageId}.");
                    }
                    return new GetReceiversForPackageResultModel
                    {
                        Code = 1,
                        Receivers = list.Receivers.Select(row => (row, r: s.FindReceiver(row.ReceiverId)))
                            .Select(x => new ReceiverModel { Id = x.row.Id, ReceiverId = x.r.Id, Code = x.r.Code, Name = x.r.Name, Type = x.r.Type, PackageId = list.Id, BgId = list.BusinessGroup_Id, UserId = list.User_Id })
                            .ToList(),
                    };
                }
            });

            app.MapPost("/api/VelvaLix/AddReceiver", (AddReceiverRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var list = Open(s, req.BusinessGroup_Id, req.Receiver?.PackageId, out var refused);
                    if (list == null)
                    {
                        return refused;
                    }
                    var receiver = s.Receivers.FirstOrDefault(r => r.Id == req.Receiver.ReceiverId && r.Type == req.Receiver.Type);
                    if (receiver == null)
                    {
                        return Refusal.Of($"Няма получател {req.Receiver.ReceiverId}.");
                    }
                    if (list.Receivers.Any(r => r.ReceiverId == receiver.Id))
                    {
                        return Refusal.Of($"Получател {receiver.Name} вече е добавен.");
                    }
                    list.Receivers.Add(new PackageListReceiverData { Id = Guid.NewGuid().ToString("N"), ReceiverId = receiver.Id });
                    return new BaseResultModel { Code = 1 };
                }
            });

            app.MapPost("/api/VelvaLix/DeleteReceiver", (DeleteReceiverRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var list = Open(s, req.BusinessGroup_Id, req.Receiver?.PackageId, out var refused);
                    if (list == null)
                    {
                        return refused;
                    }
                    return list.Receivers.RemoveAll(r => r.Id == req.Receiver.Id) == 1
                        ? new BaseResultModel { Code = 1 }
                        : Refusal.Of("Получателят не е в пакетажния лист.");
                }
            });

            // Code -2: the package is already on a list. Loading sends receiver ids joined with
            // ";", the direct purchase one receiver's code.
            app.MapPost("/api/VelvaLix/ValidateBox", (ValidateBoxRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var box = s.FindPackage(req.BusinessGroup_Id, req.BoxId);
                    if (box == null)
                    {
                        return Refusal.Of(Refusal.NoPackage(req.BoxId));
                    }
                    var asked = (req.ReceiverId ?? "").Split(';');
                    if (!asked.Contains(box.ReceiverId) && !asked.Contains(s.FindReceiver(box.ReceiverId)?.Code))
                    {
                        return Refusal.Of($"Пакет {box.BoxNo} е за друг получател.");
                    }
                    return Packed(s, box.BoxNo) ?? new BaseResultModel { Code = 1 };
                }
            });

            app.MapPost("/api/VelvaLix/AddBoxToPackingList", (AddBoxToPackingListRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var list = Open(s, req.BusinessGroup_Id, req.Id, out var refused);
                    var box = s.FindPackage(req.BusinessGroup_Id, req.BoxId);
                    if (list == null || box == null)
                    {
                        return refused ?? Refusal.Of(Refusal.NoPackage(req.BoxId));
                    }
                    refused = Packed(s, box.BoxNo);
                    if (refused != null)
                    {
                        return refused;
                    }
                    list.Boxes.Add(new PackageListBoxData { Id = Guid.NewGuid().ToString("N"), BoxId = box.BoxNo });
                    return new BaseResultModel { Code = 1 };
                }
            });

            app.MapPost("/api/VelvaLix/GetPackingBoxes", (GetPackingBoxesRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var list = s.FindPackageList(req.BusinessGroup_Id, req.Id);
                    if (list == null)
                    {
                        return Refusal.Of<GetPackingBoxesResultModel>($"Няма пакетажен лист {req.Id}.");
                    }
                    return new GetPackingBoxesResultModel { Code = 1, Boxes = list.Boxes.Select(b => new PackingBox { Id = b.Id, BoxId = b.BoxId }).ToList() };
                }
            });

            app.MapPost("/api/VelvaLix/DeletePackingBox", (DeletePackingBoxRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var list = Open(s, req.BusinessGroup_Id, req.Id, out var refused);
                    if (list == null)
                    {
                        return refused;
                    }
                    return list.Boxes.RemoveAll(b => b.BoxId == req.BoxId) == 1
                        ? new BaseResultModel { Code = 1 }
                        : Refusal.Of($"Пакет {req.BoxId} не е в пакетажния лист.");
                }
            });

            app.MapPost("/api/VelvaLix/FinishPackagingList", (FinishPackagingListRequestModel req, Store s) =>
            {
                lock (s.Lock)
                {
                    var list = Open(s, req.BusinessGroup_Id, req.Id, out var refused);
                    if (list == null)
                    {
                        return refused;
                    }
                    list.Finished = true;
                    list.PrinterNo = req.PrinterNo;
                    return new BaseResultModel { Code = 1 };
                }
            });
        }

        /// <summary>
        /// The list if it exists and is not finished; otherwise null and the refusal.
        /// </summary>
        private static PackageListData Open(Store s, string businessGroupId, string id, out BaseResultModel refused)
        {
            var list = s.FindPackageList(businessGroupId, id);
            refused = list == null ? Refusal.Of($"Няма пакетажен лист {id}.")
                : list.Finished ? Refusal.Of($"Пакетажен лист {list.DocumentNo} е приключен.")
                : null;
            return refused == null ? list : null;
        }

        private static BaseResultModel Packed(Store s, string boxNo)
        {
            var list = s.PackageLists.FirstOrDefault(l => l.Boxes.Any(b => b.BoxId == boxNo));
            return list == null ? null : new BaseResultModel { Code = -2, Message = $"Пакет {boxNo} е вече в пакетажен лист {list.DocumentNo}." };
        }
    }
}

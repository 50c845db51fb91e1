// Part of the stand-in for the WMS API server (stubs/Server): the update file, the vendor's licence check and the stand-in's own way to add a document.
using Microsoft.AspNetCore.SignalR;
using SelveVik.Models.Documents;
using SelveVik.Services.Models;
using SelveVik.Services.Models.User.RequestModels;

namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// The update file, the vendor's licence check, and the stand-in's own way to add a document
    /// (standing in for the ERP that creates documents).
    /// </summary>
    public static class StubEndpoints
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/updates/{file}", (string file) =>
            {
                var path = Path.Combine(AppContext.BaseDirectory, "updates", Path.GetFileName(file));
                return File.Exists(path)
                    ? Results.File(path, "application/vnd.android.package-archive", Path.GetFileName(file))
                    : Results.NotFound();
            });

            // The vendor's device activation: this device is not activated, and nothing here can
            // activate one.
            app.MapPost("/vendor/Home/Login", (LoginInnovasysRequestModel req) => new BaseResultModel
            {
                Code = 0,
                Message = $"Устройството {req.DeviceUnique_Id} не е активирано за клиент {req.Contragent_Id}. Свържете се с доставчика на лиценза.",
            });

            // POST /stub/AddDocument with a document as JSON: the document joins the lists and
            // the notification hub tells every connected device.
            app.MapPost("/stub/AddDocument", async (DocumentData document, Store s, IHubContext<NotificationHub> hub) =>
            {
                lock (s.Lock)
                {
                    document.Id ??= Guid.NewGuid().ToString("N");
                    document.DocumentId ??= document.Id;
                    s.Documents.Add(document);
                }
                await hub.Clients.All.SendAsync("ReceiveNewDocumentNotification",
                    new AddedDocumentNotificationDTO { BusinessGroup_Id = document.BusinessGroup_Id });
                return new BaseResultModel { Code = 1, Message = document.Id };
            });
        }
    }
}

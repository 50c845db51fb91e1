// Part of the stand-in for the WMS API server (stubs/Server): building and starting the server.
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace SelveVik.Stubs.Server
{
    /// <summary>
    /// Builds the server; tests start it in-process with "--urls http://127.0.0.1:0".
    /// </summary>
    public static class ServerApp
    {
        public static WebApplication Create(string[] args, Store store = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSingleton(store ?? Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            // The app's models are read and written with their own (Pascal case) names.
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            builder.Services.AddSignalR().AddJsonProtocol(o => o.PayloadSerializerOptions.PropertyNamingPolicy = null);

            var app = builder.Build();
            app.MapHub<NotificationHub>("/hubs/notificationHub");
            app.MapHub<UserHub>("/hubs/userHub");
            StartEndpoints.Map(app);
            StubEndpoints.Map(app);
            BoxEndpoints.Map(app);
            ShelfEndpoints.Map(app);
            RevisionEndpoints.Map(app);
            LocationEndpoints.Map(app);
            PackageEndpoints.Map(app);
            LoadingEndpoints.Map(app);
            DocumentEndpoints.Map(app);
            PurchaseEndpoints.Map(app);
            return app;
        }

        /// <summary>
        /// The address the server listens on, e.g. "http://127.0.0.1:5080/".
        /// </summary>
        public static string Address(WebApplication app)
        {
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return address.TrimEnd('/') + "/";
        }

        internal static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}";
    }
}

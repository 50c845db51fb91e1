// Stand-in for the WMS API server and the vendor's licence server, which can't be had here: the
// REST endpoints and SignalR hubs the app calls, answering from the data in seed.json kept in
// memory. The vendor's /Home/Login always refuses: it is a device-activation (licence) check.
using SelveVik.Stubs.Server;

var app = ServerApp.Create(args);
app.Run();

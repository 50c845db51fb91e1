using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using SelveVik.Stubs.Server;

namespace SelveVik.Tests.Harness
{
    /// <summary>
    /// The server stand-in, started in-process on a free loopback port with a fresh copy of its
    /// seed data.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        public TestServer()
        {
            Store = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            App = ServerApp.Create(new[] { "--urls", "http://127.0.0.1:0" }, Store);
            App.StartAsync().GetAwaiter().GetResult();
            Address = ServerApp.Address(App);
            Port = new Uri(Address).Port.ToString();
        }

        public WebApplication App { get; }
        public Store Store { get; }
        public string Address { get; }
        public string Port { get; }

        public void Dispose()
        {
            App.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)App).Dispose();
        }
    }
}

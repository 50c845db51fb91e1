using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Microsoft.AspNetCore.SignalR.Client;
using SelveVik.Tests.Harness;
using Xunit;

namespace SelveVik.Tests
{
    /// <summary>
    /// From the start to the main menu: settings, login up to the licence check, forced update,
    /// and the menu behind the licence check.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void SettingsAreSavedOnlyWhenTheServerAnswers()
        {
            // Without the stub server's address, the app starts on a settings form that must be
            // filled in by hand.
            using var app = new AppSession(pointAtServer: false);
            app.Run("ok");
            app.Run("tap " + app.Item("button [НАСТРОЙКИ]").Number);
            app.Run("type " + app.Item("entry \"Api адрес\"").Number + " 127.0.0.1");
            // Nothing listens on port 1, so the save below fails with a refused connection.
            app.Run("type " + app.Item("entry \"Api порт\"").Number + " 1");

            Assert.Contains("Connection refused", app.Run("tap " + app.Item("button [ЗАПАЗИ]").Number));
            // The failed save must not have written anything to the settings file.
            Assert.Equal("", AWMSData.ReadNodeValue("ApiHost", ""));

            // Dismisses the error dialog so the form can be corrected.
            app.Run("ok");
            app.Run("type " + app.Item("entry \"Api порт\"").Number + " " + app.Server.Port);
            app.Run("tap " + app.Item("button [ЗАПАЗИ]").Number);

            // The port is checked only after the server's data appears, which shows saving waits
            // for a server answer.
            Assert.Contains("Магазин Пловдив", app.WaitFor(screen => screen.Contains("Склад София")));
            Assert.Equal(app.Server.Port, AWMSData.ReadNodeValue("ApiPort", ""));
        }

        [Fact]
        public void LoginStopsAtTheLicenceCheck()
        {
            using var app = new AppSession();
            var password = app.Item("entry \"Парола\"").Number;

            Assert.Contains("toast: Грешка при вход!", app.Run("type " + password + " 9999"));

            // The right password gets past login and connects the notification hub before the
            // licence refusal.
            var refused = app.Run("type " + password + " 1234");
            Assert.Contains("не е активирано", refused);
            Assert.Equal(HubConnectionState.Connected, AWMSData.NotificationHubConnection.State);
            app.Run("ok");
            Assert.StartsWith("== LoginPage ==", app.Run("show"));
            // Dismissing the refusal returns to login with no user kept.
            Assert.Null(AWMSData.LocalData.User);
        }

        [Fact]
        public void ForcedUpdateIsDownloadedAndHandedToTheInstaller()
        {
            using var app = new AppSession();
            // A server version above the installed 1.0.0 forces the update page before the licence
            // check.
            app.Server.Store.AppVersion.Version = "1.1.0";

            var update = app.RunAwaitingPage("type " + app.Item("entry \"Парола\"").Number + " 1234");
            Assert.Contains("Инсталирана версия:\n3 label 1.0.0\n4 label Нова версия:\n5 label 1.1.0\n6 label От дата:\n7 label 30.11.2026", update);

            var installed = app.Run("tap " + app.Item("button [Обнови]").Number);
            // The installer is handed the downloaded file through a VIEW intent, and login then
            // goes on to the licence refusal.
            Assert.Contains("android: started android.intent.action.VIEW file://", installed);
            Assert.Contains("не е активирано", installed);
            var file = installed.Split("file://")[1].Split(' ')[0];
            Assert.StartsWith("SelveVik 1.1.0 update package", File.ReadAllText(file));
        }

        [Fact]
        public void MainMenuEndsWithAdditionalPagesOrLogOut()
        {
            using (var app = new AppSession())
            {
                // The tabs depend on who logs in: this user gets a fifth tab with extra pages, the
                // other gets a log-out tab instead.
                var menu = app.LogInBehindLicence("0011", "ivan", "1234");
                Assert.Contains("tabs: *1 Изписване | 2 Получаване | 3 Ревизия | 4 Локация | 5 Други", menu);
                Assert.Contains("[Операции с пакети]", app.Run("tab 5"));
            }
            using (var app = new AppSession())
            {
                var menu = app.LogInBehindLicence("0022", "petar", "1111");
                Assert.Contains("tabs: *1 Изписване | 2 Ревизия | 3 Локация | 4 Изход", menu);
            }
        }

        [Fact]
        public void LogOutAsksStopsTheHubsAndReturnsToLogin()
        {
            using var app = new AppSession();
            app.LogInBehindLicence("0022", "petar", "1111");

            // For this user tab 4 logs out, and it asks for confirmation first.
            Assert.Contains("Желаете ли да излезете", app.Run("tab 4"));
            Assert.StartsWith("== LoginPage ==", app.Run("ok"));
            Assert.Equal(HubConnectionState.Disconnected, AWMSData.NotificationHubConnection.State);
        }

        [Fact]
        public void NewDocumentReachesTheMenuAndItsNotificationOpensTheOrders()
        {
            using var app = new AppSession();
            app.LogInBehindLicence("0011", "ivan", "1234");
            // Leaves the first tab so the notification tap must switch back to it.
            app.Run("tab 3");

            using var http = new HttpClient();
            // Business group 0011 matches the logged-in user, so the new document should reach
            // this session.
            http.PostAsync(app.Server.Address + "stub/AddDocument", new StringContent(
                "{\"DocumentNo\":\"ПР-900\",\"DocumentType\":1,\"Direction\":1,\"BusinessGroup_Id\":\"0011\"}", Encoding.UTF8, "application/json")).GetAwaiter().GetResult();

            Assert.Contains("notification 1: Нов документ", app.WaitFor(screen => screen.Contains("notification 1")));
            Assert.Contains("tabs: *1 Изписване", app.Run("notification 1"));
        }
    }
}

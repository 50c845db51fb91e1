using System;
using System.Linq;
using System.Text.RegularExpressions;
using SelveVik.Services.Models.Revisions.RequestModels;
using SelveVik.Services.Services;
using SelveVik.Stubs.Server;
using SelveVik.Tests.Harness;
using Xunit;

namespace SelveVik.Tests
{
    /// <summary>
    /// Stock counts (revisions) by item and by shelf, from the "Ревизия" tab behind the licence
    /// check, on the seed revisions.
    /// </summary>
    public class RevisionTests
    {
        /// <summary>
        /// Logs in, leaves the picking list's alerts and opens the revision list of the given kind
        /// ("артикул" or "рафт").
        /// </summary>
        private static string Start(AppSession app, string businessGroupId, string userId, string password, string kind)
        {
            // The tab number is read from the menu text rather than fixed, so it follows wherever
            // "Ревизия" sits.
            var menu = app.LogInBehindLicence(businessGroupId, userId, password);
            while (app.Screen.Dialog != null)
            {
                app.Run("ok");
            }
            app.Run("tab " + Regex.Match(menu, @"(\d+) Ревизия").Groups[1].Value);
            // The caption is matched by prefix, "Ревизия по " followed by the kind.
            return app.Run("tap " + app.Item("button [Ревизия по " + kind).Number);
        }

        /// <summary>
        /// The number of the list row that starts with the given text.
        /// </summary>
        private static string Row(AppSession app, string text)
        {
            return Regex.Match(app.Screen.Text, @"(\d+) row: " + Regex.Escape(text)).Groups[1].Value;
        }

        private static RevisionData Revision(AppSession app, string id) => app.Server.Store.Revisions.Single(r => r.Id == id);

        [Fact]
        public void RevisionByItemCountsAnItemOnAShelfSumsItAndCloses()
        {
            using var app = new AppSession();
            Start(app, "0011", "ivan", "1234", "артикул");
            // A partial number typed into the search opens РВ-0011-1.
            Assert.Contains("== РВ-0011-1 ==", app.Run("type " + app.Item("search").Number + " 0011-1"));

            var item = app.Run("scan ^3800000100011");
            Assert.Contains("label Налично/Свободно", item);
            Assert.Contains("label 20 / 20", item);
            Assert.Contains("label Не сте маркирали рафт", item);
            item = app.Run("scan ^#R-01");
            Assert.Contains("label #R-01", item);
            Assert.Contains("label 20 бр", item);

            // The seed already counts 3 on this item, so 3 + 4 = 7.
            Assert.Contains("row: REV-001 | Винт М6х20 | 7", app.Run("type " + app.Item("entry").Number + " 4"));
            var line = Revision(app, "REV-1").Lines.Last();
            Assert.Equal(("REV-001", "#R-01", 4m, "ivan"), (line.ItemId, line.ShelfCode, line.Quantity, line.User_Id));
            // The report sums the counts per item: 7.
            Assert.Contains("row: REV-001 | 7", app.Run("tap " + app.Item("toolbar [Справка]").Number));

            app.Run("back");
            Assert.Contains("Сигурни ли сте, че искате да приключите ревизия № РВ-0011-1?", app.Run("tap " + app.Item("toolbar [Приключи]").Number));
            var list = app.Run("ok");
            Assert.Contains("toast: Успешно приключихте ревизия РВ-0011-1!", list);
            // A closed revision leaves the list, and the others stay.
            Assert.DoesNotContain("row: РВ-0011-1", list);
            Assert.Contains("row: РВ-0011-2", list);
            Assert.True(Revision(app, "REV-1").Closed);
        }

        [Fact]
        public void AScannedNumberOpensItsRevisionOrIsNotFound()
        {
            using var app = new AppSession();
            Start(app, "0011", "ivan", "1234", "артикул");
            Assert.Contains("Не е намеренa ревизия по търсения критерий :  РВ-9999", app.Run("scan ^РВ-9999"));
            app.Run("ok");
            Assert.Contains("== РВ-0011-1 ==", app.Run("scan ^РВ-0011-1"));
        }

        [Fact]
        public void WhenThePicturesCannotBeFetchedTheItemsLoadWithoutThem()
        {
            using var app = new AppSession();
            Start(app, "0011", "ivan", "1234", "артикул");
            // With pictures unavailable, the items still load, showing the seed count 3.
            app.Server.Store.Pictures = null;
            Assert.Contains("row: REV-001 | Винт М6х20 | 3", app.Run("type " + app.Item("search").Number + " 0011-1"));
        }

        [Fact]
        public void RevisionByShelfAsksForTheShelfAndListsAndCountsItsItems()
        {
            using var app = new AppSession();
            Start(app, "0011", "ivan", "1234", "рафт");
            // A shelf revision with no shelf yet asks for one first.
            Assert.Contains("== Сканиране на рафт ==", app.RunAwaitingPage("tap " + Row(app, "РВ-0011-3")));

            var lines = app.Run("type " + app.Item("entry").Number + " #R-01");
            Assert.Contains("label Рафт: #R-01", lines);
            Assert.Contains("row: REV-001 | Винт М6х20 | 0", lines);
            Assert.Contains("row: REV-002 | Гайка М6 | 0", lines);
            // Choosing #R-01 binds its id and the items on it to the revision.
            Assert.Equal(new[] { "REV-S1" }, Revision(app, "REV-3").ShelfIds);
            Assert.Equal(new[] { "REV-001", "REV-002" }, Revision(app, "REV-3").ItemIds);

            app.Run("scan ^3800000100035");
            app.Run("scan ^#R-01");
            Assert.Contains("row: REV-002 | Гайка М6 | 15", app.Run("type " + app.Item("entry").Number + " 15"));
            Assert.Equal(("REV-002", "#R-01", 15m), Revision(app, "REV-3").Lines.Select(l => (l.ItemId, l.ShelfCode, l.Quantity)).Single());
        }

        [Fact]
        public void AShelfOfAnotherRevisionOrAnUnknownShelfIsRefused()
        {
            using var app = new AppSession();
            Start(app, "0011", "ivan", "1234", "рафт");
            var withShelf = app.Run("tap " + Row(app, "РВ-0011-2"));
            Assert.Contains("label Рафт: #R-03", withShelf);
            Assert.Contains("row: REV-003 | Винтоверт 750W | 0", withShelf);
            app.Run("back");

            app.RunAwaitingPage("tap " + Row(app, "РВ-0011-3"));
            // #R-03 already belongs to РВ-0011-2 and #R-99 is unknown. Both are refused, and
            // neither binds a shelf or items to REV-3.
            var refused = app.Run("type " + app.Item("entry").Number + " #R-03");
            Assert.Contains("Този рафт присъства в ревизия и не може да бъде избран!", refused);
            Assert.DoesNotContain("Рафт:", app.Run("ok"));
            app.RunAwaitingPage("tap " + app.Item("toolbar [Сканирай рафт]").Number);
            Assert.Contains("Не е намерен рафт!", app.Run("type " + app.Item("entry").Number + " #R-99"));
            Assert.Empty(Revision(app, "REV-3").ShelfIds);
            Assert.Empty(Revision(app, "REV-3").ItemIds);
        }

        [Fact]
        public void TypedCodesMatchInPartScannedCodesWholeOrAsAShelf()
        {
            using var app = new AppSession();
            Start(app, "0011", "ivan", "1234", "артикул");
            app.Run("tap " + Row(app, "РВ-0011-1"));

            // A typed code matches barcodes in part, so all three items are offered. A scanned
            // shelf offers the items on it, and a scanned code must match whole.
            Assert.Contains("sheet \"Избери артикул\": 1 REV-001 | 2 REV-002 | 3 REV-003  [", app.Run("type " + app.Item("search").Number + " 38000001"));
            app.Run("cancel");
            Assert.Contains("sheet \"Избери артикул\": 1 REV-001 | 2 REV-002  [", app.Run("scan ^#R-01"));
            app.Run("cancel");
            Assert.Contains("Не е намерен артикул с код/баркод № 3800", app.Run("scan ^3800"));
        }

        [Fact]
        public void WithoutShelvesTheCountComesFromAQuantityBeforeTheBarcodeTheBarcodeOrEnter()
        {
            using var app = new AppSession();
            var list = Start(app, "0022", "petar", "1111", "артикул");
            Assert.Contains("row: РВ-0022-1", list);
            app.Run("tap " + Row(app, "РВ-0022-1"));

            var item = app.Run("scan ^3800000100011");
            Assert.DoesNotContain("Рафт", item);
            Assert.Contains("label 40 / 40", item);
            // "5^barcode" counts 5. Scanning again on the open item counts 1, and Enter counts the
            // typed 3, giving 5 + 1 + 3 = 9 over three lines.
            Assert.Contains("row: REV-001 | Винт М6х20 | 5", app.Run("type " + app.Item("entry").Number + " 5^3800000100011"));
            app.Run("scan ^3800000100011");
            Assert.Contains("row: REV-001 | Винт М6х20 | 6", app.Run("scan ^3800000100011"));
            app.Run("scan ^3800000100011");
            app.Run("set " + app.Item("entry").Number + " 3");
            Assert.Contains("row: REV-001 | Винт М6х20 | 9", app.Run("enter"));

            var lines = Revision(app, "REV-5").Lines;
            Assert.Equal(new[] { 5m, 1m, 3m }, lines.Select(l => l.Quantity));
            // Business group 0022 works without shelves, so no line carries a shelf code.
            Assert.All(lines, l => Assert.Null(l.ShelfCode));
        }

        [Fact]
        public void WithShelvesACountNeedsTheShelfAndATrackedItemANewSerial()
        {
            using var app = new AppSession();
            Start(app, "0011", "maria", "4321", "артикул");
            app.Run("tap " + Row(app, "РВ-0011-1"));

            var item = app.Run("scan ^3800000100042");
            Assert.DoesNotContain("Налично/Свободно", item);
            Assert.DoesNotContain("Брой :", item);
            // With shelves, marking is refused until a shelf has been scanned.
            Assert.Contains("Не сте потвърдили рафт!", app.Run("tap " + app.Item("button [Маркирай]").Number));
            app.Run("ok");
            app.Run("scan ^#R-03");
            // A serial-tracked item asks for a serial number after the shelf, and each serial
            // counts 1.
            Assert.Contains("== Сканиране на сериен номер ==", app.RunAwaitingPage("tap " + app.Item("button [Маркирай]").Number));
            Assert.Contains("row: REV-003 | Винтоверт 750W | 1", app.Run("type " + app.Item("entry").Number + " SN-1"));

            app.Run("scan ^3800000100042");
            app.Run("scan ^#R-03");
            app.RunAwaitingPage("tap " + app.Item("button [Маркирай]").Number);
            // A serial already counted in the same revision is refused.
            Assert.Contains("Сериен номер SN-1 вече е преброен в ревизия РВ-0011-1.", app.Run("type " + app.Item("entry").Number + " SN-1"));
            var counted = Revision(app, "REV-1").Lines.Single(l => l.ItemId == "REV-003");
            Assert.Equal(("#R-03", 1m, "SN-1"), (counted.ShelfCode, counted.Quantity, counted.SerialNo));
        }

        [Fact]
        public void ClosingAsksFirstAndIsRefusedOnceClosedElsewhere()
        {
            using var app = new AppSession();
            Start(app, "0011", "ivan", "1234", "артикул");
            app.Run("tap " + Row(app, "РВ-0011-1"));

            app.Run("tap " + app.Item("toolbar [Приключи]").Number);
            // Cancelling the confirmation keeps the revision open.
            Assert.Contains("== РВ-0011-1 ==", app.Run("cancel"));
            Assert.False(Revision(app, "REV-1").Closed);

            // Another user closes the revision straight through the service, so the app's own
            // close is then refused.
            new RevisionService(AWMSData.GetApiURL()).CloseRevisionCheck(new CloseRevisionCheckRequestModel
            {
                BusinessGroup_Id = "0011",
                User_Id = "maria",
                RevisionId = "REV-1"
            }).Wait();
            app.Run("tap " + app.Item("toolbar [Приключи]").Number);
            Assert.Contains("Ревизия РВ-0011-1 е приключена или не съществува.", app.Run("ok"));
        }
    }
}

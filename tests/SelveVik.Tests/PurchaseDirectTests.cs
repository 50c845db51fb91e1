/*
 * Exercises direct purchase: finding a document in a paged list, putting line quantities into each
 * client's packages, choosing a country of origin for some packages, creating packages, and ending
 * a document with or without difference lines. Open, Row and Held are imported statically from
 * PackageTests, so the login and menu path is shared, just with a different caption. No, Tap and
 * Plain come from the OutgoingDocumentTests import. Each test checks both the returned screen text
 * and the server stub's store: documents, distributions, packages, print jobs and item barcodes.
 */
using System;
using System.Linq;
using SelveVik.Stubs.Server;
using SelveVik.Tests.Harness;
using Xunit;
using static SelveVik.Tests.OutgoingDocumentTests;
using static SelveVik.Tests.PackageTests;

namespace SelveVik.Tests
{
    /// <summary>
    /// The add-on's direct purchase, opened from the main menu's "Други" tab. Seed: ДП-7001 with
    /// PUR-VAZA (5: KP-301 needs 3, the foreign KP-302 2), PUR-KILIM (2 for KP-301) and PUR-LAMPA
    /// (3, no clients); ДП-7002 all marked; packages @380771 (KP-301) and @380772 (KP-302).
    /// </summary>
    public class PurchaseDirectTests
    {
        /// <summary>
        /// Looks a document up by its Id; Single fails the test when the id is missing or appears
        /// twice.
        /// </summary>
        private static DocumentData Document(AppSession app, string id) => app.Server.Store.Documents.Single(d => d.Id == id);

        /// <summary>Opens the document from the purchase list and, if given, one of its lines.</summary>
        private static string OpenDocument(AppSession app, string documentNo, string item = null)
        {
            // Reuses the packages menu navigation with the direct-purchase caption, then taps the
            // document row and, if given, an item row, each found by its text.
            Open(app, "Директна покупка");
            var lines = app.Run("tap " + Row(app, documentNo));
            return item == null ? lines : app.Run("tap " + Row(app, item));
        }

        /// <summary>Types "quantity^package" into the item page's quantity entry.</summary>
        private static string Put(AppSession app, string quantityAndPackage) => app.Run("type " + app.Item("entry = \"1\"").Number + " " + quantityAndPackage);

        [Fact]
        public void ADocumentIsPagedFoundAndOpened()
        {
            using var app = new AppSession();
            // Ten more documents of the same group, type and direction are added; the {i:00}
            // format pads the number, so i=1 gives ДП-9001 and i=10 gives ДП-9010.
            for (int i = 1; i <= 10; i++)
            {
                app.Server.Store.Documents.Add(new DocumentData { Id = "PUR-X" + i, DocumentId = "PUR-X" + i, DocumentNo = $"ДП-90{i:00}", DocumentType = 21, Direction = 2, BusinessGroup_Id = "0011", DocumentDate = new DateTime(2026, 3, 10), ContragentName = "Доставчик " + i });
            }
            var list = Open(app, "Директна покупка");
            Assert.Contains("row: Вносител Марица ООД | ДП-7001 / 07.03.2026", list);
            Assert.DoesNotContain("ДОС-4001", list);
            var documents = app.Server.Store.Documents;
            // With Documents set to null, loading the next page fails; the failure must show as an
            // error alert, and the list is restored before scrolling again.
            app.Server.Store.Documents = null;
            Assert.Contains("alert \"Грешка\"", app.Run("scroll " + No(list, "list")));
            app.Run("ok");
            app.Server.Store.Documents = documents;
            app.Run("scroll " + No(list, "list") + " up");
            app.Run("scroll " + No(list, "list"));
            // After one scroll up and two scrolls down, the last of the added documents, ДП-9010,
            // appears.
            Assert.Contains("ДП-9010", app.Run("scroll " + No(list, "list")));

            // Scanning a document number opens that document straight from the list.
            var lines = app.Run("scan ^ДП-7001");
            Assert.Contains("== ДП-7001 ==", lines);
            Assert.Contains("row: PUR-VAZA | Ваза порцеланова | Док.: 5 | Мар.: 0", lines);
        }

        [Fact]
        public void ALineOpensTheClientsDistributionOrElseTheCoreItemPage()
        {
            using var app = new AppSession();
            OpenDocument(app, "ДП-7001");
            // Item 1 is the search; a lower-case part of the name finds PUR-VAZA and offers it in
            // a sheet.
            Assert.Contains("sheet \"Избери артикул\": 1 PUR-VAZA  [", app.Run("type 1 ваза"));
            var item = app.Run("choose 1");
            Assert.Contains("== PUR-VAZA ==", item);
            // A line with clients opens the per-client page; its rows, 3 and 2, add up to the
            // line's document quantity of 5.
            Assert.Contains("row: KP-301 | 3 | 0", item);
            Assert.Contains("row: KP-302 | 2 | 0", item);

            app.Run("back");
            // PUR-LAMPA has no clients, so it opens the general item page, which starts with no
            // shelf marked.
            var core = app.Run("tap " + Row(app, "PUR-LAMPA"));
            Assert.Contains("== Артикул ==", core);
            Assert.Contains("label Не сте маркирали рафт", core);
        }

        [Fact]
        public void QuantitiesGoIntoTheClientsPackagesUntilTheLineIsComplete()
        {
            using var app = new AppSession();
            OpenDocument(app, "ДП-7001", "PUR-VAZA");
            var item = app.Run("scan ^@380771");
            Assert.Contains("label Маркирани:\nlabel 1 бр", Plain(item));
            // Scanning the client's package puts one piece into it, taking KP-301 from 0 to 1 of
            // the 3 it needs.
            Assert.Contains("row: KP-301 | 3 | 1", item);

            app.Run("back");
            app.Run("tap " + Row(app, "PUR-KILIM"));
            // Put joins quantity and box with ^, here 2 into @380771; that fills PUR-KILIM's 2, so
            // the app returns to the lines page and the line is no longer listed.
            var lines = Put(app, "2^@380771");
            Assert.Contains("== ДП-7001 ==", lines);
            Assert.DoesNotContain("PUR-KILIM", lines);
            Assert.Equal(1, Held(app, "@380771", "PUR-VAZA"));
            Assert.Equal(2, Held(app, "@380771", "PUR-KILIM"));
            Assert.Equal(new[] { 1, 2 }, Document(app, "PUR-D1").Lines.Take(2).Select(l => l.Quantity));
            // The two document lines now hold 1 and 2, and PUR-R1 still needs 2 of PUR-VAZA (3
            // minus 1) and 0 of PUR-KILIM.
            Assert.Equal(new[] { 2m, 0m }, app.Server.Store.Distributions.Where(d => d.ReceiverId == "PUR-R1").Select(d => d.NeededQuantity));
        }

        [Fact]
        public void AForeignClientsPackageAsksForTheCountryOfOrigin()
        {
            using var app = new AppSession();
            OpenDocument(app, "ДП-7001", "PUR-VAZA");
            // For KP-302's package the scan opens a country page, with CN filled in, instead of
            // putting a piece.
            var countries = app.RunAwaitingPage("scan ^@380772");
            Assert.Contains("== Избор на държава ==", countries);
            Assert.Contains("= \"CN\"", countries);
            Assert.Contains("row: Китай (CN)", countries);
            app.Run("wait 1100");
            // Leaving the country page with back puts nothing, so KP-302 stays at 0.
            Assert.Contains("row: KP-302 | 2 | 0", app.Run("back"));

            app.RunAwaitingPage("scan ^@380772");
            Assert.Contains("row: Германия", app.Run("type 1 Гер"));
            Assert.Contains("row: KP-302 | 2 | 1", app.Run("tap " + Row(app, "Германия")));
            app.RunAwaitingPage("scan ^@380772");
            // A country can be picked from a filtered row or typed as a code; each choice puts one
            // piece, so two choices bring KP-302 to 2 of 2.
            Assert.Contains("row: KP-302 | 2 | 2", app.Run("type 1 DE"));

            Assert.Equal(2, Held(app, "@380772", "PUR-VAZA"));
            Assert.Equal("DE", app.Server.Store.Distributions.Single(d => d.Id == "PUR-DS2").CountryOfOrigin);
            // The last country chosen, DE, is stored both on the distribution and on the purchase
            // item.
            Assert.Equal("DE", app.Server.Store.PurchaseItems.Single(i => i.ItemId == "PUR-VAZA").CountryOfOrigin);
        }

        [Fact]
        public void APackageOfAnotherClientAnItemOrTooMuchIsRefused()
        {
            using var app = new AppSession();
            OpenDocument(app, "ДП-7001", "PUR-VAZA");
            Assert.Contains("Пакетът не е намерен или е за друг контрагент.!", app.Run("scan ^@100003"));
            app.Run("ok");
            // An item barcode is refused where a package scan is expected.
            Assert.Contains("Моля, сканирайте пакет!", app.Run("scan ^3807700000011"));
            app.Run("ok");
            // 4 is more than the 3 KP-301 needs and is refused; neither the package nor the
            // document line gets anything.
            Assert.Contains("Количеството за KP-301 - Дом Декор ООД е събрано!", Put(app, "4^@380771"));
            app.Run("ok");
            Assert.Equal(0, Held(app, "@380771", "PUR-VAZA"));
            Assert.Equal(0, Document(app, "PUR-D1").Lines[0].Quantity);
        }

        [Fact]
        public void PackagesAreCreatedForTheChosenClient()
        {
            using var app = new AppSession();
            OpenDocument(app, "ДП-7001");
            var clients = Tap(app, "[Клиенти]");
            Assert.Contains("row: Дом Декор ООД | 2 | 5 | 22.5", clients);
            Assert.Contains("row: Casa Bella S.r.l. | 1 | 2 | 3", clients);

            app.Run("tap " + Row(app, "Casa Bella"));
            var create = app.Run("tap " + app.Item("button [Create packages]").Number);
            Assert.Contains("Създаване на пакет за: KP-302 - Casa Bella S.r.l.", create);
            // Entries 3, 6 and 9 take the length, width and height, and entry 12 takes the count;
            // the confirmation quotes the three dimensions back.
            app.Run("set 3 40");
            app.Run("set 6 30");
            app.Run("set 9 20");
            Assert.Contains("с дължина: 40 см., ширина: 30 см. и височина: 20 см.?", app.Run("type 12 2"));
            app.Run("type 12 2");
            // The count is typed three times, each time answering the next step, and the third
            // screen must not contain "(under)".
            Assert.DoesNotContain("(under)", app.Run("type 12 2"));
            Assert.Contains("Successfully create box (count: 2). @380773, @380774.", app.Run("ok"));
            Assert.Contains("== Clients ==", app.Run("ok"));

            var created = app.Server.Store.Packages.Where(p => p.BoxNo == "@380773" || p.BoxNo == "@380774").ToList();
            Assert.Equal(2, created.Count);
            // Both new packages belong to PUR-R2, the receiver behind the tapped Casa Bella row,
            // and have the dimensions typed.
            Assert.All(created, p => Assert.Equal(("PUR-R2", 40m, 30m, 20m), (p.ReceiverId, p.Length, p.Width, p.Height)));
        }

        [Fact]
        public void OneToFortyPackagesAtATime()
        {
            using var app = new AppSession();
            OpenDocument(app, "ДП-7001", "PUR-KILIM");
            Assert.Contains("Създаване на пакет за: KP-301 - Дом Декор ООД", app.Run("tap " + app.Item("button [Create packages]").Number));
            app.Run("set 3 40");
            app.Run("set 6 30");
            app.Run("set 9 20");
            Assert.Contains("Въведете между 1 и 40 пакета.", app.Run("type 12 41"));
            app.Run("ok");
            Assert.Contains("Въведете между 1 и 40 пакета.", app.Run("type 12 0"));
            app.Run("ok");
            // Counts outside 1 to 40 are refused, 41 and 0 alike, and the store keeps its 7
            // packages.
            Assert.Equal(7, app.Server.Store.Packages.Count);
        }

        [Fact]
        public void EndingWalksTheDifferenceLinesAndClosesTheDocument()
        {
            using var app = new AppSession();
            OpenDocument(app, "ДП-7001");
            // No finds the item number of the end-with-differences button on the current screen.
            var end = app.RunAwaitingPage("tap " + No(app.Run("show"), "[Приключи с разлики]"));
            Assert.Contains("В документ ДП-7001 има : 3 реда с разлики.", end);
            Assert.Contains("row: PUR-VAZA | 5 | 0 | 5", end);
            // Each Ненамерен settles the current difference line and moves to the next: 3 lines
            // become 2, then PUR-LAMPA, then the last one.
            Assert.Contains("В документ ДП-7001 има : 2 реда с разлики.", app.Run("tap " + app.Item("button [Ненамерен]").Number));
            Assert.Contains("row: PUR-LAMPA", app.Run("tap " + app.Item("button [Ненамерен]").Number));
            app.Run("tap " + app.Item("button [Ненамерен]").Number);

            Assert.Contains("Сигурни ли сте, че искате да приключите проверката на документ: ДП-7001!", app.Run("tap " + app.Item("button [Приключи]").Number));
            var list = app.Run("ok");
            Assert.Contains("== Директна покупка ==", list);
            Assert.DoesNotContain("ДП-7001", AppSession.Page(list));
            Assert.Contains("Успешно приключен документ ДП-7001!", app.Screen.Toasts);
            Assert.True(Document(app, "PUR-D1").Closed);
            // Every saved choice has option 1 and Missing set.
            Assert.All(app.Server.Store.PurchaseChoices, c => Assert.Equal(((byte?)1, true), (c.Option, c.Missing)));
        }

        [Fact]
        public void ABarcodeAddedOrMissingSendsBackToTheLinesAndIsNoLongerPending()
        {
            using var app = new AppSession();
            OpenDocument(app, "ДП-7001");
            app.RunAwaitingPage("tap " + No(app.Run("show"), "[Приключи с разлики]"));
            app.Run("tap " + app.Item("button [Добави баркод]").Number);
            // The barcode is answered at the prompt, the app returns to the lines page, and the
            // barcode is stored on PUR-VAZA.
            Assert.Contains("== ДП-7001 ==", app.RunAwaitingPage("answer 3807700000099"));
            Assert.Contains("3807700000099", app.Server.Store.Items.Single(i => i.Id == "PUR-VAZA").Barcodes);

            var end = app.RunAwaitingPage("tap " + No(app.Run("show"), "[Приключи с разлики]"));
            Assert.Contains("В документ ДП-7001 има : 2 реда с разлики.", end);
            Assert.Contains("row: PUR-KILIM", end);
            Assert.Contains("== ДП-7001 ==", app.RunAwaitingPage("tap " + app.Item("button [Липсва баркод]").Number));
            Assert.Contains("В документ ДП-7001 има : 1 ред с разлики.", app.RunAwaitingPage("tap " + No(app.Run("show"), "[Приключи с разлики]")));
            // Adding a barcode and choosing a missing barcode each take a line out of the
            // differences, 3 to 2 to 1; the choices are stored with options 0 and 2 in that order.
            Assert.Equal(new byte?[] { 0, 2 }, app.Server.Store.PurchaseChoices.Select(c => c.Option));
        }

        [Fact]
        public void WithoutPendingLinesTheEndIsConfirmedOnTheLinesPage()
        {
            using var app = new AppSession();
            var lines = OpenDocument(app, "ДП-7002");
            // In ДП-7002 every line is marked, so ending is offered right on the lines page.
            Assert.Contains("Всички редове в документа са маркирани.", lines);
            Assert.Contains("Сигурни ли сте, че искате да приключите", Tap(app, "[Приключи]"));
            Assert.DoesNotContain("ДП-7002", AppSession.Page(app.Run("ok")));
            Assert.True(Document(app, "PUR-D2").Closed);
        }

        [Fact]
        public void ItemLabelsArePrintedAndABarcodeAddedFromTheItemPage()
        {
            using var app = new AppSession();
            OpenDocument(app, "ДП-7001", "PUR-KILIM");
            Assert.Contains("Сигурни ли сте, че искате да принтирате етикет?", Tap(app, "[Принтиране на етикет]"));
            Assert.Contains("== Печат на етикет ==", app.RunAwaitingPage("ok"));
            Assert.Contains("Успешно принтирахте етикет!", app.Run("type 2 3"));
            // After confirming, the print page takes the label count in entry 2, and a print job
            // for 3 labels on printer 1 is recorded.
            Assert.Contains(app.Server.Store.PrintJobs, j => j.ItemId == "PUR-KILIM" && j.Quantity == 3 && j.PrinterNo == 1);

            Tap(app, "[Добавяне на баркод]");
            // The barcode is answered with a leading ^ and then appears among PUR-KILIM's
            // barcodes.
            Assert.Contains("Успешно добавихте баркод с № 3807799999999 към артикул PUR-KILIM .", app.Run("answer ^3807799999999"));
            Assert.Contains("3807799999999", app.Server.Store.Items.Single(i => i.Id == "PUR-KILIM").Barcodes);
        }
    }
}

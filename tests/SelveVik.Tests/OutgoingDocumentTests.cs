using System;
using System.Linq;
using System.Text.RegularExpressions;
using SelveVik.Stubs.Server;
using SelveVik.Tests.Harness;
using Xunit;

namespace SelveVik.Tests
{
    /// <summary>
    /// The "Изписване" tab: the document list, picking a document on its item pages, collection
    /// into a cart, serial numbers, printing, barcodes and shelf movements.
    /// </summary>
    public class OutgoingDocumentTests
    {
        /// <summary>
        /// The number of the toolbar item, or else of the first row or control on the screen, that
        /// shows the text.
        /// </summary>
        internal static string No(string screen, string text)
        {
            var toolbar = Regex.Match(screen, @"(t\d+) \[" + Regex.Escape(text.Trim('[', ']')));
            return toolbar.Success ? toolbar.Groups[1].Value : screen.Split('\n').Select(l => l.Trim()).First(l => l.Contains(text)).Split(' ')[0];
        }

        /// <summary>
        /// The screen without the numbers in front of its items.
        /// </summary>
        internal static string Plain(string screen) => Regex.Replace(screen, @"(?m)^ *t?\d+ ", "");

        internal static string Tap(AppSession app, string text) => app.Run("tap " + No(app.Run("show"), text));

        private static DocumentLineData Line(AppSession app, string id) =>
            app.Server.Store.Documents.SelectMany(d => d.Lines).First(l => l.Id == id);

        private static decimal Stock(AppSession app, string itemId, string shelfId) =>
            app.Server.Store.Stock.First(x => x.ItemId == itemId && x.ShelfId == shelfId).Quantity;

        /// <summary>
        /// Opens a document of the list and one of its lines, and confirms the line's shelf.
        /// </summary>
        private static string OpenLine(AppSession app, string document, string item, string shelf)
        {
            Tap(app, document);
            Tap(app, item);
            app.Run("scan ^" + shelf);
            return app.Run("wait 600");
        }

        [Fact]
        public void TheListShowsTabsWithCountsPagesOnScrollAndOpensASingleHit()
        {
            using var app = new AppSession();
            for (int i = 1; i <= 10; i++)
            {
                app.Server.Store.Documents.Add(new DocumentData { Id = "P" + i, DocumentId = "P" + i, DocumentNo = $"ПР-9{i:00}", DocumentType = 1, Direction = 1, BusinessGroup_Id = "0011", DocumentDate = new DateTime(2026, 3, 10), ContragentName = "Клиент " + i });
            }
            var list = app.LogInBehindLicence("0011", "ivan", "1234");
            Assert.Contains("button [Продажби]\nlabel 12\nbutton [Събиране]\nlabel 1\nbutton [Трансфери]\nlabel 1", Plain(list));
            Assert.Contains("(2 more: scroll", list);
            Assert.Contains("Клиент 8", app.Run("scroll " + No(list, "list")));

            Assert.Contains("ПРХ-2001 / 03.03.2026", Tap(app, "[Трансфери]"));
            Assert.DoesNotContain("Техномаркет", app.Run("show"));
            Tap(app, "[Продажби]");
            var lines = app.Run("type 1 1002");
            Assert.Contains("== ПР-1002-Офис Плюс ЕООД ==", lines);
            Assert.Contains("D-MOUSE | Мишка безжична | Док.: 1 | Мар.: 0", lines);

            app.Run("back");
            Assert.Contains("Не е намерен документ по търсения критерий :  ПР-777", app.Run("scan ^ПР-777"));
        }

        [Fact]
        public void PickingMarksTheShelfQuantityAndFinishingClosesTheDocument()
        {
            using var app = new AppSession();
            app.LogInBehindLicence("0011", "ivan", "1234");
            Tap(app, "ПР-1002");
            var item = app.Run("scan ^#A-01-02");
            Assert.Contains("label D-MOUSE", item);
            Assert.Contains("label #A-01-02\nlabel Стелаж A, ниво 2\nlabel Наличност рафт :\nlabel 10 бр", Plain(item));
            app.Run("scan ^#A-01-02");
            app.Run("wait 600");

            var lines = app.Run("enter");
            Assert.Contains("Всички редове в документа са маркирани.", lines);
            Assert.Contains("t4 [Приключи]", lines);
            Assert.Equal(1, Line(app, "DL-S2-1").Quantity);
            Assert.Equal(9, Stock(app, "D-MOUSE", "DS-A2"));

            Assert.Contains("Сигурни ли сте, че искате да приключите документ ПР-1002?", app.Run("tap t4"));
            var list = app.Run("ok");
            Assert.Contains("== Изписване ==", list);
            Assert.DoesNotContain("ПР-1002", AppSession.Page(list));
            Assert.True(app.Server.Store.Documents.First(d => d.Id == "DOC-S2").Closed);
        }

        [Fact]
        public void CollectionGoesIntoTheCartWhichCanBeChangedOrGivenUp()
        {
            using var app = new AppSession();
            app.Screen.MaxWait = TimeSpan.FromSeconds(3);
            app.LogInBehindLicence("0011", "ivan", "1234");
            Tap(app, "[Събиране]");
            Assert.Contains("Сканирай баркод на количка:", Tap(app, "СБ-3001"));
            var lines = app.Run("type 2 #K-01");
            Assert.Contains("Събирате в количка: #K-01", lines);

            Tap(app, "D-HDMI");
            app.Run("scan ^#A-01-01");
            app.Run("wait 600");
            Assert.Contains("label D-MOUSE", app.Run("type " + app.Item("entry").Number + " 4"));
            Assert.Equal(4, Line(app, "DL-C1-1").CollectedQuantity);
            Assert.Equal(0, Line(app, "DL-C1-1").Quantity);
            Assert.Equal(4, Stock(app, "D-HDMI", "DC-1"));

            app.Run("back");
            Tap(app, "[Смени количка]");
            Assert.Contains("Събирате в количка: #K-02", app.Run("type 2 #K-02"));

            var menu = Tap(app, "[Премахни предварително събиране]");
            Assert.Contains("== Изписване ==", menu);
            Assert.DoesNotContain("[Събиране]", menu);
            Assert.Equal(0, Line(app, "DL-C1-1").CollectedQuantity);
            Assert.Equal(20, Stock(app, "D-HDMI", "DS-A1"));
            Assert.Equal(0, Stock(app, "D-HDMI", "DC-1"));
        }

        [Fact]
        public void ASerialNumberScannedIsMarkedAndADeletedOneIsGone()
        {
            using var app = new AppSession();
            app.Screen.MaxWait = TimeSpan.FromSeconds(3);
            app.LogInBehindLicence("0011", "ivan", "1234");
            var item = OpenLine(app, "ПР-1001", "D-LAPTOP", "#A-01-01");
            Assert.Contains("0 от 2 бр", app.Run("tap " + app.Item("button [Серийни номера]").Number));

            Assert.Contains("label 1 бр\nbutton [Серийни номера]", Plain(app.Run("scan ^LT-0002")));
            Assert.Equal(0, app.Server.Store.Serials.First(x => x.SerialNo == "LT-0002").Direction);

            var serials = app.Run("tap " + app.Item("button [Серийни номера]").Number);
            Assert.Contains("1 от 2 бр", serials);
            Assert.Contains("LT-0002 |", serials);
            var delete = Regex.Match(serials, @"(\d+) imagebutton").Groups[1];
            Assert.Contains("Сигурни ли сте, че желаете да изтриете серийния номер?", app.Run("tap " + delete));
            app.Run("tap " + delete);
            Assert.DoesNotContain("(under)", app.Run("tap " + delete));
            serials = app.Run("ok");
            Assert.Contains("0 от 2 бр", serials);
            Assert.Contains("list (empty)", serials);
            Assert.Empty(app.Server.Store.DocumentSerials);
            Assert.Equal(1, app.Server.Store.Serials.First(x => x.SerialNo == "LT-0002").Direction);
            Assert.Equal(0, Line(app, "DL-S1-3").Quantity);
        }

        [Fact]
        public void PrintingANewBarcodeAndShelfMovements()
        {
            using var app = new AppSession();
            app.Screen.MaxWait = TimeSpan.FromSeconds(3);
            app.LogInBehindLicence("0011", "ivan", "1234");
            Tap(app, "ПР-1001");
            Assert.Contains("Сигурни ли сте, че желаете да принтирате документ ПР-1001?", app.Run("tap t1"));
            Assert.Contains("toast: Успешно принтирахте документ ПР-1001!", app.Run("ok"));

            Tap(app, "D-HDMI");
            Tap(app, "[Принтиране на етикет]");
            Assert.Contains("Моля, въведете брой етикети:", app.Run("ok"));
            Assert.Contains("toast: Успешно принтирахте етикет!", app.Run("type 2 3"));
            Assert.Equal(new[] { ("DOC-S1", 1m), ("D-HDMI", 3m) }, app.Server.Store.PrintJobs.Select(j => (j.DocumentId ?? j.ItemId, j.Quantity)));

            Tap(app, "[Добавяне на баркод]");
            Assert.Contains("toast: Успешно добавихте баркод с № 4006381333931 към артикул D-HDMI", app.Run("type 2 4006381333931"));
            Assert.Contains("4006381333931", app.Server.Store.Items.First(i => i.Id == "D-HDMI").Barcodes);

            var movements = Tap(app, "[Движение по рафт]");
            Assert.Contains("#A-01-02 | 5 | 02/24/2026 14:40", movements);
            Assert.Contains("#A-01-01 | 25 | 02/20/2026 09:15", movements);

            app.Run("back");
            app.Run("back");
            Assert.Contains("== Артикул ==\n", app.Run("type 1 4006381333931"));
        }

        [Fact]
        public void AfterAPageOnTopClosesTheShelfFocusesTheQuantityAndEnterMarks()
        {
            using var app = new AppSession();
            app.LogInBehindLicence("0011", "ivan", "1234");
            Tap(app, "ПР-1001");
            Tap(app, "D-HDMI");
            Tap(app, "[Движение по рафт]");
            app.Run("back");
            app.Run("scan ^#A-01-01");
            Assert.Contains("(focus)", app.Run("wait 600"));
            app.Run("enter");
            Assert.Equal(1, Line(app, "DL-S1-1").Quantity);
        }

        [Fact]
        public void WhenThePicturesCannotBeFetchedTheLinesLoadWithoutThem()
        {
            using var app = new AppSession();
            app.LogInBehindLicence("0011", "ivan", "1234");
            app.Server.Store.Pictures = null;
            var lines = Tap(app, "ПР-1001");
            Assert.Contains("row: D-HDMI | Кабел HDMI 2 м | Док.: 3 | Мар.: 0", lines);
            Assert.Null(app.Screen.Dialog);
        }

        [Fact]
        public void AQuantityTypedBeforeAScannedCodeIsMarked()
        {
            using var app = new AppSession();
            app.LogInBehindLicence("0011", "ivan", "1234");
            OpenLine(app, "ПР-1001", "D-HDMI", "#A-01-01");

            var item = app.Run("type " + app.Item("entry").Number + " 2^3800100000017");
            Assert.Contains("Маркирани\nlabel 2 бр", Plain(item));
            Assert.Equal(2, Line(app, "DL-S1-1").Quantity);
            Assert.Equal(18, Stock(app, "D-HDMI", "DS-A1"));
        }

        [Fact]
        public void NothingIsMarkedFromAWrongShelfOrOneUnderRevision()
        {
            using var app = new AppSession();
            app.LogInBehindLicence("0011", "ivan", "1234");
            Tap(app, "ПР-1001");
            Tap(app, "D-HDMI");
            Assert.Contains("Кодът на сканираният рафт #A-01-02 се различава от избрания рафт #A-01-01", app.Run("scan ^#A-01-02"));
            app.Run("ok");
            Assert.Contains("Не сте потвърдили рафт, от който ще свалите артикула!", app.Run("tap " + app.Item("button [Маркирай]").Number));
            app.Run("ok");

            Tap(app, "[Всички]");
            Assert.Contains("Избраният рафт присъства в ревизия и не може да бъде избран.", Tap(app, "#B-02-01"));
            app.Run("ok");
            Assert.Contains("label #A-01-02\nlabel Стелаж A, ниво 2", Plain(Tap(app, "#A-01-02")));
            Assert.Equal(0, Line(app, "DL-S1-1").Quantity);
        }

        [Fact]
        public void AnotherItemsBarcodeOrTheArrowsSwitchTheItem()
        {
            using var app = new AppSession();
            app.LogInBehindLicence("0011", "ivan", "1234");
            Tap(app, "ПР-1001");
            var item = Tap(app, "D-HDMI");
            Assert.Contains("label 1/3", item);

            item = app.Run("scan ^3800200000014");
            Assert.Contains("label D-MOUSE", item);
            item = app.Run("tap " + (int.Parse(No(item, "label 2/3")) + 1));
            Assert.Contains("label D-LAPTOP", item);
            Assert.Contains("label 3/3", item);
            Assert.Equal(0, Line(app, "DL-S1-2").Quantity);
        }

        [Fact]
        public void WithoutShelvesTheItemPageClosesWhenTheItemIsDone()
        {
            using var app = new AppSession();
            app.LogInBehindLicence("0022", "petar", "1111");
            Tap(app, "ПР-5001");
            var item = Tap(app, "D-HDMI");
            Assert.DoesNotContain("Рафт", item);

            var lines = app.Run("type " + app.Item("entry").Number + " 2");
            Assert.Contains("== ПР-5001-Книжарница Виа ==", lines);
            Assert.DoesNotContain("D-HDMI", lines);
            Assert.Equal(13, app.Server.Store.Stock.First(x => x.BusinessGroup_Id == "0022" && x.ItemId == "D-HDMI").Quantity);
        }

        [Fact]
        public void OnlyACartCodeIsTakenForCollection()
        {
            using var app = new AppSession();
            app.Screen.MaxWait = TimeSpan.FromSeconds(3);
            app.LogInBehindLicence("0011", "ivan", "1234");
            Tap(app, "[Събиране]");
            Tap(app, "СБ-3001");
            Assert.Contains("Сканирайте баркод на количка!", app.Run("type 2 K-01"));
            app.Run("ok");
            Assert.Contains("#A-01-01 е рафт, а не количка.", app.Run("type 2 #A-01-01"));
            app.Run("ok");
            Assert.Contains("Няма количка с код #K-99.", app.Run("type 2 #K-99"));
        }
    }
}

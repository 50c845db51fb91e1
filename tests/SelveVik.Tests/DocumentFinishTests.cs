using System.Linq;
using System.Text.RegularExpressions;
using SelveVik.Tests.Harness;
using Xunit;
using static SelveVik.Tests.OutgoingDocumentTests;

namespace SelveVik.Tests
{
    /// <summary>
    /// The reference of a document, detailed packages while picking, and finishing a document with
    /// the data of the boxes it was packed in.
    /// </summary>
    public class DocumentFinishTests
    {
        private static string Focused(string screen) => Regex.Match(screen, @"(\d+) entry = ""[^""]*"" \(focus\)").Groups[1].Value;

        /// <summary>
        /// Logs maria (box data) in and finishes ПР-1002 with differences, which asks for its boxes.
        /// </summary>
        private static string OpenBoxData(AppSession app)
        {
            app.LogInBehindLicence("0011", "maria", "4321");
            Tap(app, "ПР-1002");
            return Tap(app, "[Приключи с разлики]");
        }

        [Fact]
        public void TheReferenceListsDifferencesAndAllLinesAndOpensTheItem()
        {
            using var app = new AppSession();
            app.Server.Store.Documents.First(d => d.Id == "DOC-S1").Lines[0].Quantity = 3;
            app.LogInBehindLicence("0011", "ivan", "1234");
            Tap(app, "ПР-1001");

            var differences = app.Run("tap t2");
            Assert.Contains("== Справка - ПР-1001 > Разлики ==", differences);
            Assert.Contains("D-MOUSE | 2 | 0 | 2", differences);
            Assert.DoesNotContain("D-HDMI", differences);
            var all = app.Run("tab 2");
            Assert.Contains("D-HDMI | 3 | 3 | 0", all);
            Assert.Contains("label Документ\nlabel 3 бр\nlabel Маркирани\nlabel 3 бр", Plain(Tap(app, "D-HDMI")));

            for (int i = 0; i < 3; i++)
            {
                app.Run("wait 1100");
                app.Run("back");
            }
            app.Run("tab 2");
            Tap(app, "ДОС-4001");
            app.Run("tap t2");
            app.Run("tab 2");
            Assert.Contains("label D-HDMI\nlabel Кабел HDMI 2 м\nlabel производител: Еластик\nlabel Не сте маркирали рафт", Plain(Tap(app, "D-HDMI")));
        }

        [Fact]
        public void APackageIsOpenWhilePickingUntilItIsFinished()
        {
            using var app = new AppSession();
            app.LogInBehindLicence("0011", "ivan", "1234");
            Tap(app, "ПР-1001");
            Assert.Contains("Няма активен пакет.Създайте нов пакет, за да продължите.", app.Run("tap t3"));
            Assert.Contains("label Пакет: ПР-1001/1", Tap(app, "[Създай]"));

            Assert.Contains("label Пакет: ПР-1001/1", Tap(app, "D-HDMI"));
            app.Run("scan ^#A-01-01");
            app.Run("tap " + app.Item("button [Маркирай]").Number);
            Assert.Equal(1, app.Server.Store.DocumentPackages.Single().Quantity);
            app.Run("back");

            Assert.Contains("== Пакет: ПР-1001/1 ==", app.Run("tap t3"));
            var endAndCreate = No(app.Run("show"), "[Приключи и създай нов]");
            Assert.Contains("Сигурни ли сте, че искате да приключите пакет ПР-1001/1 и да създадете нов?", app.Run("tap " + endAndCreate));
            // Taps while the question is open are dropped and leave the first tap's busy flag set.
            app.Run("tap " + endAndCreate);
            Assert.DoesNotContain("(under)", app.Run("tap " + endAndCreate));
            Assert.Contains("label Пакет: ПР-1001/2", app.Run("ok"));

            app.Run("tap t3");
            var end = No(app.Run("show"), "[Приключи]");
            app.Run("tap " + end);
            app.Run("tap " + end);
            Assert.DoesNotContain("(under)", app.Run("tap " + end));
            var lines = app.Run("ok");
            Assert.DoesNotContain("Пакет:", lines);
            Assert.Equal(new[] { "ПР-1001/1", "ПР-1001/2" }, app.Server.Store.DocumentPackages.Where(p => p.Closed).Select(p => p.Id));
            Assert.Contains("Няма активен пакет.", app.Run("tap t3"));
        }

        [Fact]
        public void FinishingWithBoxDataSavesTheBoxesAndClosesTheDocument()
        {
            using var app = new AppSession();
            Assert.Contains("label Изберете брой кашони", OpenBoxData(app));
            var box = app.Run("type " + app.Item("entry").Number + " 2");
            Assert.Contains("label Кашон: 1 / 2", box);

            // Enter on the weight goes to the next box, and on the last one to the summary.
            var weight = Focused(box);
            app.Pick("Изберете вид кашон", "Голям кашон");
            Assert.Contains("label Кашон: 2 / 2", app.Run("type " + weight + " 4,5"));
            app.Pick("Изберете вид кашон", "Палет");
            var summary = app.Run("type " + weight + " 21");
            Assert.Contains("1. Голям кашон | 40 | 40 | 60 | 4.5", summary);
            Assert.Contains("2. Палет | 15 | 80 | 120 | 21", summary);

            Assert.Contains("Документ ПР-1002 има непроверени редове.", app.Run("enter"));
            var save = app.Item("button [Приключи]").Number;
            app.Run("tap " + save);
            Assert.DoesNotContain("(under)", app.Run("tap " + save));
            var menu = app.Run("ok");
            Assert.Contains("== Изписване ==", menu);
            Assert.DoesNotContain("ПР-1002", AppSession.Page(menu));
            Assert.True(app.Server.Store.Documents.First(d => d.Id == "DOC-S2").Closed);
            Assert.Equal(new (string, decimal?)[] { ("B2", 4.5m), ("P1", 21m) }, app.Server.Store.DocumentBoxes.Select(b => (b.Id, b.Weight)));
        }

        [Fact]
        public void BoxesOfOneTypeKeepTheirOwnData()
        {
            using var app = new AppSession();
            OpenBoxData(app);
            var weight = Focused(app.Run("type " + app.Item("entry").Number + " 2"));
            app.Pick("Изберете вид кашон", "Голям кашон");
            app.Run("type " + weight + " 4,5");
            app.Pick("Изберете вид кашон", "Голям кашон");
            var summary = app.Run("type " + weight + " 7");
            Assert.Contains("1. Голям кашон | 40 | 40 | 60 | 4.5", summary);
            Assert.Contains("2. Голям кашон | 40 | 40 | 60 | 7", summary);
        }

        [Fact]
        public void GoingBackToABoxSelectsItsType()
        {
            using var app = new AppSession();
            OpenBoxData(app);
            var weight = Focused(app.Run("type " + app.Item("entry").Number + " 2"));
            app.Pick("Изберете вид кашон", "Голям кашон");
            app.Run("type " + weight + " 4,5");
            app.Pick("Изберете вид кашон", "Палет");
            var box = app.Run("tap " + app.Item("imagebutton").Number);
            Assert.Contains("label Кашон: 1 / 2", box);
            Assert.Contains("1 Малък кашон | *2 Голям кашон | 3 Палет", box);
            Assert.Contains("entry = \"60\"", box);
        }

        [Fact]
        public void ABoxCountBelowOneIsRefused()
        {
            using var app = new AppSession();
            OpenBoxData(app);
            Assert.Contains("Количеството трябва да бъде по-голямо от 0!", app.Run("type " + app.Item("entry").Number + " 0"));
            app.Run("ok");
            Assert.Contains("label Изберете брой кашони", app.Run("show"));
            Assert.Empty(app.Server.Store.DocumentBoxes);
        }
    }
}

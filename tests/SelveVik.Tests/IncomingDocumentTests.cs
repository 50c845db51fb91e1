using System;
using System.Collections.Generic;
using System.Linq;
using SelveVik.Managers.PageOperations;
using SelveVik.Models.Documents.Enums;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.Enums;
using SelveVik.Stubs.Server;
using SelveVik.Tests.Harness;
using Xamarin.Forms;
using Xunit;
using static SelveVik.Tests.OutgoingDocumentTests;

namespace SelveVik.Tests
{
    /// <summary>
    /// The "Получаване" tab: incoming documents received onto shelves, items beyond the document,
    /// serial numbers, and the receivers an incoming line is allocated to.
    /// </summary>
    public class IncomingDocumentTests
    {
        private static DocumentData Document(AppSession app, string id) => app.Server.Store.Documents.First(d => d.Id == id);

        /// <summary>
        /// Logs ivan in and opens an item of ДОС-4001 on the "Получаване" tab.
        /// </summary>
        private static void OpenItem(AppSession app, string item)
        {
            app.LogInBehindLicence("0011", "ivan", "1234");
            app.Run("tab 2");
            Tap(app, "ДОС-4001");
            Tap(app, item);
        }

        [Fact]
        public void ReceivingPutsTheItemOnTheScannedShelfAndFinishes()
        {
            using var app = new AppSession();
            app.LogInBehindLicence("0011", "ivan", "1234");
            var list = app.Run("tab 2");
            // Counts per kind: 2 purchases and 1 transfer.
            Assert.Contains("button [Покупки]\nlabel 2\nbutton [Трансфери]\nlabel 1", Plain(list));
            Assert.Contains("КИ-4101 / 06.03.2026", list);
            Assert.Contains("ПРХ-4201 / 06.03.2026", Tap(app, "[Трансфери]"));
            Tap(app, "[Покупки]");

            // Scanning a document number opens that document.
            Assert.Contains("== ДОС-4001-Доставчик Комп ООД ==", app.Run("scan ^ДОС-4001"));
            // Typed text gives a sheet of the matching items to choose from.
            Assert.Contains("sheet \"Избери артикул\": 1 D-HDMI | 2 Още артикули", app.Run("type 1 hdmi"));
            Assert.Contains("label Не сте маркирали рафт", app.Run("choose 1"));
            // A scanned shelf becomes the target shelf and is shown with its zone.
            var item = app.Run("scan ^#P-01");
            Assert.Contains("label #P-01\nlabel Зона приемане", Plain(item));

            // Typing a quantity receives it at once: 4 are marked.
            app.Run("type " + app.Item("entry").Number + " 4");
            Assert.Contains("label Маркирани\nlabel 4 бр", Plain(app.Run("show")));
            // Enter receives the quantity the field then proposes (1), so 4 + 1 = 5 on the line
            // and on the shelf.
            var lines = app.Run("enter");
            Assert.Contains("== ДОС-4001-Доставчик Комп ООД ==", lines);
            Assert.DoesNotContain("D-HDMI", lines);
            Assert.Equal(5, Document(app, "DOC-R1").Lines.First(l => l.ItemId == "D-HDMI").Quantity);
            Assert.Equal(5, app.Server.Store.Stock.First(x => x.ItemId == "D-HDMI" && x.ShelfId == "DS-R1").Quantity);

            // Lines are still unchecked, so finishing asks to finish with differences.
            Assert.Contains("Документ ДОС-4001 има непроверени редове. Сигурни ли сте, че искате да го приключите с разлики?", Tap(app, "[Приключи с разлики]"));
            Assert.DoesNotContain("ДОС-4001", AppSession.Page(app.Run("ok")));
            Assert.True(Document(app, "DOC-R1").Closed);
        }

        [Fact]
        public void AfterAReceiptTheFieldShowsTheQuantityThatIsReceivedNext()
        {
            using var app = new AppSession();
            OpenItem(app, "D-HDMI");
            app.Run("scan ^#P-01");
            app.Run("type " + app.Item("entry").Number + " 2");
            // After receiving 2, the field proposes 1 for the next receipt.
            Assert.StartsWith("= \"1\"", app.Item("entry").Text);
            app.Run("tap " + app.Item("button [Маркирай]").Number);
            // The line holds 2 + 1 = 3.
            Assert.Equal(3, Document(app, "DOC-R1").Lines.First(l => l.ItemId == "D-HDMI").Quantity);
        }

        [Fact]
        public void AfterAPageOnTopClosesAConfirmedShelfFocusesTheQuantity()
        {
            using var app = new AppSession();
            OpenItem(app, "D-HDMI");
            // A page is opened on top and closed before the shelf is scanned; the quantity still
            // gets focus.
            app.Run("tap t1");
            app.Run("back");
            app.Run("scan ^#P-01");
            Assert.Contains("entry = \"1\" (focus)", app.Run("wait 600"));
        }

        [Fact]
        public void ACartIsNoTargetShelf()
        {
            using var app = new AppSession();
            OpenItem(app, "D-HDMI");
            // A cart is refused as a target, so no shelf is set and marking is refused with
            // nothing received.
            Assert.Contains("Рафт #K-01 е количка. Не може да доставяте артикули в него.!", app.Run("scan ^#K-01"));
            app.Run("ok");
            Assert.Contains("Не сте маркирали рафт, на който ще качите артикула!", app.Run("tap " + app.Item("button [Маркирай]").Number));
            Assert.Equal(0, Document(app, "DOC-R1").Lines.First(l => l.ItemId == "D-HDMI").Quantity);
        }

        [Fact]
        public void AnItemBeyondTheDocumentIsReceivedOnALineOfItsOwn()
        {
            using var app = new AppSession();
            app.LogInBehindLicence("0011", "maria", "4321");
            app.Run("tab 2");
            Tap(app, "ДОС-4001");
            // The barcode belongs to D-TONER, which is not on the document; after OK it can still
            // be received.
            Assert.Contains("Артикул с №D-TONER не присъства в документа.", app.Run("scan ^3800500000015"));
            app.Run("ok");
            app.Run("scan ^#P-01");
            app.Run("wait 600");
            // Enter with a quantity of 0 is refused.
            Assert.Contains("Количеството трябва да е различно от 0!", app.Run("enter"));
            app.Run("ok");

            Assert.Contains("== ДОС-4001-Доставчик Комп ООД ==", app.Run("type " + app.Item("entry").Number + " 2"));
            var line = Document(app, "DOC-R1").Lines.Single(l => l.ItemId == "D-TONER");
            // The new line has a document quantity of 0 and holds the 2 received.
            Assert.Equal((0, 2), (line.DocumentQuantity, line.Quantity));
        }

        [Fact]
        public void WithFillQtyFromDocCheckEnterReceivesTheWholeLine()
        {
            using var app = new AppSession();
            app.LogInBehindLicence("0011", "maria", "4321");
            app.Run("tab 2");
            Tap(app, "[Трансфери]");
            Tap(app, "ПРХ-4201");
            Tap(app, "D-HDMI");
            app.Run("scan ^#P-01");
            app.Run("wait 600");
            // maria has FillQtyFromDocCheck, so one Enter receives the whole line (2) and the
            // document is fully marked.
            Assert.Contains("Всички редове в документа са маркирани.", app.Run("enter"));
            Assert.Equal(2, Document(app, "DOC-R3").Lines[0].Quantity);
        }

        [Fact]
        public void AReceivedSerialNumberMustBeNew()
        {
            using var app = new AppSession();
            app.Screen.MaxWait = TimeSpan.FromSeconds(3);
            OpenItem(app, "D-LAPTOP");
            app.Run("scan ^#P-01");
            Assert.Contains("0 от 1 бр", app.Run("tap " + app.Item("button [Серийни номера]").Number));
            // A serial number that already exists is refused for a receipt.
            Assert.Contains("Сериен номер LT-0001 не може да бъде маркиран за артикул D-LAPTOP.", app.Run("scan ^LT-0001"));
            app.Run("ok");

            // A new serial number is received onto DS-R1 and completes the line (1 of 1), so the
            // line leaves the list.
            Assert.DoesNotContain("D-LAPTOP", AppSession.Page(app.Run("scan ^LT-1001")));
            Assert.Equal("DS-R1", app.Server.Store.Serials.First(x => x.SerialNo == "LT-1001").ShelfId);
            Assert.Equal(1, Document(app, "DOC-R1").Lines.First(l => l.ItemId == "D-LAPTOP").Quantity);
        }

        [Fact]
        public void ReceiversOfALineAreTakenInTurnButNotWithShelves()
        {
            using (var app = new AppSession())
            {
                OpenItem(app, "D-PAPER");
                app.Run("scan ^#P-01");
                app.Run("wait 600");
                // Receivers of a line are refused when shelves are in use.
                Assert.Contains("Функциалността за предварително събиране не може да бъде използвана с рафтове!", app.Run("enter"));
            }

            // Receivers are shown without shelves, where the menu has no receiving tab: the lines
            // page of such a document is opened directly.
            using var shop = new AppSession();
            // A document of group 0022 with one line, to which every allocation is moved.
            var document = new DocumentData { Id = "R9", DocumentId = "R9", DocumentNo = "ДОС-5101", DocumentType = 3, Direction = 2, BusinessGroup_Id = "0022", ContragentName = "Доставчик Комп ООД", Lines = { new DocumentLineData { Id = "R9-1", ItemId = "D-PAPER", DocumentQuantity = 10 } } };
            shop.Server.Store.Documents.Add(document);
            shop.Server.Store.Allocations.ForEach(a => a.LineId = "R9-1");
            shop.LogInBehindLicence("0022", "petar", "1111");
            shop.Screen.Ui.Invoke(() => Application.Current.MainPage.Navigation.PushAsync(CreatePage.CreateContentPage(40130, DocumentForCheckTypes.Purchase, DocumentForCheckSendReceiveTypes.Receive, null,
                new Document { Id = "R9", DocumentId = "R9", DocumentNo = "ДОС-5101", DocumentType = 3, BusinessGroup_Id = "0022", CombinedNo = "0", ContragentName = "Доставчик Комп ООД" })));

            var item = Plain(Tap(shop, "D-PAPER"));
            // The first receiver needs 6 in turn.
            Assert.Contains("label Получател: Офис Плюс ЕООД\nlabel Документ\nlabel 6 бр", item);
            Assert.Contains("label 1/2", item);
            item = Plain(shop.Run("type " + shop.Item("entry").Number + " 2"));
            // Collecting 2 leaves 6 - 2 = 4 needed, and the allocation stores both numbers.
            Assert.Contains("label Събрани\nlabel 2 бр\nlabel Необходими\nlabel 4 бр", item);
            Assert.Equal((4, 2), (shop.Server.Store.Allocations[0].NeededQuantity, shop.Server.Store.Allocations[0].CollectedQuantity));

            // The control right after the 1/2 label moves on to the next receiver.
            item = shop.Run("tap " + (int.Parse(No(shop.Run("show"), "label 1/2")) + 1));
            Assert.Contains("label Получател: Техномаркет ООД", item);
            Assert.Contains("label 2/2", item);
        }
    }
}

using System.Linq;
using SelveVik.Stubs.Server;
using SelveVik.Tests.Harness;
using Xunit;
using static SelveVik.Tests.PackageTests;

namespace SelveVik.Tests
{
    /// <summary>
    /// The add-on's loading lists, opened from the main menu's "Други" tab: open or create a list,
    /// its vehicle, its receivers, the packages loaded and finishing it. Seed lists: ПЛ-0001
    /// (finished, holds @100005), ПЛ-0002 (vehicle filled, receiver K1001) and ПЛ-0003 (empty).
    /// </summary>
    public class LoadingTests
    {
        /// <summary>
        /// Single throws when the number is missing or repeated. Assertions read the stub server's
        /// store, so they check what was saved, not only what the screen shows.
        /// </summary>
        private static PackageListData List(AppSession app, string documentNo) => app.Server.Store.PackageLists.Single(l => l.DocumentNo == documentNo);

        /// <summary>Opens the list and goes on from its vehicle data with what they hold.</summary>
        private static string OpenReceivers(AppSession app, string documentNo)
        {
            // Open, Row and Type come from PackageTests through the static import.
            Open(app, "Товарене");
            app.Run("tap " + Row(app, documentNo));
            // ПЛ-0002 already has its vehicle data, so Forward is offered at once.
            return app.Run("tap " + app.Item("button [Forward]").Number);
        }

        /// <summary>Focuses the receiver entry, which opens the search, then searches and picks the row.</summary>
        private static string AddReceiver(AppSession app, string search, string row)
        {
            // Focusing the entry pushes the search page, so this step waits for that page.
            app.RunAwaitingPage("tap " + app.Item("entry \"Добави").Number);
            Type(app, "search", search);
            return app.Run("tap " + Row(app, row));
        }

        [Fact]
        public void AListIsCreatedFoundAndOpened()
        {
            using var app = new AppSession();
            var lists = Open(app, "Товарене");
            Assert.Contains("row: ПЛ-0002", lists);
            // ПЛ-0001 is finished, so it is not listed.
            Assert.DoesNotContain("ПЛ-0001", lists);

            Assert.Contains("Искате ли да създадете нов пакетажен лист?", app.Run("tap t1"));
            // The new list takes the next number after the three seed lists.
            Assert.Contains("row: ПЛ-0004", app.Run("ok"));
            Assert.Contains("Successfully create package list: ПЛ-0004", app.Screen.Toasts);
            Assert.Equal("ivan", List(app, "ПЛ-0004").User_Id);

            var found = app.Run("scan ^ПЛ-0003");
            Assert.DoesNotContain("ПЛ-0002", found);
            Assert.Contains("== Транспортни данни ==", app.Run("tap " + Row(app, "ПЛ-0003")));
        }

        [Fact]
        public void VehicleDataAreKept()
        {
            using var app = new AppSession();
            Open(app, "Товарене");
            var vehicle = app.Run("tap " + Row(app, "ПЛ-0002"));
            Assert.Contains("= \"Георги Петров\"", vehicle);
            Assert.Contains("= \"CB5678BK\"", vehicle);
            app.Run("back");
            app.Run("wait 1100");

            app.Run("tap " + Row(app, "ПЛ-0003"));
            // The driver alone is not enough to go on; Forward shows only once the registration is
            // given too.
            Assert.DoesNotContain("[Forward]", Type(app, "entry", "Иван Колев"));
            // With the driver typed, the registration entry is the one of that text still empty.
            // Typing it goes straight on to the receivers.
            Assert.Contains("== Choose receivers ==", Type(app, "entry \"Search by box no\" = \"\"", "PB1111KK"));

            var list = List(app, "ПЛ-0003");
            Assert.Equal(("Иван Колев", "PB1111KK"), (list.DriverName, list.RegistrationNo));
        }

        [Fact]
        public void ReceiversAreAddedAndRemoved()
        {
            using var app = new AppSession();
            OpenReceivers(app, "ПЛ-0002");

            // The Business group choice has to be made before the search, or OB101 is not found.
            app.Run("tap " + app.Item("radio ( ) Business group").Number);
            Assert.Contains("row: OB101 | Обект", AddReceiver(app, "варна", "OB101"));
            // The first remove button belongs to K1001, the receiver the list already had.
            Assert.Contains("Сигурни ли сте, че желаете да премахнете получателя?", app.Run("tap " + app.Item("imagebutton").Number));
            var left = app.Run("ok");
            Assert.DoesNotContain("K1001", left);
            Assert.Contains("[Forward]", left);

            // The added object is stored as receiver RO-1, not under its shown code OB101.
            Assert.Equal(new[] { "RO-1" }, List(app, "ПЛ-0002").Receivers.Select(r => r.ReceiverId));
        }

        [Fact]
        public void PackagesAreLoadedAndTheListFinished()
        {
            using var app = new AppSession();
            OpenReceivers(app, "ПЛ-0002");
            app.Run("tap " + app.Item("button [Forward]").Number);

            app.Run("scan ^@100001");
            var loaded = app.Run("scan ^@100002");
            Assert.Contains("row: @100001", loaded);
            Assert.Contains("Successfully add box to packing list: box @100002, packing list ПЛ-0002.", app.Screen.Toasts);
            app.Run("tap " + app.Item("imagebutton").Number);
            Assert.DoesNotContain("@100001", app.Run("ok"));
            // End asks first; the list is finished only after the confirmation.
            Assert.Contains("Искате ли да приключите пакетажа на ПЛ-0002?", app.Run("tap " + app.Item("button [End]").Number));
            Assert.StartsWith("== Товарене ==", app.Run("ok"));
            Assert.Contains("Успешно приключихте пакетажа на ПЛ-0002!", app.Screen.Toasts);

            var list = List(app, "ПЛ-0002");
            // PrinterNo is nullable, and .Value throws if finishing stored no printer.
            Assert.Equal((true, 1), (list.Finished, list.PrinterNo.Value));
            Assert.Equal(new[] { "@100002" }, list.Boxes.Select(b => b.BoxId));
        }

        [Fact]
        public void ADuplicateReceiverIsRefused()
        {
            using var app = new AppSession();
            OpenReceivers(app, "ПЛ-0002");

            app.RunAwaitingPage("tap " + app.Item("entry \"Добави").Number);
            // "K1" has 2 characters; the search needs at least 3.
            Assert.Contains("Моля, въведете поне 3 символа!", Type(app, "search", "K1"));
            app.Run("ok");
            // Lower-case "k10" still finds K1001.
            Type(app, "search", "k10");
            Assert.Contains("Получател Мира ЕООД с код K1001 вече е добавен.", app.Run("tap " + Row(app, "K1001")));

            Assert.Single(List(app, "ПЛ-0002").Receivers);
        }

        [Fact]
        public void APackageOfAnotherReceiverOrAlreadyPackedIsRefused()
        {
            using var app = new AppSession();
            OpenReceivers(app, "ПЛ-0002");
            app.Run("tap " + app.Item("button [Forward]").Number);

            Assert.Contains("Сканираният пакет не е за избраните получатели!", app.Run("scan ^@100003"));
            app.Run("ok");
            // @100005 is held by the finished ПЛ-0001.
            Assert.Contains("Сканираният пакет е вече пакетиран!", app.Run("scan ^@100005"));

            Assert.Empty(List(app, "ПЛ-0002").Boxes);
        }
    }
}

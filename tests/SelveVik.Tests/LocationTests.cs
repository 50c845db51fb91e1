using System;
using System.Linq;
using System.Text.RegularExpressions;
using SelveVik.Tests.Harness;
using Xunit;

namespace SelveVik.Tests
{
    /// <summary>
    /// The "Локация" tab: where an item is, relocation between shelves, and what a shelf holds.
    /// </summary>
    public class LocationTests
    {
        /// <summary>
        /// Logs in behind the licence check, opens the "Локация" tab and taps one of its buttons
        /// (null: none). A step that leaves the app awaiting a pushed page's result settles after
        /// a short wait instead of the host's full one.
        /// </summary>
        private static AppSession Open(string button, string businessGroupId = "0011", string userId = "ivan", string password = "1234")
        {
            var app = new AppSession();
            // A step that awaits a pushed page's result settles after this shorter limit instead
            // of the host's full wait.
            app.Screen.MaxWait = TimeSpan.FromSeconds(3);
            app.LogInBehindLicence(businessGroupId, userId, password);
            // Dialogs left after login are closed one by one, so the tab tap is not blocked.
            while (app.Screen.Dialog != null)
            {
                app.Run("ok");
            }
            // The tab's position depends on the group: 4 for 0011, 3 for any other.
            app.Run("tab " + (businessGroupId == "0011" ? 4 : 3));
            if (button != null)
            {
                // There is no closing bracket, so the text need only begin the button's label.
                Tap(app, "button [" + button);
            }
            return app;
        }

        private static string Tap(AppSession app, string kindAndText) => app.Run("tap " + app.Item(kindAndText).Number);

        /// <summary>
        /// Taps the list row whose text starts with the given text.
        /// </summary>
        private static string TapRow(AppSession app, string text) =>
            app.Run("tap " + Regex.Match(app.Screen.Text, @"(\d+) row: " + Regex.Escape(text)).Groups[1].Value);

        /// <summary>
        /// On the relocation item page: taps the source shelf, confirms, types the target shelf and
        /// then the quantity or serial number.
        /// </summary>
        private static string Relocate(AppSession app, string fromShelf, string toShelf, string quantityOrSerial)
        {
            // The source shelf is confirmed in a dialog before any target is asked for.
            Assert.Contains("Избрахте да релокирате от рафт " + fromShelf, TapRow(app, fromShelf));
            app.Run("ok");
            // The same entry takes the target shelf first and then the quantity or serial; the
            // order matters.
            app.Run("type 2 " + toShelf);
            return app.Run("type 2 " + quantityOrSerial);
        }

        /// <summary>
        /// Rows of group 0011 are summed. A null shelf selects unlocated stock, and no rows give 0.
        /// </summary>
        private static decimal Stock(AppSession app, string itemId, string shelfId) =>
            app.Server.Store.Stock.Where(s => s.BusinessGroup_Id == "0011" && s.ItemId == itemId && s.ShelfId == shelfId).Sum(s => s.Quantity);

        [Fact]
        public void LookupShowsStockShelvesAndTheSerialsOfAShelf()
        {
            using var app = Open("Разполагане");

            // A name with two hits opens a choice sheet rather than an item.
            Assert.Contains("sheet \"Избери артикул\": 1 LOC-100 | 2 LOC-101", app.Run("type 1 Бормашина"));
            var item = app.Run("choose 1");
            Assert.Contains("label LOC-100", item);
            Assert.Contains("label Бормашина ударна 500W", item);
            Assert.Contains("label Bosch", item);
            Assert.Contains("label Налично", item);
            Assert.Contains("label Свободно", item);
            // 18 = 10 on #L-A1 + 5 on #L-A2 + 3 unlocated (3, because putting 2 on a shelf leaves
            // 1).
            Assert.Contains("label 18 бр.", item);
            Assert.Contains("row: #L-A1 | Стелаж А, ниво 1 | 10", item);
            Assert.Contains("row: #L-A2 | Стелаж А, ниво 2 | 5", item);

            // Scanning another barcode on the item page switches to that item.
            Assert.Contains("label LOC-200", app.Run("scan ^3800100000031"));
            var serials = TapRow(app, "#L-A1");
            Assert.Contains("== Серийни номера ==", serials);
            Assert.Contains("row: SN-200-01", serials);
            Assert.Contains("row: SN-200-02", serials);
            // SN-200-03 is on another shelf, so a shelf's serial list leaves it out.
            Assert.DoesNotContain("SN-200-03", serials);
        }

        [Fact]
        public void WithoutShelvesTheLookupListsSerialNumbersAndIsTheOnlyChoice()
        {
            // Group 0022 keeps no shelves. Its tab then offers only the lookup, which lists the
            // serials instead of shelves.
            using var app = Open(null, "0022", "petar", "1111");
            var menu = app.Run("show");
            Assert.DoesNotContain("Преместване", menu);
            Assert.DoesNotContain("Наличност рафт", menu);

            Tap(app, "button [Разполагане");
            var item = app.Run("scan ^3800100000031");
            Assert.Contains("label 2 бр.", item);
            Assert.Contains("label Серийни номера:", item);
            Assert.Contains("row: SN-200-11", item);
            Assert.Contains("row: SN-200-12", item);
            Assert.DoesNotContain("Рафт №", item);
        }

        [Fact]
        public void RelocationMovesAQuantityAndTheConfirmationShowsTheNewShelves()
        {
            using var app = Open("Преместване");
            app.Run("type 1 LOC-100");

            // 4 of the 5 on #L-A2 (LOC-SH2) go to #L-B1 (LOC-SH3): 5 − 4 = 1 left, 4 arrive.
            var confirmation = Relocate(app, "#L-A2", "#L-B1", "4");
            Assert.Contains("== Потвърждение релокация ==", confirmation);
            Assert.Contains("label #L-A2", confirmation);
            Assert.Contains("label #L-B1", confirmation);
            Assert.Contains("label 4 бр.", confirmation);
            Assert.Contains("row: #L-B1 | Стелаж Б, ниво 1 | 4", confirmation);
            Assert.Contains("row: #L-A2 | Стелаж А, ниво 2 | 1", confirmation);
            Assert.Equal(1, Stock(app, "LOC-100", "LOC-SH2"));
            Assert.Equal(4, Stock(app, "LOC-100", "LOC-SH3"));
        }

        [Fact]
        public void RelocationRefusesAMissingShelfAndMoreThanTheShelfHolds()
        {
            using var app = Open("Преместване");
            app.Run("type 1 LOC-100");

            TapRow(app, "#L-A2");
            app.Run("ok");
            // An unknown target shelf is refused before any quantity is asked for.
            Assert.Contains("Не е намерен рафт с код #L-ZZ!", app.Run("type 2 #L-ZZ"));
            app.Run("ok");
            app.Run("wait 1100");
            // 6 is more than the 5 on #L-A2.
            Assert.Contains("Няма достатъчно количество на избраният рафт!", Relocate(app, "#L-A2", "#L-B1", "6"));
            app.Run("ok");
            app.Run("wait 1100");
            // The same limit holds when the quantity comes as a scan.
            Assert.Contains("Няма достатъчно количество на избраният рафт!", Relocate(app, "#L-A2", "#L-B1", "^6"));
            app.Run("ok");
            Assert.Equal(5, Stock(app, "LOC-100", "LOC-SH2"));
            // LOC-SH3 has no LOC-100 row at all, and the sum of none is 0.
            Assert.Equal(0, Stock(app, "LOC-100", "LOC-SH3"));
        }

        [Fact]
        public void PutOnShelfMovesUnlocatedStockButNoMoreThanThereIs()
        {
            using var app = Open("Преместване");
            var item = app.Run("type 1 LOC-100");
            Assert.Contains("label Нелокирано", item);

            Tap(app, "button [Постави на рафт]");
            app.Run("type 2 #L-B1");
            // 4 is more than the 3 unlocated.
            Assert.Contains("Няма достатъчно количество от артикул LOC-100 извън рафт.", app.Run("type 2 4"));
            app.Run("ok");

            Tap(app, "button [Постави на рафт]");
            app.Run("type 2 #L-B1");
            var confirmation = app.Run("type 2 2");
            Assert.Contains("label #L-B1", confirmation);
            Assert.Contains("row: #L-B1 | Стелаж Б, ниво 1 | 2", confirmation);
            // 3 unlocated − 2 put on #L-B1 = 1.
            Assert.Equal(1, Stock(app, "LOC-100", null));
            Assert.Equal(2, Stock(app, "LOC-100", "LOC-SH3"));
        }

        [Fact]
        public void SerialRelocationMovesTheSerialButNotOneFromAnotherShelf()
        {
            using var app = Open("Преместване");
            app.Run("scan ^3800100000031");

            // A serial is refused when it is not on the source shelf.
            Assert.Contains("Сериен номер SN-200-03 не е на рафт #L-A1", Relocate(app, "#L-A1", "#L-A2", "SN-200-03"));
            app.Run("ok");
            app.Run("wait 1100");
            var confirmation = Relocate(app, "#L-A1", "#L-A2", "SN-200-01");
            Assert.Contains("label SN SN-200-01", confirmation);
            Assert.Contains("row: #L-A2 | Стелаж А, ниво 2 | 1", confirmation);
            Assert.Equal("LOC-SH2", app.Server.Store.Serials.Single(s => s.SerialNo == "SN-200-01").ShelfId);
            // LOC-200 had 2 on #L-A1; moving one serial leaves 1.
            Assert.Equal(1, Stock(app, "LOC-200", "LOC-SH1"));
        }

        [Fact]
        public void TheRelocationPageMovesEachCollectedLineAndListsThem()
        {
            using var app = Open("Преместване");
            Tap(app, "button [Изберете рафт, от който");
            app.Run("type 2 #L-A1");
            Tap(app, "button [Изберете рафт, на който");
            Assert.Contains("button [Към рафт: #L-B1]", app.Run("type 2 #L-B1"));

            // Once both shelves are set, an item shows what the source shelf holds.
            Assert.Contains("Налично на рафт #L-A1: 10 бр.", app.Run("type 1 LOC-100"));
            Assert.Contains("row: LOC-100 | 4 бр.", app.Run("type 2 4"));
            app.Run("scan ^3800100000031");
            Assert.Contains("Сериен номер SN-200-03 не е на рафт #L-A1", app.Run("type 1 SN-200-03"));
            app.Run("ok");
            app.Run("type 1 SN-200-01");
            Assert.Contains("row: LOC-200 | SN SN-200-01", Tap(app, "button [Добави за релокация]"));

            // One tap moves every collected line. 10 − 4 = 6 stay on #L-A1.
            var moved = Tap(app, "button [Премести]");
            Assert.Contains("== Релокирани артикули ==", moved);
            Assert.Contains("label Стелаж А, ниво 1", moved);
            Assert.Contains("label Стелаж Б, ниво 1", moved);
            Assert.Contains("row: LOC-100 | 4 бр.", moved);
            Assert.Contains("row: LOC-200 | SN SN-200-01", moved);
            Assert.Equal(6, Stock(app, "LOC-100", "LOC-SH1"));
            Assert.Equal(4, Stock(app, "LOC-100", "LOC-SH3"));
            Assert.Equal("LOC-SH3", app.Server.Store.Serials.Single(s => s.SerialNo == "SN-200-01").ShelfId);
        }

        [Fact]
        public void ShelfAvailabilityListsTheItemsOnAShelf()
        {
            using var app = Open("Наличност рафт");

            var shelf = app.Run("type 1 #L-A1");
            Assert.Contains("Справка за наличност на артикули на рафт: #L-A1", shelf);
            Assert.Contains("row: LOC-100 | Бормашина ударна 500W | 10", shelf);
            Assert.Contains("row: LOC-200 | Лаптоп 14 инча | 2", shelf);
        }

        [Fact]
        public void ShelfAvailabilityNeedsAHashCodeAndAnErrorClearsTheList()
        {
            using var app = Open("Наличност рафт");
            app.Run("type 1 #L-A1");

            // A code without a leading '#' is refused, and closing the error leaves the list
            // empty.
            Assert.Contains("Моля въведете код на рафт!", app.Run("type 1 L-A1"));
            Assert.DoesNotContain("row:", app.Run("ok"));
            app.Run("type 1 #L-A1");
            Assert.Contains("Няма рафт с код #L-ZZ.", app.Run("scan ^#L-ZZ"));
            Assert.DoesNotContain("row:", app.Run("ok"));
        }
    }
}

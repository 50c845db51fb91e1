/*
 * Drives the add-on's package operations through an AppSession by sending text commands such as
 * tap, type, set, scan, ok and back, and asserts on the screen text each command returns. Every
 * test starts with Open, which logs in and walks the menu. Item and Row then locate controls by
 * their shown text and tap them by their current number. Package and Held read the server stub's
 * store directly, so each test can confirm that a change on screen was written back. Held returns
 * 0 for an article a package has no line for, so moved-out and never-held quantities can be
 * asserted the same way.
 */
using System;
using System.Linq;
using SelveVik.Stubs.Server;
using SelveVik.Tests.Harness;
using Xunit;

namespace SelveVik.Tests
{
    /// <summary>
    /// The add-on's packages menu, opened from the main menu's "Други" tab: resize, merge, move an
    /// article, find an article and revise a package, on the seed packages @100001-@100004.
    /// </summary>
    public class PackageTests
    {
        /// <summary>
        /// Logs in behind the licence check, opens "Операции с пакети" from the "Други" tab and,
        /// if given, one of its buttons.
        /// </summary>
        internal static string Open(AppSession app, string caption, string button = null)
        {
            app.LogInBehindLicence("0011", "ivan", "1234");
            // Dismisses every dialog left after login, one ok at a time until none remains, so the
            // tab and tap commands below act on the main menu and not on a dialog.
            while (app.Screen.Dialog != null)
            {
                app.Run("ok");
            }
            app.Run("tab 5");
            // The button is found by its caption and tapped by whatever number it currently has,
            // so a change in menu order does not break the tests.
            var page = app.Run("tap " + app.Item("button [" + caption + "]").Number);
            // Returns the screen after the last tap: the packages menu itself when no button is
            // given, otherwise the page that button opened.
            return button == null ? page : app.Run("tap " + app.Item("button [" + button + "]").Number);
        }

        /// <summary>Types into the first entry whose kind and text start as given, then Enter.</summary>
        internal static string Type(AppSession app, string entry, string text) => app.Run("type " + app.Item(entry).Number + " " + text);

        /// <summary>The number of the first list row showing the text.</summary>
        internal static string Row(AppSession app, string text) =>
            app.Screen.Text.Split('\n').Select(l => l.Trim()).First(l => l.Contains(" row") && l.Contains(text)).Split(' ')[0];

        /// <summary>
        /// Single fails the test when the box number is missing or appears twice in the store,
        /// rather than quietly picking one.
        /// </summary>
        internal static PackageData Package(AppSession app, string boxNo) => app.Server.Store.Packages.Single(p => p.BoxNo == boxNo);

        internal static decimal Held(AppSession app, string boxNo, string itemId) =>
            Package(app, boxNo).Items.FirstOrDefault(i => i.ItemId == itemId)?.Quantity ?? 0;

        /// <summary>
        /// Item picks the first entry whose text starts this way, so the same pattern serves for
        /// both the source and the target box, each time matching a box entry whose value is still
        /// empty.
        /// </summary>
        private const string EmptyBoxEntry = "entry \"Search by box no\" = \"\"";

        [Fact]
        public void ThePackagesMenuOpensFromItsCaption()
        {
            using var app = new AppSession();
            var menu = Open(app, "Операции с пакети");

            Assert.Contains("== Операции с пакети ==", menu);
            Assert.Contains("[Resize packages]", menu);
            Assert.Contains("[Revision packages]", menu);
        }

        [Fact]
        public void ResizeChangesThePackageAndReprintsItsLabel()
        {
            using var app = new AppSession();
            Open(app, "Операции с пакети", "Resize packages");

            // Scanning the box loads its dimensions into entries, and the next lines find the
            // length and height entries by their current values, 40 and 20.
            var found = app.Run("scan ^@100001");
            Assert.Contains("entry = \"40\"", found);
            app.Run("set " + app.Item("entry = \"40\"").Number + " 45");
            app.Run("set " + app.Item("entry = \"20\"").Number + " 25.5");
            // Saving first asks for confirmation and names the length change from 40 to 45; the
            // next ok brings the reprint-label question, and the one after that the success toast.
            Assert.Contains("Дължината от 40 на 45", app.Run("tap " + app.Item("button [Save]").Number));
            Assert.Contains("принтирате повторно етикет", app.Run("ok"));
            Assert.Contains("toast: Successfully edit package: @100001!", app.Run("ok"));

            var box = Package(app, "@100001");
            // Width was not edited and stays 30, and LabelPrinterNo is 1 after the reprint was
            // accepted.
            Assert.Equal((45m, 30m, 25.5m, 1), (box.Length, box.Width, box.Height, box.LabelPrinterNo.Value));
        }

        [Fact]
        public void MergeEmptiesOnePackageIntoTheOther()
        {
            using var app = new AppSession();
            Open(app, "Операции с пакети", "Merge packages");

            Type(app, EmptyBoxEntry, "@100001");
            Assert.Contains("от пакет @100001 в пакет @100002", Type(app, EmptyBoxEntry, "@100002"));
            Assert.Contains("toast: Successfully merge package: from box @100001 to box @100002", app.Run("ok"));

            Assert.Empty(Package(app, "@100001").Items);
            // The merge moves every line: the source ends empty, and the target holds the three
            // articles with 5, 2 and 3.
            Assert.Equal((5m, 2m, 3m), (Held(app, "@100002", "PK-1001"), Held(app, "@100002", "PK-2001"), Held(app, "@100002", "PK-1002")));
        }

        [Fact]
        public void MoveArticleMovesTheQuantity()
        {
            using var app = new AppSession();
            Open(app, "Операции с пакети", "Change article packages");

            Type(app, EmptyBoxEntry, "@100001");
            app.Run("scan ^3809900100015");
            // The scanned barcode only fills the item search; enter then opens the article as
            // PK-1001, with the 5 held shown in an entry marked (off).
            var item = app.Run("enter");
            Assert.Contains("label PK-1001", item);
            Assert.Contains("entry = \"5\" (off)", item);
            // The quantity entry starts at 1, and setting it to 2 moves two pieces, so @100001
            // goes from 5 to 3 and @100002 gains 2.
            app.Run("set " + app.Item("entry = \"1\"").Number + " 2");
            Assert.Contains("артикул PK-1001 от пакет @100001 в пакет @100002", Type(app, EmptyBoxEntry, "@100002"));
            Assert.Contains("toast: Successfully change article package: item PK-1001, from box @100001 to box @100002", app.Run("ok"));

            Assert.Equal((3m, 2m), (Held(app, "@100001", "PK-1001"), Held(app, "@100002", "PK-1001")));
        }

        [Fact]
        public void FindArticleListsItsPackages()
        {
            using var app = new AppSession();
            Open(app, "Операции с пакети", "Search for articles in package");

            var sheet = Type(app, "search", "pk-10");
            Assert.Contains("sheet \"Избери артикул\"", sheet);
            // The choose command counts from 1, hence the +1 on IndexOf; PK-1002 is picked by
            // name, so the order of the sheet does not matter.
            var found = app.Run("choose " + (app.Screen.Dialog.Choices.ToList().IndexOf("PK-1002") + 1));
            Assert.Contains("label Тениска памучна, бяла", found);
            Assert.Contains("row: @100002 | 3", found);

            // A barcode scan instead of a search lists every package holding the article, with its
            // quantity in each.
            found = app.Run("scan ^3809900100015");
            Assert.Contains("row: @100001 | 5", found);
            Assert.Contains("row: @100003 | 4", found);
        }

        [Fact]
        public void RevisionRecordsTheCountedQuantities()
        {
            using var app = new AppSession();
            Open(app, "Операции с пакети", "Revision packages");

            var lines = app.Run("scan ^@100001");
            Assert.Contains("== Package: @100001 ==", lines);
            Assert.Contains("row: PK-2001 | Чаша керамична", lines);
            var item = app.Run("scan ^3809900100015");
            Assert.Contains("label Тениска памучна, синя", item);
            // A scanned article starts at a count of 1; setting 3 and tapping Маркирай records 3
            // pieces.
            app.Run("set " + app.Item("entry = \"1\"").Number + " 3");
            Assert.Contains("label 3 бр", app.Run("tap " + app.Item("button [Маркирай]").Number));
            app.Run("back");
            app.Run("wait 1100");
            // A barcode of an article that @100001 does not hold is refused with a message naming
            // the box.
            Assert.Contains("не се намира в пакет: @100001", app.Run("scan ^3809900100022"));
            app.Run("ok");

            var differences = app.RunAwaitingPage("tap t1");
            // Per the two rows, the last column is the expected minus the counted quantity:
            // PK-1001 counted 3 of 5 leaves 2, and PK-2001 counted 0 of 2 leaves 2.
            Assert.Contains("row: PK-1001 | 5 | 3 | 2", differences);
            Assert.Contains("row: PK-2001 | 2 | 0 | 2", differences);
            // The button number is read once and tapped three times; the third screen must not
            // contain "(under)" before the ok that reports success.
            var end = app.Item("button [End]").Number;
            app.Run("tap " + end);
            app.Run("tap " + end);
            Assert.DoesNotContain("(under)", app.Run("tap " + end));
            Assert.Contains("Revision success: @100001", app.Run("ok"));

            // The revision writes the counts back: PK-1001 goes from 5 to 3, and PK-2001, never
            // scanned, from 2 to 0.
            Assert.Equal((3m, 0m), (Held(app, "@100001", "PK-1001"), Held(app, "@100001", "PK-2001")));
        }

        [Fact]
        public void PackagesOfDifferentReceiversAreRefused()
        {
            using var app = new AppSession();
            Open(app, "Операции с пакети", "Merge packages");
            Type(app, EmptyBoxEntry, "@100001");
            Assert.Contains("Двата пакета @100001 и @100003 не са за един и същи клиент!", Type(app, EmptyBoxEntry, "@100003"));

            app.Run("ok");
            app.Run("back");
            app.Run("wait 1100");
            // After the alert and back, the packages menu is shown again, and the move-article
            // operation repeats the receiver check.
            app.Run("tap " + app.Item("button [Change article packages]").Number);
            Type(app, EmptyBoxEntry, "@100001");
            Type(app, "entry \"Search by item\"", "PK-2001");
            Assert.Contains("Двата пакета @100001 и @100004 не са за един и същи клиент!", Type(app, EmptyBoxEntry, "@100004"));

            // Neither refusal changes the store; all four values are the quantities held before
            // both attempts.
            Assert.Equal((5m, 2m, 4m, 6m), (Held(app, "@100001", "PK-1001"), Held(app, "@100001", "PK-2001"), Held(app, "@100003", "PK-1001"), Held(app, "@100004", "PK-2002")));
        }

        [Fact]
        public void AQuantityAboveThePackagesIsRefused()
        {
            using var app = new AppSession();
            Open(app, "Операции с пакети", "Change article packages");

            Type(app, EmptyBoxEntry, "@100001");
            Type(app, "entry \"Search by item\"", "PK-1001");
            app.Run("set " + app.Item("entry = \"1\"").Number + " 6");
            // Asking for 6 of PK-1001 when @100001 holds 5 is refused once the target is typed,
            // and the target never gets the article.
            Assert.Contains("Исканото количество е по-голямо от наличното.", Type(app, EmptyBoxEntry, "@100002"));

            Assert.Equal((5m, 0m), (Held(app, "@100001", "PK-1001"), Held(app, "@100002", "PK-1001")));
        }

        [Fact]
        public void PackageCodesMustStartWithAt()
        {
            using var app = new AppSession();
            Open(app, "Операции с пакети", "Resize packages");
            // A box code without the leading @ is refused before any lookup.
            Assert.Contains("Моля въведете код на пакет!", Type(app, "search", "100001"));
            app.Run("ok");
            // A scan with a trailing ^ still finds @100001.
            Assert.Contains("entry = \"40\"", app.Run("scan ^@100001^"));
            Assert.Contains("Не е намерен пакет с номер: @999 !", Type(app, "search", "@999"));

            app.Run("ok");
            app.Run("back");
            app.Run("wait 1100");
            app.Run("tap " + app.Item("button [Merge packages]").Number);
            Assert.Contains("Моля въведете код на пакет!", Type(app, EmptyBoxEntry, "100001"));

            app.Run("ok");
            app.Run("back");
            app.Run("wait 1100");
            app.Run("tap " + app.Item("button [Revision packages]").Number);
            // Revision applies the same @ rule but words its message differently.
            Assert.Contains("Моля въведете код на пакет за ревизиране!", app.Run("scan ^100001"));
        }

        [Fact]
        public void CountsStayBetweenZeroAndTheExpected()
        {
            using var app = new AppSession();
            Open(app, "Операции с пакети", "Revision packages");
            app.Run("scan ^@100001");
            // Row finds the list row by its text, so PK-2001, with 2 expected, is opened without a
            // scan.
            app.Run("tap " + Row(app, "PK-2001"));
            var qty = app.Item("entry = \"1\"").Number;

            app.Run("set " + qty + " 3");
            Assert.Contains("Не може да надписвате количество", app.Run("tap " + app.Item("button [Маркирай]").Number));
            app.Run("ok");
            // With nothing marked yet, -1 would take the count below 0 and is refused.
            app.Run("set " + qty + " -1");
            Assert.Contains("Маркираното количество не може да е по-малко от 0!", app.Run("tap " + app.Item("button [Маркирай]").Number));
            app.Run("ok");
            app.Run("set " + qty + " 2");
            var marked = app.Run("tap " + app.Item("button [Маркирай]").Number);
            Assert.Contains("label 2 бр", marked);
            app.Run("set " + qty + " -1");
            // After 2 is marked, -1 is accepted and the label shows 1, so the entry is added to
            // the marked total (2 + -1 = 1) rather than replacing it.
            Assert.Contains("label 1 бр", app.Run("tap " + app.Item("button [Маркирай]").Number));
        }
    }
}

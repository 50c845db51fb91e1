using System.Collections.Generic;
using System.Linq;
using SelveVik.Models.Documents.Enums;
using SelveVik.Services.Models.Documents;
using SelveVik.Services.Models.Documents.ResultModels;
using SelveVik.Tests.Harness;
using SelveVik.Views.Documents.Sale.Boxes;
using Xamarin.Forms;
using Xunit;

namespace SelveVik.Tests
{
    /// <summary>
    /// Back goes through App.DoBack: other pages pop, a second press within a second is dropped,
    /// the box data page asks first, and the main menu stays.
    /// </summary>
    public class BackTests
    {
        [Fact]
        public void BackPopsAPageButDropsASecondPressWithinASecond()
        {
            using var app = new AppSession();
            app.Run("tap " + app.Item("button [НАСТРОЙКИ]").Number);
            app.Screen.Ui.Invoke(() => Application.Current.MainPage.Navigation.PushAsync(new ContentPage { Title = "Втора" }));
            Assert.Contains("== Втора ==", app.Run("show"));

            // The first Back pops Втора; the second comes within a second and is dropped, so
            // Настройки stays.
            Assert.Contains("== Настройки ==", app.Run("back"));
            Assert.Contains("== Настройки ==", app.Run("back"));
            // Waits past the one-second window so that the next press counts.
            app.Run("wait 1100");
            Assert.Contains("== LoginPage ==", app.Run("back"));
        }

        [Fact]
        public void BackOnTheBoxDataPageFollowsTheAnswer()
        {
            using var app = new AppSession();
            app.Screen.Ui.Invoke(() => Application.Current.MainPage.Navigation.PushAsync(new SetBoxesDataPage(
                new Document { Id = "D1", DocumentNo = "ПР-1", BusinessGroup_Id = "0011", CombinedNo = "0" },
                new GetDocumentLinesResultModel { Code = 1, Lines = new List<DocumentLine>() },
                EndingWithDifferencesTypes.Sale)));
            var page = app.Run("show");
            // Showing the page may raise dialogs; they are all acknowledged so that Back reaches
            // the page itself.
            while (app.Screen.Dialog != null)
            {
                page = app.Run("ok");
            }

            var asked = app.Run("back");
            Assert.Contains("Данните ще бъдат загубени", asked);
            // Cancel keeps the box data page: the title line is the same as before the question.
            Assert.Equal(page.Split('\n')[0], app.Run("cancel").Split('\n')[0]);
            app.Run("wait 1100");
            app.Run("back");
            // Confirming drops the box data and pops back to the login page it was pushed on.
            Assert.Contains("== LoginPage ==", app.Run("ok"));
        }

        [Fact]
        public void BackOnTheMainMenuIsBlocked()
        {
            using var app = new AppSession();
            var menu = app.LogInBehindLicence("0022", "petar", "1111");
            Assert.Contains("tabs:", menu);

            // Back on the main menu leaves the title line unchanged.
            Assert.Equal(menu.Split('\n')[0], app.Run("back").Split('\n')[0]);
        }
    }
}

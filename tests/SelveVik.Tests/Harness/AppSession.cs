using System;
using System.Linq;
using Android.Content;
using Host;
using SelveVik.Droid;
using SelveVik.Droid.Services;
using SelveVik.Models.Base;
using SelveVik.Services.Models;
using SelveVik.Services.Models.User.RequestModels;
using SelveVik.Services.Services;
using SelveVik.Views;
using SelveVik.XamarinServices.Messages;
using Xamarin.Forms;

namespace SelveVik.Tests.Harness
{
    /// <summary>
    /// One app lifetime: the server stand-in, the app's settings pointing at it, and the app
    /// started through its MainActivity on the host's screen.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public AppSession(bool pointAtServer = true)
        {
            Server = new TestServer();
            // A new app lifetime starts with no session, as a new process would.
            AWMSData.LocalData.User = null;
            AWMSData.LocalData.BusinessGroup = null;
            AWMSData.ReadNodeValue("ApiHost", "");
            if (pointAtServer)
            {
                AWMSData.SaveSettings("127.0.0.1", Server.Port, "1", "False", "False", "False", "False", "False", "True", "False");
            }
            else
            {
                AWMSData.SaveSettings("", "", "1", "False", "False", "False", "False", "False", "False", "False");
            }
            Activity = new MainActivity();
            Screen = new Screen(Activity);
            Screen.Start();
            if (pointAtServer)
            {
                WaitFor(screen => screen.Contains("\"Изберете потребител\" *1"));
            }
        }

        public TestServer Server { get; }
        public MainActivity Activity { get; }
        public Screen Screen { get; }

        public string Run(string command) => Screen.Run(command);

        /// <summary>
        /// Runs a command that opens a page whose answer the app awaits: the screen is read
        /// without waiting for that answer.
        /// </summary>
        public string RunAwaitingPage(string command)
        {
            Screen.MaxWait = TimeSpan.FromSeconds(1.5);
            try
            {
                return Run(command);
            }
            finally
            {
                Screen.MaxWait = TimeSpan.FromSeconds(20);
            }
        }

        /// <summary>
        /// Shows the screen until it fulfils the condition (work the app does on its own, such as
        /// loading a page's lists), at most a few seconds.
        /// </summary>
        public string WaitFor(Func<string, bool> condition)
        {
            var screen = Run("show");
            for (int i = 0; i < 50 && !condition(screen); i++)
            {
                System.Threading.Thread.Sleep(100);
                screen = Run("show");
            }
            return screen;
        }

        /// <summary>
        /// Logs in as a user would, up to the vendor's licence check, which refuses; then does what
        /// LoginPageViewModel.LogIn does after that check: the session data from
        /// the customer API's login, the form list, and the main menu.
        /// </summary>
        public string LogInBehindLicence(string businessGroupId, string userId, string password)
        {
            var businessGroup = new NomenclatureService(AWMSData.GetApiURL()).GetBusinessGroups(new BaseRequestModel()).Result
                .BusinessGroups.First(b => b.Id == businessGroupId);
            var user = new NomenclatureService(AWMSData.GetApiURL()).GetUsersByBusinessGroup(new BaseRequestModel { BusinessGroup_Id = businessGroupId }).Result
                .Users.First(u => u.Id == userId);
            Pick("Изберете обект", businessGroup.Name);
            WaitFor(screen => screen.Contains("\"Изберете потребител\"") && screen.Split('\n').Any(line => line.Contains("\"Изберете потребител\"") && line.Contains(" " + user.Id)));
            Pick("Изберете потребител", userId);
            Run("type " + Item("entry \"Парола\"").Number + " " + password);
            var refused = Run("tap " + Item("button [ВХОД]").Number);
            if (!refused.Contains("не е активирано"))
            {
                throw new InvalidOperationException("The login did not reach the licence check:\n" + refused);
            }
            Run("ok");

            var login = new UserService(AWMSData.GetApiURL()).Login(new LoginRequestModel
            {
                BusinessGroup_Id = businessGroupId,
                User_Id = userId,
                Password = password
            }).Result;
            var forms = new SettingsService(AWMSData.GetApiURL()).GetFormsList(new BaseRequestModel { User_Id = userId, BusinessGroup_Id = businessGroupId }).Result;
            Screen.Ui.Invoke(() =>
            {
                AWMSData.LocalData.SaveLocalData(user, businessGroup, login.SerialNumbersTypeCheck, login.FillQtyFromDocCheck, login.BoxesTypeCheck, login.ShowQtyInRevisionDetailsPage, login.BGMachinesSettings);
                AWMSData.LocalData.AllPageForms.PageForms = forms.PageForms;
                AWMSData.LocalData.AllPageForms.АdditionalМainPagesForms = forms.АdditionalМainPagesForms;
                _ = Application.Current.MainPage.Navigation.PushAsync(new MainMenuPage(MainPagesTypes.SaleDocumentListPage));
            });
            return Run("show");
        }

        /// <summary>
        /// The screen without its toast lines, for what the page itself shows.
        /// </summary>
        public static string Page(string screen)
        {
            return string.Join("\n", screen.Split('\n').Where(line => !line.StartsWith("toast:")));
        }

        /// <summary>
        /// The first item on the screen whose kind and text start with the given text.
        /// </summary>
        public ScreenItem Item(string kindAndText)
        {
            return Screen.Items.FirstOrDefault(i => (i.Kind + " " + i.Text).StartsWith(kindAndText))
                ?? throw new InvalidOperationException($"No '{kindAndText}' on the screen:\n{Screen.Text}");
        }

        /// <summary>
        /// Picks the choice shown as the given text in the picker with the given title.
        /// </summary>
        public string Pick(string pickerTitle, string choice)
        {
            var item = Item("picker \"" + pickerTitle + "\"");
            var picker = (Picker)item.Element;
            int index = 0;
            Screen.Ui.Invoke(() => index = Enumerable.Range(0, picker.Items.Count).First(i => picker.Items[i] == choice));
            return Run("pick " + item.Number + " " + (index + 1));
        }

        public void Dispose()
        {
            Screen.Ui.Invoke(() =>
            {
                // The shown pages leave the screen, so their scanner subscriptions end with this
                // lifetime instead of answering the next one's scans.
                Application.Current.MainPage = new ContentPage();
                Activity.RefreshVisibleChain();
            });
            Screen.Settle();
            Screen.Ui.Invoke(() =>
            {
                Activity.StopService(new Intent(Activity, typeof(SignalRInitializationService)));
                MessagingCenter.Unsubscribe<StartServiceMessage>(Activity, "ServiceStarted");
                MessagingCenter.Unsubscribe<StopServiceMessage>(Activity, "ServiceStopped");
                MessagingCenter.Unsubscribe<object, SelveVik.Models.Documents.AddedDocumentNotificationDTO>(Activity, "NewDocumentAddedSubscription");
            });
            Screen.Dispose();
            Server.Dispose();
        }
    }
}

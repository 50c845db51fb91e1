/*
 * Builds the app's main tabbed menu and keeps its SignalR notification link alive while the menu
 * is on screen. The constructor adds tabs in a fixed order, with the Incoming tab only when the
 * business group uses shelves and a final tab that depends on whether extra main-page forms exist.
 * Each time the page appears it reconnects both hubs if either has no connection id, sends a
 * user-count update and, when notifications are on, subscribes to new-document messages. The
 * subscription is removed again when the page disappears.
 */
using Microsoft.AspNetCore.SignalR.Client;
using FAIconOperations = SelveVik.Helpers.Fonts.FAOperations;
using SelveVik.Managers;
using SelveVik.Managers.PageOperations;
using SelveVik.Models.Base;
using SelveVik.Models.Documents;
using SelveVik.Services.Models.Nomenclature;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelveVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainMenuPage : TabbedPage
	{
		/// <summary>
		/// The integer value of tab is used as an index into the built tab list, so its meaning
		/// depends on which optional tabs were added.
		/// </summary>
		public MainMenuPage (MainPagesTypes tab)
		{
			this.InitializeComponent ();

            NavigationPage.SetHasNavigationBar(this, false);

            //Picking Page
            Children.Add(CreatePage.CreateContentPageForTabbedPage(PagesFormTypes.Registration, "Изписване", IconImageSource = FAIconOperations.GetFontImageSource("\uF494")));

            //Incomings Page
            if (AWMSData.LocalData.BusinessGroup.UseShelfs)
            {
                Children.Add(CreatePage.CreateContentPageForTabbedPage(PagesFormTypes.Incoming, "Получаване", IconImageSource = FAIconOperations.GetFontImageSource("\uF0D1")));
            }
            //Revisions Page
            Children.Add(new Documents.LocationAndRelocation.SelectRevisionTypePage() 
            {
                Title = "Ревизия",
                IconImageSource = FAIconOperations.GetFontImageSource("\uF0CB")
            });
            //Locations Page
            Children.Add(new Documents.LocationAndRelocation.SelectLocationRelocationPage() 
            {
                Title = "Локация",
                IconImageSource = FAIconOperations.GetFontImageSource("\uF002")
            });
            // The last tab is a logout page when there are no additional main-page forms,
            // otherwise a page that groups those forms.
            if (!AWMSData.LocalData.AllPageForms.АdditionalМainPagesForms.Any()) //Logout Page
            {
                Children.Add(new Login.GoToLogin()
                {
                    Title = "Изход",
                    IconImageSource = FAIconOperations.GetFontImageSource("X")
                });
            }
            else//Additional Main Pages
            {
                Children.Add(new Common.AdditionalMainPages()
                {
                    Title = "Други",
                    IconImageSource = FAIconOperations.GetFontImageSource("\uF141")
                });
            }

            // When UseShelfs is false there are four tabs, so index 1 selects Revision rather than
            // Incoming, and a value of 4 or more would throw.
            CurrentPage = Children[(int)tab];
        }

        protected override async void OnAppearing()
        {
            try
            {
                // Both connections are stopped and re-initialized together, even if only one has
                // lost its id.
                if (string.IsNullOrEmpty(AWMSData.UserHubConnection.ConnectionId) || string.IsNullOrEmpty(AWMSData.NotificationHubConnection.ConnectionId))
                {
                    // Running on the thread pool keeps the reconnect off the UI thread, and the
                    // page awaits it without blocking.
                    await Task.Run(async () => {
                        await AWMSData.UserHubConnection.StopAsync();
                        await AWMSData.NotificationHubConnection.StopAsync();

                        await AWMSData.InitializeSignalR();
                    });

                }

                Task.Run(async () => {
                    // Wait blocks until the hub call finishes before notification handlers are set
                    // up.
                    await AWMSData.UserHubConnection.SendAsync("DecreaseCountOfConnectedUsers", AWMSData.Settings.UserId, AWMSData.Settings.BussinesGroupId);
                }).Wait();

                if (Convert.ToBoolean(AWMSData.Settings.ReceiveNotifications))
                {
                    AWMSData.UserHubConnection.Remove("ReceiveUpdatedUsers");

                    // This handler is registered on every appearance, so OnDisappearing must
                    // remove it or repeated visits would stack duplicate handlers.
                    AWMSData.NotificationHubConnection.On<AddedDocumentNotificationDTO>("ReceiveNewDocumentNotification", (dto) =>
                    {
                        // Only notifications for the user's own business group are broadcast
                        // through MessagingCenter and sound an alert.
                        if (AWMSData.Settings.BussinesGroupId == dto.BusinessGroup_Id)
                        {
                            MessagingCenter.Send<object, AddedDocumentNotificationDTO>
                               (this, "NewDocumentAddedSubscription", dto);

                            AudioPlayerManager.PlayNotification();
                        }
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void OnDisappearing()
    {
            // Undoes the registration made in OnAppearing.
            AWMSData.NotificationHubConnection.Remove("ReceiveNewDocumentNotification");
        base.OnDisappearing();
    }
}
}

/*
 * Asks for exit confirmation every time the page appears, in a dialog with a fixed title, message
 * and button texts. On yes it broadcasts a stop-service message, detaches one handler from each of
 * the two hub connections, stops both connections and pops to the navigation root. On no it points
 * every MainMenuPage in the stack back at its first child.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace SelveVik.Views.Login
{
    public class GoToLogin : ContentPage
    {
        public GoToLogin()
        {
        }

        protected override async void OnAppearing()
        {
            var answer = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig
            {
                Title = "Внимание!",
                Message = "Желаете ли да излезете от AWMS?",
                OkText = "Да",
                CancelText = "Не"
            });

            if (answer)
            {
                MessagingCenter.Send(new XamarinServices.Messages.StopServiceMessage(), "ServiceStopped");
                AWMSData.UserHubConnection.Remove("ReceiveUpdatedUsers");
                AWMSData.NotificationHubConnection.Remove("ReceiveNewDocumentNotification");
                await AWMSData.UserHubConnection.StopAsync();
                await AWMSData.NotificationHubConnection.StopAsync();
                await Navigation.PopToRootAsync();
            }
            else
            {
                try
                {
                    // Iterates a copy of the stack taken with ToList rather than NavigationStack
                    // itself.
                    var navLeaveIndex = Navigation.NavigationStack.ToList();
                    foreach (Page page in navLeaveIndex)
                    {
                        if (page is MainMenuPage p)
                        {
                            p.CurrentPage = p.Children[0];
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

/*
 * Base page for the app's views: subclasses can override the empty LoadMenu hook, and
 * ReturnToLoginPage asks the user to confirm leaving before it returns to the root page.
 */
using Acr.UserDialogs;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.Views.Base
{
    public class BaseContentPage : ContentPage
    {
        public BaseContentPage()
        {

        }

        protected virtual void LoadMenu()
        {
           
        }

        protected async Task ReturnToLoginPage()
        {
            var result = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
            {
                Title = "Внимание!",
                Message = "Желаете ли да излезете от AWMS?",
                OkText = "Да",
                CancelText = "Не",
            });

            // Choosing Cancel leaves the navigation stack as it is.
            if (result)
            {
                await this.Navigation.PopToRootAsync();
            }
        }
    }
}

/*
 * Backs a page that lists extra form pages. OpenPageCommand builds a page for a chosen
 * PageFormList and pushes it. ExitCommand asks for confirmation before popping back to the root
 * page. A failure in either path is shown as an error alert instead of propagating.
 */
using SelveVik.Managers.PageOperations;
using SelveVik.Services.Models.Nomenclature;
using SelveVik.ViewModels.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using SelveVik.Resources.Resx;
using Acr.UserDialogs;

namespace SelveVik.ViewModels.Common
{
    public class AdditionalMainPagesViewModel : BaseViewModel
    {
        public AdditionalMainPagesViewModel(INavigation navigation)
        {
            Navigation = navigation;
            // The command parameter is the tapped item, and OpenPage expects it to be a
            // PageFormList.
            OpenPageCommand = new Command<object>(async (page) => await OpenPage(page));
            // The can-execute delegate always returns true, so exit is never disabled.
            ExitCommand = new Command(async () => await Exit(), () => true);
        }
        /* Properties */

        public System.Windows.Input.ICommand OpenPageCommand { get; set; }
        public Command ExitCommand { get; set; }

        /* Methods */
        private async Task OpenPage(object page)
        {
            try
            {
                // A parameter that isn't a PageFormList leaves formItem null, so the Id access
                // below throws into the catch and an alert is shown.
                var formItem = page as PageFormList;
                Page formPage = CreatePage.CreateContentPage(formItem.Id, new object[] { formItem.Caption });
                await Navigation.PushAsync(formPage);
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, SharedResources.Error, SharedResources.Close);
            }
        }
        private async Task Exit()
        {
            try
            {
                var res = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig
                {
                    Title = "Внимание!",
                    Message = "Желаете ли да излезете от AWMS?",
                    OkText = "Да",
                    CancelText = "Не",
                });

                if (res)
                {
                    // Confirming pops the whole navigation stack to its root page. Cancelling
                    // leaves navigation unchanged.
                    await Navigation.PopToRootAsync();
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, SharedResources.Error, SharedResources.Close);
            }
        }
    }

}

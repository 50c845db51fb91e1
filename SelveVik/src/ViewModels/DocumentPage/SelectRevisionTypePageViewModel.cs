/*
 * Backs the screen where the user picks how to run a revision: each command pushes
 * RevisionDocumentListPage with either RevisionTypes.Article or RevisionTypes.Cell. The shelf
 * option's visibility follows the base class's useShelfs value. Navigation errors are shown as an
 * alert with the exception message instead of being thrown.
 */
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Revisions.Enums;
using SelveVik.ViewModels.Base;
using SelveVik.Views.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage
{
    public class SelectRevisionTypePageViewModel : BaseViewModel
    {
        #region Ctr

        public SelectRevisionTypePageViewModel(INavigation navigation)
        {
            Navigation = navigation;

            RevisionByItemCommand = new Command
            (
           execute: async () =>
           {
               await OpenRevisionByItem();
           },
           canExecute: () =>
           {
               return true;
           });

            RevisionByShelfCommand = new Command
            (
           execute:  async () =>
           {
               await OpenRevisionByShelf();
           },
           canExecute: () =>
           {
               return true;
           });
        }

        #endregion Ctr

        #region Binding Commands

        public Command RevisionByItemCommand { get; set; }

        public Command RevisionByShelfCommand { get; set; }

        #endregion Binding Commands

        /// <summary>
        /// Read-only mirror of useShelfs. It raises no change notification, so the binding gets
        /// whatever value useShelfs has when it reads the property.
        /// </summary>
        public bool IsVisibleBtnRevisionByShelf
        {
            get
            {
                return useShelfs;
            }
        }

        #region Private Methods

        private async Task OpenRevisionByItem()
        {
            try
            {
                await Navigation.PushAsync(new RevisionDocumentListPage(RevisionTypes.Article));
            }
            catch (Exception exp)
            {
                await ShowAlertAsync(exp.Message, SharedResources.Error, SharedResources.Close);
            }
        }

        private async Task OpenRevisionByShelf()
        {
            try
            {
                await Navigation.PushAsync(new RevisionDocumentListPage(RevisionTypes.Cell));
            }
            catch (Exception exp)
            {
                await ShowAlertAsync(exp.Message, SharedResources.Error, SharedResources.Close);
            }
        }
        #endregion Private Methods
    }
}

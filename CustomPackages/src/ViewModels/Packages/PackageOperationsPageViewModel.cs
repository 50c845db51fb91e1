/*
 * Opens one of the package operation pages from a menu. OpenPageCommand passes its parameter to
 * OpenPage, which compares the parameter's text with fixed page names and pushes a new instance of
 * the matching page. Unknown names do nothing, and any exception, including one from a null
 * parameter, is shown as an alert.
 */
using CustomPackages.Views.Packages;
using SelveVik.ViewModels.Base;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace CustomPackages.ViewModels.Packages
{
    public class PackageOperationsPageViewModel : BaseViewModel
    {
        public ICommand OpenPageCommand { get; set; }

        public PackageOperationsPageViewModel(INavigation navigation)
        {
            Navigation = navigation;

            // The parameter is expected to be a page name; each tap creates a fresh page, so no
            // page state carries over between visits.
            OpenPageCommand = new Command<object>(async (page) => await OpenPage(page));
        }

        private async Task OpenPage(object page)
        {
            try
            {
                switch (page.ToString())
                {
                    case "ResizePackagesPage":
                        await Navigation.PushAsync(new ResizePackagesPage());
                        break;
                    case "MergePackagesPage":
                        await Navigation.PushAsync(new MergePackagesPage());
                        break;
                    case "ChangeArticlePackagePage":
                        await Navigation.PushAsync(new ChangeArticlePackagePage());
                        break;
                    case "SearchForArticlesInPackagePage":
                        await Navigation.PushAsync(new SearchForArticlesInPackagePage());
                        break;
                    case "RevisionPackagesPage":
                        await Navigation.PushAsync(new RevisionPackagesPage());
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                await ShowAlertAsync(ex.Message, SelveVik.Resources.Resx.SharedResources.Error, SelveVik.Resources.Resx.SharedResources.Close);
            }
        }
    }
}

/*
 * Backs a menu with three buttons, each pushing a fixed page: location lookup, relocation, or
 * shelf availability. The three commands share one pattern, where any exception thrown while
 * pushing the page is caught and shown as an alert instead of escaping the command. The relocation
 * button's visibility follows the base view model's useShelfs setting.
 */
using SelveVik.Resources.Resx;
using SelveVik.ViewModels.Base;
using SelveVik.Views.Documents.LocationAndRelocation.Location;
using SelveVik.Views.Documents.LocationAndRelocation.Relocation;
using SelveVik.Views.Documents.LocationAndRelocation.ShelfPage;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.ViewModels.DocumentPage
{
	public class SelectLocationRelocationPageViewModel : BaseViewModel
	{
		public SelectLocationRelocationPageViewModel(INavigation navigation)
		{
			Navigation = navigation;

			// The canExecute delegate returns true, so none of the three buttons is ever disabled
			// by its command.
			BtnOpenLocationPageCommand = new Command(async () =>
			{
				await OpenLocationPage();
			}, () => true);

			BtnOpenRelocationPageCommand = new Command(async () =>
			{
				await OpenRelocationPage();
			}, () => true);

            BtnOpenShelfAvailabilityPageCommand = new Command(async () =>
			{
				await OpenShelfAvailabilityPage();
			}, () => true);
		}

		public Command BtnOpenLocationPageCommand { get; set; }
		public Command BtnOpenRelocationPageCommand { get; set; }
		public Command BtnOpenShelfAvailabilityPageCommand { get; set; }

		/// <summary>
		/// Returns useShelfs each time it is read. When that value changes, the binding only
		/// updates if some other code signals that this property changed.
		/// </summary>
		public bool IsVisibleBtnOpenRelocation { get => useShelfs; }

		/// <summary>
		/// Creating the page happens inside the try block, so a failure in the page's constructor
		/// is also shown as an alert.
		/// </summary>
		private async Task OpenLocationPage()
		{
			try
			{
				await Navigation.PushAsync(new LocationPage());
			}
			catch (Exception exception)
			{
				await ShowAlertAsync(exception.Message, SharedResources.Error, SharedResources.Close);
			}
		}

		private async Task OpenRelocationPage()
        {
			try
			{
                await Navigation.PushAsync(new RelocationPage());
			}
			catch (Exception exception)
			{
				await ShowAlertAsync(exception.Message, SharedResources.Error, SharedResources.Close);
			}
		}

		private async Task OpenShelfAvailabilityPage()
        {
			try
			{
                await Navigation.PushAsync(new ShelfAvailabilityPage());
			}
			catch (Exception exception)
			{
				await ShowAlertAsync(exception.Message, SharedResources.Error, SharedResources.Close);
			}
		}
	}
}

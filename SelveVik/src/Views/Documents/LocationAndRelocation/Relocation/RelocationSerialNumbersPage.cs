/*
 * Shows the serial numbers of one item on one shelf and hands a result dictionary back to whoever
 * opened the page. The constructor stores shelfId, itemId and shelfCode before LoadViewModel
 * passes them to RelocationSerialNumbersViewModel. LoadMainControls and LoadEvents then build the
 * layout and bindings against that view model. While the page is visible, barcode scans mark a
 * serial number and delete messages remove one, both through MessagingCenter. A caller gets a Task
 * from ReturnRelocationSerialNumbersPageResult, and pressing the add button completes it with the
 * view model's ItemSerialNumberSource.
 */
using SelveVik.CustomControls.Effects;
using SelveVik.Helpers.Converters;
using SelveVik.UserInterface.ListViews;
using SelveVik.ViewModels.DocumentPage.LocationAndRelocationPage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelveVik.Views.Documents.LocationAndRelocation.Relocation
{
	public class RelocationSerialNumbersPage : Base.BaseContentPage
	{
		protected SearchBar _sbSearchBar;

		protected StackLayout slListView;

		protected Grid gridQuantities;
		private Button btnRelocation;

		protected RelocationSerialNumbersViewModel vm;

		/// <summary>
		/// Pending result for a waiting caller; null when nobody is waiting or once the result has
		/// been delivered.
		/// </summary>
		private TaskCompletionSource<Dictionary<string, string>> _taskCompletionSource;
		private readonly string shelfId;
		private readonly string itemId;
		private readonly string shelfCode;

		public RelocationSerialNumbersPage(string shelfId, string itemId, string shelfCode)
		{
			_sbSearchBar = new SearchBar
			{
				Placeholder = SelveVik.Resources.Resx.SharedResources.SearchBySerialNumber,
				BackgroundColor = (Color)Application.Current.Resources["BackgroundColorPrimary"]
			};

			slListView = new StackLayout { Orientation = StackOrientation.Vertical };

			// Weights .7 and .3 give the columns 70% and 30% of the width. Of the four auto rows,
			// only row 0 is filled here, by the item label spanning both columns.
			gridQuantities = new Grid()
			{
				Padding = new Thickness(8, 8),
				BackgroundColor = Color.White,
				VerticalOptions = LayoutOptions.StartAndExpand,
				ColumnDefinitions =
				{
					new ColumnDefinition{ Width = new GridLength(.7, GridUnitType.Star) },
					new ColumnDefinition{ Width = new GridLength(.3, GridUnitType.Star)}
				},
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto }
				}
			};

			btnRelocation = new Button
			{
				Text = "Добави за релокация",
				Style = (Style)Application.Current.Resources["btnCenter"],
				Margin = new Thickness() { Top = 10, Left = 10, Right = 10, Bottom = 10 },
				BorderColor = Color.Green
			};

			Title = "Серийни номера";
			
			// Must be assigned before LoadViewModel, which passes these fields to the view model.
			// They are readonly, so they stay fixed for the page's life.
			this.shelfId = shelfId;
			this.itemId = itemId;
			this.shelfCode = shelfCode;

			LoadViewModel();
			LoadMainControls();
			LoadEvents();
		}

		protected override void OnAppearing()
		{
			// A scanned code is handed to the view model to mark that serial number.
			MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner",
				 async (obj, param) => await vm.MarkItemSerialNo(param));

			// Delete requests carry a serial number and go to DeleteItemSerialNo; both
			// subscriptions are removed in OnDisappearing.
			MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_DeleteItemSerialNumber_SerialNumbersListView",
				async (obj, param) => await vm.DeleteItemSerialNo(param));

			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");
			MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_DeleteItemSerialNumber_SerialNumbersListView");

			base.OnDisappearing();
		}

		/// <summary>
		/// Load viewModel
		/// </summary>
		protected virtual void LoadViewModel()
		{
			BindingContext = vm = new RelocationSerialNumbersViewModel(Navigation, shelfId, itemId, shelfCode);
		}

		/// <summary>
		/// Each call creates a new TaskCompletionSource, replacing any earlier one, and returns its
		/// Task for the caller to await. If the add button is pressed before any call, the click is
		/// ignored.
		/// </summary>
		public Task<Dictionary<string, string>> ReturnRelocationSerialNumbersPageResult()
		{
			_taskCompletionSource = new TaskCompletionSource<Dictionary<string, string>>();
			return _taskCompletionSource.Task;
		}

		private void SerialNumbersPageTaken(Dictionary<string, string> result)
		{
			// Clearing the field right after SetResult makes later clicks no-ops. Calling
			// SetResult a second time on the same source would throw.
			if (_taskCompletionSource != null)
			{
				_taskCompletionSource.SetResult(result);
				_taskCompletionSource = null;
			}
		}

		/// <summary>
		/// Load main controls 
		/// </summary>
		private void LoadMainControls()
		{

			StackLayout buttonsStackLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				Style = (Style)Application.Current.Resources["mainContentStackLayout"],
				BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
				Children =
				{
					btnRelocation
				}
			};
			RoundCornersEffect.SetCornerRadius(buttonsStackLayout, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));
			// The button container and the quantities grid both get the shared medium corner
			// radius.
			RoundCornersEffect.SetCornerRadius(gridQuantities, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

			Label labelDocumentType = new Label
			{
				TextColor = Color.FromHex("#898e91"),
				FontAttributes = FontAttributes.Bold,
				TextTransform = TextTransform.Uppercase,
				FontSize = 20
			};

			// Shows the view model's ItemId, upper-cased by TextTransform.
			labelDocumentType.SetBinding(Label.TextProperty, nameof(vm.ItemId));

			gridQuantities.Children.Add(labelDocumentType, 0, 0);
			Grid.SetColumnSpan(labelDocumentType, 2);

			//Load ListView for items serial numbers

			LoadDocumentsListViewControls();

			//Marked serial numbers header

			Grid gridHeader = new Grid()
			{
				BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
				ColumnDefinitions =
				{
					new ColumnDefinition{ Width = GridLength.Auto }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto }
				}
			};

			Label labelSKU = new Label
			{
				Text = "Маркирани серийни номера:",
				TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.Start,
				Margin = new Thickness(3, 6, 0, 6)
			};

			gridHeader.Children.Add(labelSKU, 0, 0);

			Frame frameHeader = new Frame
			{
				Style = (Style)Application.Current.Resources["frameListViewStyle"],
				Content = gridHeader
			};

			StackLayout headerContent = new StackLayout
			{
				Style = (Style)Application.Current.Resources["mainContentStackLayout"],
				Children =
				{
					_sbSearchBar,
					gridQuantities,
					buttonsStackLayout,
					frameHeader,
					slListView
				}
			};

			Content = headerContent;
		}

		/// <summary>
		/// Load ListView
		/// </summary>
		protected void LoadDocumentsListViewControls()
		{
			// ItemsSource is read from vm here, so this method depends on LoadViewModel having run
			// before LoadMainControls.
			SerialNumbersListView lvDocuments = new SerialNumbersListView
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start,
				ItemsSource = vm.ItemSerialNumbersCollection
			};

			Frame frameList = new Frame
			{
				Style = (Style)Application.Current.Resources["frameListViewStyle"],
				Content = lvDocuments
			};

			slListView.Children.Add(frameList);
		}

		/// <summary>
		/// Load events
		/// </summary>
		protected virtual void LoadEvents()
		{
			_sbSearchBar.SetBinding(SearchBar.TextProperty, nameof(vm.SearchText));
			_sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, nameof(vm.SearchCommand));
			// As on RelocationPage, the search command receives the bar's own text as its
			// parameter.
			_sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding { Source = _sbSearchBar, Path = nameof(_sbSearchBar.Text) });

			// The button does not close the page; it only delivers the current
			// ItemSerialNumberSource to the caller awaiting
			// ReturnRelocationSerialNumbersPageResult.
			btnRelocation.Clicked += (sender, e) =>
			{
				SerialNumbersPageTaken(vm.ItemSerialNumberSource);
			};
		}
	}
}

/*
 * Builds a Xamarin.Forms page in code for relocating items. It has a search bar, three stacked
 * buttons and a framed list of items with quantities, all driven by a RelocationPageViewModel set
 * as BindingContext. The constructor creates the controls and then calls LoadViewModel,
 * LoadMainControls, LoadEvents, LoadToolBarItems and LoadListViewsControls in that order; the
 * later steps read vm, so the view model must exist first. Search, button commands, button texts
 * and colours, and list visibility all flow through bindings to view-model properties. While the
 * page is shown, scanned barcodes arriving through MessagingCenter go to the view model, and a
 * toolbar item pushes a login page.
 */
using SelveVik.CustomControls.Effects;
using SelveVik.Helpers.Converters;
using SelveVik.Resources.Resx;
using SelveVik.UserInterface.ListViews;
using SelveVik.ViewModels.DocumentPage.LocationAndRelocationPage;
using SelveVik.Views.Login;
using System;
using Xamarin.Forms;

namespace SelveVik.Views.Documents.LocationAndRelocation.Relocation
{
	public class RelocationPage : ContentPage
	{
		public ScrollView scrollView;
		private StackLayout slItemRelocationListView;
		/// <summary>
		/// Created here but not filled until LoadListViewsControls, where its ItemsSource is set to
		/// the view model's collection.
		/// </summary>
		private RecolacationItemsListView lvItemQuantity;
		private SearchBar sbSearchBar;
		private ToolbarItem tbExit;
		private Button btnFromShelf;
		private Button btnToShelf;
		private Button btnRelocation;

		/// <summary>
		/// Same object as BindingContext, kept typed so the scan handler and LoadListViewsControls
		/// can call the view model directly.
		/// </summary>
		private RelocationPageViewModel vm;
		
		public RelocationPage()
		{
			scrollView = new ScrollView()
			{
				Orientation = ScrollOrientation.Vertical,
				VerticalOptions = LayoutOptions.StartAndExpand
			};

			slItemRelocationListView = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.StartAndExpand };
			lvItemQuantity = new RecolacationItemsListView();

			sbSearchBar = new SearchBar
			{
				Placeholder = SharedResources.SearchByCode,
				BackgroundColor = (Color)Application.Current.Resources["BackgroundColorPrimary"]
			};

			btnFromShelf = new Button
			{
				Style = (Style)Application.Current.Resources["btnCenter"],
				Margin = new Thickness() { Top = 20, Left = 10, Right = 10, Bottom = 10 }
			};

			btnToShelf = new Button
			{
				Style = (Style)Application.Current.Resources["btnCenter"],
				Margin = new Thickness() { Top = 0, Left = 10, Right = 10, Bottom = 10 }
			};

			btnRelocation = new Button
			{
				Text = LocationRelocationResources.Relocate,
				Style = (Style)Application.Current.Resources["btnCenter"],
				Margin = new Thickness() { Top = 0, Left = 10, Right = 10, Bottom = 20 },
				BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
				TextColor = Color.White
			};

			Title = LocationRelocationResources.Relocation;

			// Must run first: LoadListViewsControls reads vm.ItemsQuantityCollection, which would
			// throw on a null vm.
			LoadViewModel();
			LoadMainControls();
			LoadEvents();
			LoadToolBarItems();
			LoadListViewsControls();
		}

		protected override async void OnAppearing()
		{
			// Subscribed while the page is visible and removed in OnDisappearing, so a scan
			// reaches this page's view model only when it is on screen.
			// RelocationSerialNumbersPage subscribes to the same message name with its own
			// handler.
			MessagingCenter.Subscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner",
				async (obj, param) => await vm.ScannerBarcodeOperations(param));

			// Clears any leftover search each time the page appears; Text is bound to
			// vm.SearchText in LoadEvents.
			sbSearchBar.Text = null;

			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			MessagingCenter.Unsubscribe<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner");

			base.OnDisappearing();
		}

		/// <summary>
		/// LoadViewModel
		/// </summary>
		protected virtual void LoadViewModel()
		{
			// The page's Navigation is handed over so the view model can push or pop pages itself.
			// The method is virtual, so a subclass can supply another view model, but it must
			// still assign vm.
			BindingContext = vm = new RelocationPageViewModel(Navigation);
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
					btnFromShelf,
					btnToShelf,
					btnRelocation
				}
			};
			// The radius comes from the mediumCornerRadius resource, converted to int for the
			// effect.
			RoundCornersEffect.SetCornerRadius(buttonsStackLayout, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

			StackLayout headerContent = new StackLayout
			{
				Style = (Style)Application.Current.Resources["mainContentStackLayout"],
				Children =
				{
					sbSearchBar,
					buttonsStackLayout
				}
			};

			Content = headerContent;

			//TableView

			Grid gridHeader = new Grid()
			{
				BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
				ColumnDefinitions =
				{
					new ColumnDefinition{ Width = new GridLength(.5, GridUnitType.Star) },
					new ColumnDefinition{ Width = new GridLength(.5, GridUnitType.Star)}
				},
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto }
				}
			};

			Label labelSKU = new Label { Text = "Артикул", TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
				FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(3, 6, 0, 6) };
			Label labelQuantity = new Label { Text = "Кол./Сериен ном.", TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
				FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 6, 0, 6) };

			gridHeader.Children.Add(labelSKU, 0, 0);
			gridHeader.Children.Add(labelQuantity, 1, 0);

			Frame frameHeader = new Frame
			{
				Style = (Style)Application.Current.Resources["frameListViewStyle"],
				Content = gridHeader
			};

			// The header and the list container (see LoadItemsQuantityListViewControls) share
			// ShowItemsQuantity, so they show and hide together.
			frameHeader.SetBinding(IsVisibleProperty, nameof(vm.ShowItemsQuantity));

			//Load ListView for items with quantity

			LoadItemsQuantityListViewControls();

			// Final layout, top to bottom: search bar, buttons, column header, then the list
			// container; it replaces the Content assigned above.
			StackLayout mainContent = new StackLayout
			{
				Style = (Style)Application.Current.Resources["mainContentStackLayout"],
				Children =
				{
					sbSearchBar,
					buttonsStackLayout,
					frameHeader,
					slItemRelocationListView
				}
			};

			Content = mainContent;
		}

		/// <summary>
		/// Load events
		/// </summary>
		protected virtual void LoadEvents()
		{
			sbSearchBar.SetBinding(SearchBar.TextProperty, nameof(vm.SearchText));
			sbSearchBar.SetBinding(SearchBar.SearchCommandProperty, nameof(vm.SearchCommand));
			// The search command gets the bar's own current text as its parameter, bound to the
			// control itself rather than to the view model.
			sbSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding { Source = sbSearchBar, Path = nameof(sbSearchBar.Text) });

			btnFromShelf.SetBinding(Button.CommandProperty, nameof(vm.BtnFromShelfCommand));
			// Text colour follows vm.FromShelfColor through LabelTextColorConverter. The button's
			// command and text also come from the view model, so the page holds no shelf state of
			// its own.
			btnFromShelf.SetBinding(Label.TextColorProperty, new Binding()
			{
				Path = nameof(vm.FromShelfColor),
				Converter = new LabelTextColorConverter()
			});
			btnFromShelf.SetBinding(Button.TextProperty, nameof(vm.FromShelfText));

			btnToShelf.SetBinding(Button.CommandProperty, nameof(vm.BtnToShelfCommand));
			// Same pattern as the from-shelf button, driven by ToShelfColor, ToShelfText and
			// BtnToShelfCommand.
			btnToShelf.SetBinding(Label.TextColorProperty, new Binding()
			{
				Path = nameof(vm.ToShelfColor),
				Converter = new LabelTextColorConverter()
			});
			btnToShelf.SetBinding(Button.TextProperty, nameof(vm.ToShelfText));

			btnRelocation.SetBinding(Button.CommandProperty, nameof(vm.BtnRelocationCommand));
			// The relocate button is visible only while the view model's IsVisibleBtnRelocation is
			// true.
			btnRelocation.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleBtnRelocation));
		}

		/// <summary>
		/// LoadToolBarItems 
		/// </summary>
		private void LoadToolBarItems()
		{
			tbExit = new ToolbarItem
			{
				Text = "Изход",
				Order = ToolbarItemOrder.Secondary,
				Priority = 3,
				IsEnabled = true
			};

			ToolbarItems.Add(tbExit);

			// Pushes a new GoToLogin page on top of the navigation stack instead of popping back.
			tbExit.Clicked += async (sender, e) =>
			{
				await Navigation.PushAsync(new GoToLogin());
			};
		}

		/// <summary>
		/// Load ListView controls
		/// </summary>
		private void LoadListViewsControls()
		{
			// Runs last in the constructor, after LoadViewModel has set vm and LoadMainControls
			// has placed the list inside its frame.
			lvItemQuantity.ItemsSource = vm.ItemsQuantityCollection;
		}

		/// <summary>
		/// Load ItemsQuantity Cell controls
		/// </summary>
		protected virtual void LoadItemsQuantityListViewControls()
		{
			Frame frameList = new Frame
			{
				Style = (Style)Application.Current.Resources["frameListViewStyle"],
				Content = lvItemQuantity
			};

			// The list is wrapped in a frame inside slItemRelocationListView, whose visibility is
			// bound to ShowItemsQuantity.
			slItemRelocationListView.Children.Add(frameList);
			slItemRelocationListView.SetBinding(IsVisibleProperty, nameof(vm.ShowItemsQuantity));
		}
	}
}

/*
 * Builds a page where the user enters a source box and a target box and then triggers the transfer
 * command. Text typed into the two entries flows two-way into the view model, and pressing return
 * on an entry runs its matching view-model command. The value labels beside each caption show the
 * box numbers the view model reports back. The view model can also ask the page to move keyboard
 * focus to either entry through two events, which the page subscribes to each time it appears.
 */
using System;
using CustomPackages.ViewModels.Packages;
using CustomPackages.Resources;
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using FAIconOperations = SelveVik.Helpers.Fonts.FAOperations;
using SelveVik.Views.Base;
using Xamarin.Forms;
using UserDialogs = Acr.UserDialogs.UserDialogs;

namespace CustomPackages.Views.Packages
{
	public class MergePackagesPage : BaseContentPage
	{
		#region Widgets
		/// <summary>
		/// Kept as fields, unlike the other controls, because the focus handlers call Focus() on
		/// them after the layout has been built.
		/// </summary>
		private CustomEntry enFromBox;
		private CustomEntry enToBox;

		#endregion

		#region Fields
		/// <summary>
		/// Created once in LoadViewModel and also set as the page's BindingContext, so every
		/// binding below resolves against it through inheritance.
		/// </summary>
		private MergePackagesPageViewModel vm;
		#endregion

		#region Constructor

		/// <summary>
		/// The view model is created before the controls are built. OnAppearing later subscribes to
		/// vm's events, so vm must already be non-null by then.
		/// </summary>
		public MergePackagesPage()
		{
			Title = PackagesResource.MergePackages;
			LoadViewModel();
			LoadMainControls();
			LoadEvents();
		}

		#endregion

		#region Load Methods

		protected override void OnAppearing()
		{
			// Subscribes on every appearance, so the view model can ask for focus on either entry
			// while the page is shown.
			vm.FocusFromBoxSearchBar += FocusFromBoxEntry;
			vm.FocusToBoxSearchBar += FocusToBoxEntry;

			//Focus control
			FocusFromBoxEntry(true);
			// FocusFromBoxEntry(true) only queues a delayed focus, so the source entry actually
			// gets focus after base.OnAppearing has run.
			base.OnAppearing();
		}

		private void LoadViewModel()
		{
			BindingContext = vm = new MergePackagesPageViewModel(Navigation);
		}

		private void LoadMainControls()
		{
			// Info banner: two auto-sized columns, with the icon on the left and the guide text on
			// the right, in a single row.
			var grdInfoGuideDialog = new Grid
			{
				Padding = new Thickness(5, 5),
				BackgroundColor = Color.White,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Auto }
				},

				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto }
				}
			};
			// The radius comes from the shared mediumCornerRadius resource, converted to int. The
			// same value rounds the banner, the grid and the card stack.
			RoundCornersEffect.SetCornerRadius(grdInfoGuideDialog, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

			var imgInfo = new Image
			{
				Source = FAIconOperations.GetFontImageSource(
					"\xf05a", (Color)Application.Current.Resources["colorAccentLightBlue"], 28),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				WidthRequest = 20,
				HeightRequest = 20
			};

			var lblInfoMessage = new Label
			{
				Text = PackagesResource.MergePackagesPageInfoMsg,
				LineHeight = 1,
				FontSize = 15,
				LineBreakMode = LineBreakMode.WordWrap
			};

			grdInfoGuideDialog.Children.Add(imgInfo, 0, 0);
			grdInfoGuideDialog.Children.Add(lblInfoMessage, 1, 0);

			// Two 0.5-star columns split the width into equal halves. The four auto rows hold, in
			// order, the source caption, the source entry, the target caption and the target
			// entry.
			var grdMain = new Grid
			{
				Padding = new Thickness(8, 8),
				BackgroundColor = Color.White,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }
				},

				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
				},
				VerticalOptions = LayoutOptions.StartAndExpand
			};
			RoundCornersEffect.SetCornerRadius(grdMain, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

			var lblFromBox = new Label
			{
				Text = PackagesResource.FromBox + ":",
				FontSize = 17,
				TextColor = (Color)Application.Current.Resources["textColorPrimary"]
			};

			var lblFromBoxValue = new Label
			{
				FontSize = 17,
				TextColor = (Color)Application.Current.Resources["ColorAccentLightBlue"]
			};
			// One-way: the label only displays FromBoxNo from the view model and is separate from
			// the text the user types.
			lblFromBoxValue.SetBinding(Label.TextProperty, new Binding(nameof(vm.FromBoxNo), BindingMode.OneWay));

			// TabIndex 0 and ReturnType Next mark this as the first of the two inputs.
			enFromBox = new CustomEntry()
			{

				FontSize = 17,
				TextColor = Color.FromHex("#898e91"),
				CornerRadius = 6,
				Keyboard = Keyboard.Default,
				IsCurvedCornersEnabled = true,
				BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
				HeightRequest = 38,
				PlaceholderColor = Color.Gray,
				FontAttributes = FontAttributes.Bold,
				TabIndex = 0,
				Placeholder = PackagesResource.SearchByBoxNo,
				ReturnType = ReturnType.Next
			};
			// The two-way binding pushes typed text into FromBoxValue and also shows any value the
			// view model sets. Pressing return executes FromBoxCommand.
			enFromBox.SetBinding(Entry.TextProperty, new Binding(nameof(vm.FromBoxValue), BindingMode.TwoWay));
			enFromBox.SetBinding(Entry.ReturnCommandProperty, nameof(vm.FromBoxCommand));

			var lblToBox = new Label
			{
				Text = PackagesResource.ToBox + ":",
				FontSize = 17,
				TextColor = (Color)Application.Current.Resources["textColorPrimary"]
			};

			var lblToBoxValue = new Label
			{
				FontSize = 17,
				TextColor = (Color)Application.Current.Resources["ColorAccentLightBlue"]
			};
			lblToBoxValue.SetBinding(Label.TextProperty, new Binding(nameof(vm.ToBoxNo), BindingMode.OneWay));

			// TabIndex 1 and ReturnType Done make this the last input on the page.
			enToBox = new CustomEntry()
			{
				FontSize = 17,
				TextColor = Color.FromHex("#898e91"),
				CornerRadius = 6,
				Keyboard = Keyboard.Default,
				IsCurvedCornersEnabled = true,
				BorderColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
				HeightRequest = 38,
				PlaceholderColor = Color.Gray,
				FontAttributes = FontAttributes.Bold,
				TabIndex = 1,
				Placeholder = PackagesResource.SearchByBoxNo,
				ReturnType = ReturnType.Done
			};
			// Wired the same way as the source entry, but against ToBoxValue and ToBoxCommand.
			enToBox.SetBinding(Entry.TextProperty, new Binding(nameof(vm.ToBoxValue), BindingMode.TwoWay));
			enToBox.SetBinding(Entry.ReturnCommandProperty, nameof(vm.ToBoxCommand));

			grdMain.Children.Add(lblFromBox, 0, 0);
			grdMain.Children.Add(lblFromBoxValue, 1, 0);
			grdMain.Children.Add(enFromBox, 0, 1);
			// Entries span both columns to fill the grid width, while each caption shares its row
			// with its value label.
			Grid.SetColumnSpan(enFromBox, 2);
			grdMain.Children.Add(lblToBox, 0, 2);
			grdMain.Children.Add(lblToBoxValue, 1, 2);
			grdMain.Children.Add(enToBox, 0, 3);
			Grid.SetColumnSpan(enToBox, 2);

			var stlMain = new StackLayout
			{
				VerticalOptions = LayoutOptions.StartAndExpand,
				Style = (Style)Application.Current.Resources["mainContentStackLayout"],
				BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
				Children =
				{
					grdMain
				}
			};
			RoundCornersEffect.SetCornerRadius(stlMain, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

			// Runs EditCommand and is shown only while IsVisibleBtnMergePackage is true.
			var btnEdit = new Button
			{
				Text = PackagesResource.TransferPackage,
				TextTransform = TextTransform.Uppercase,
				FontSize = 14,
				Margin = new Thickness { Bottom = 15 },
				Padding = new Thickness { Top = 5, Left = 5, Right = 5, Bottom = 5 },
				BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"],
				TextColor = Color.White,
				CornerRadius = 6,
				HeightRequest = 38,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.EndAndExpand
			};
			btnEdit.SetBinding(Button.CommandProperty, nameof(vm.EditCommand));
			btnEdit.SetBinding(IsVisibleProperty, nameof(vm.IsVisibleBtnMergePackage));

			// EndAndExpand here and on the button pushes the action to the bottom of the page,
			// below the rounded card.
			var stlAcceptOrder = new StackLayout
			{
				VerticalOptions = LayoutOptions.EndAndExpand,
				Children =
				{
					btnEdit
				}
			};

			// The children stack top to bottom in this order: banner, input card, action button.
			var stlMain_Last = new StackLayout
			{
				Style = (Style)Application.Current.Resources["mainContentStackLayout"],
				Children =
				{
					grdInfoGuideDialog,
					stlMain,
					stlAcceptOrder
				}
			};

			Content = stlMain_Last;
		}

		private void LoadEvents()
		{
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Acts only when the event argument is true and ignores false. The call is posted to the
		/// main thread and waits 250 ms before calling Focus() on the source entry.
		/// </summary>
		private void FocusFromBoxEntry(bool obj)
		{
			if (obj)
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await System.Threading.Tasks.Task.Delay(250);
					enFromBox.Focus();
				});
			}
		}

		/// <summary>
		/// Same behaviour as FocusFromBoxEntry, but for the target entry.
		/// </summary>
		private void FocusToBoxEntry(bool obj)
		{
			if (obj)
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await System.Threading.Tasks.Task.Delay(250);
					enToBox.Focus();
				});
			}
		}

		#endregion
	}
}

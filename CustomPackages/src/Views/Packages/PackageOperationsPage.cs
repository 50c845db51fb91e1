/*
 * Shows a scrollable menu of five buttons, each leading to a different package operation page. All
 * the buttons run the same view-model command and differ only in the fixed string passed as its
 * parameter, which names a page. The constructor first builds the buttons, then creates the view
 * model, lays out the buttons and wires their commands. LoadViewModel and LoadEvents are virtual,
 * so a subclass can replace the view model or the command wiring.
 */
using System;
using CustomPackages.ViewModels.Packages;
using CustomPackages.Resources;
using SelveVik.CustomControls;
using SelveVik.CustomControls.Effects;
using SelveVik.Views.Base;
using Xamarin.Forms;
using UserDialogs = Acr.UserDialogs.UserDialogs;

namespace CustomPackages.Views.Packages
{
	public class PackageOperationsPage : BaseContentPage
	{
		#region Widgets

		/// <summary>
		/// Kept as fields because they are created in the constructor and used again by both
		/// LoadMainControls and LoadEvents.
		/// </summary>
		private Button btnResizePackages;
		private Button btnMergePackages;
		private Button btnChangeArticlePackage;
		private Button btnSearchForArticlesInPackage;
		private Button btnRevisionPackages;

		#endregion

		#region Constructor

		/// <summary>
		/// The caller supplies pageTitle; it is not read from resources. The buttons must exist
		/// before LoadMainControls adds them and LoadEvents binds them, which is why they are built
		/// first.
		/// </summary>
		public PackageOperationsPage(string pageTitle)
		{
			#region Widget Definitions

			//✅ Button for forwarding to resize packages page
			btnResizePackages = new Button
			{
				Text = PackagesResource.ResizePackages,
				Style = (Style)Application.Current.Resources["btnCenter"],
				Margin = new Thickness { Top = 0, Left = 10, Right = 10, Bottom = 10 }
			};

			//✅ Button for forwarding to merge packages page
			btnMergePackages = new Button
			{
				Text = PackagesResource.MergePackages,
				Style = (Style)Application.Current.Resources["btnCenter"],
				Margin = new Thickness { Top = 0, Left = 10, Right = 10, Bottom = 10 }
			};

			//✅ Button for forwarding to change article packages page
			btnChangeArticlePackage = new Button
			{
				Text = PackagesResource.ChangeArticlePackage,
				Style = (Style)Application.Current.Resources["btnCenter"],
				Margin = new Thickness { Top = 0, Left = 10, Right = 10, Bottom = 10 }
			};

			//✅ Button for forwarding to search for articles in the packages page
			btnSearchForArticlesInPackage = new Button
			{
				Text = PackagesResource.SearchForArticlesInPackage,
				Style = (Style)Application.Current.Resources["btnCenter"],
				Margin = new Thickness { Top = 0, Left = 10, Right = 10, Bottom = 10 }
			};

			//✅ Button for forwarding to revision packages page
			btnRevisionPackages = new Button
			{
				Text = PackagesResource.RevisionPackages,
				Style = (Style)Application.Current.Resources["btnCenter"],
				Margin = new Thickness { Top = 0, Left = 10, Right = 10, Bottom = 10 }
			};

			#endregion

			#region Initialize Page

			Title = pageTitle;
			LoadViewModel();
			LoadMainControls();
			LoadEvents();

			#endregion
		}

		#endregion

		#region Fields

		/// <summary>
		/// Assigned in LoadViewModel. It is also the page's BindingContext, which the button
		/// command bindings resolve against.
		/// </summary>
		private PackageOperationsPageViewModel vm;
		#endregion

		#region Load Methods

		/// <summary>
		/// Virtual and called from the constructor, so an override runs before the body of a
		/// subclass's own constructor.
		/// </summary>
		protected virtual void LoadViewModel()
		{
			BindingContext = vm = new PackageOperationsPageViewModel(Navigation);
		}

		/// <summary>
		/// Buttons appear on screen in the order they are added here. The stack is wrapped in a
		/// ScrollView so the list can scroll when it is taller than the screen.
		/// </summary>
		private void LoadMainControls()
		{
			//🧾 StackLayout for Window Controls 
			var stlWindowsControls = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				Style = (Style)Application.Current.Resources["mainContentStackLayout"],
				BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
				Padding = new Thickness { Top = 20, Left = 0, Right = 0, Bottom = 10 }
			};
			RoundCornersEffect.SetCornerRadius(stlWindowsControls, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

			stlWindowsControls.Children.Add(btnResizePackages);
			stlWindowsControls.Children.Add(btnMergePackages);
			stlWindowsControls.Children.Add(btnChangeArticlePackage);
			stlWindowsControls.Children.Add(btnSearchForArticlesInPackage);
			stlWindowsControls.Children.Add(btnRevisionPackages);

			var scrContent = new ScrollView
			{
				Content = stlWindowsControls
			};

			Content = scrContent;
		}

		/// <summary>
		/// Each button binds Command to the single OpenPageCommand and sets CommandParameter with
		/// SetValue, which gives a constant rather than a binding. These strings are the only thing
		/// that tells the buttons apart, so renaming a target page means changing the matching
		/// string here.
		/// </summary>
		protected virtual void LoadEvents()
		{
			btnResizePackages.SetBinding(Button.CommandProperty, nameof(vm.OpenPageCommand));
			btnResizePackages.SetValue(Button.CommandParameterProperty, "ResizePackagesPage");

			btnMergePackages.SetBinding(Button.CommandProperty, nameof(vm.OpenPageCommand));
			btnMergePackages.SetValue(Button.CommandParameterProperty, "MergePackagesPage");

			btnChangeArticlePackage.SetBinding(Button.CommandProperty, nameof(vm.OpenPageCommand));
			btnChangeArticlePackage.SetValue(Button.CommandParameterProperty, "ChangeArticlePackagePage");

			btnSearchForArticlesInPackage.SetBinding(Button.CommandProperty, nameof(vm.OpenPageCommand));
			btnSearchForArticlesInPackage.SetValue(Button.CommandParameterProperty, "SearchForArticlesInPackagePage");

			btnRevisionPackages.SetBinding(Button.CommandProperty, nameof(vm.OpenPageCommand));
			btnRevisionPackages.SetValue(Button.CommandParameterProperty, "RevisionPackagesPage");
		}

		#endregion
	}
}

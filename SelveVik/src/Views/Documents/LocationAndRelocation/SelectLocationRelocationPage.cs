/*
 * Builds a menu page of three centered buttons in a rounded, vertically centered stack layout,
 * each bound to a command on a view model that is created with the page's Navigation. The
 * constructor creates the buttons and sets the title, then runs LoadViewModel, LoadMainControls
 * and LoadEvents in that order, and all three rely on the buttons already existing. The relocation
 * and shelf-availability buttons bind their visibility to the same view-model flag, so they always
 * show or hide together.
 */
using SelveVik.Resources.Resx;
using SelveVik.ViewModels.DocumentPage;
using SelveVik.Views.Base;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SelveVik.Views.Documents.LocationAndRelocation
{
    public class SelectLocationRelocationPage : BaseContentPage
    {
        #region === Controls ===
        /// <summary>
        /// These fields are set in the constructor before LoadMainControls and LoadEvents run, and
        /// both of those methods dereference them.
        /// </summary>
        private Button btnLocation;
        private Button btnRelocation;
        private Button btnShelfAvailability;
        #endregion

        /// <summary>
        /// Holds the same instance that is assigned to BindingContext, and every binding in
        /// LoadEvents resolves against it.
        /// </summary>
        private SelectLocationRelocationPageViewModel vm;

        public SelectLocationRelocationPage()
        {
            btnLocation = new Button
            {
                Text = LocationRelocationResources.Location,
                Style = (Style)Application.Current.Resources["btnCenter"],
                Margin = new Thickness
                {
                    Top = 0,
                    Left = 10,
                    Right = 10,
                    Bottom = 10
                }
            };

            btnRelocation = new Button
            {
                Text = LocationRelocationResources.Relocation,
                Style = (Style)Application.Current.Resources["btnCenter"],
                Margin = new Thickness
                {
                    Top = 0,
                    Left = 10,
                    Right = 10,
                    Bottom = 10
                }
            };

            btnShelfAvailability = new Button
            {
                Text = "Наличност рафт",
                Style = (Style)Application.Current.Resources["btnCenter"],
                Margin = new Thickness
                {
                    Top = 0,
                    Left = 10,
                    Right = 10,
                    Bottom = 10
                }
            };

            Title = LocationRelocationResources.Location_Relocation;

            // The buttons must exist before these calls, because LoadMainControls adds them as
            // children and LoadEvents calls SetBinding on them. The two virtual methods run from
            // the constructor, so an override executes before the subclass constructor body does.
            this.LoadViewModel();
            this.LoadMainControls();
            this.LoadEvents();
        }

        protected virtual void LoadViewModel()
        {
            // Navigation is passed so the view model's commands can push the target pages.
            BindingContext = vm = new SelectLocationRelocationPageViewModel(Navigation);
        }

        private void LoadMainControls()
        {
            StackLayout mainStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                Padding = new Thickness
                {
                    Top = 20,
                    Left = 0,
                    Right = 0,
                    Bottom = 10
                },
                Children =
                {
                    btnLocation,
                    btnRelocation,
                    btnShelfAvailability
                }
            };

            // The ResourceDictionary indexer throws if the key is absent, and Convert.ToInt32
            // rounds a fractional resource value to an integer.
            int buttonCornerRadius = Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]);
            // The rounded corners are applied to the whole stack layout, not to each button.
            SelveVik.CustomControls.Effects.RoundCornersEffect.SetCornerRadius(mainStackLayout, buttonCornerRadius);

            Content = mainStackLayout;
        }

        protected virtual void LoadEvents()
        {
            btnLocation.SetBinding(Button.CommandProperty, new Binding("BtnOpenLocationPageCommand"));
            btnRelocation.SetBinding(Button.CommandProperty, new Binding("BtnOpenRelocationPageCommand"));
            // The relocation button's visibility follows IsVisibleBtnOpenRelocation.
            btnRelocation.SetBinding(Button.IsVisibleProperty, new Binding("IsVisibleBtnOpenRelocation"));

            btnShelfAvailability.SetBinding(Button.CommandProperty, new Binding("BtnOpenShelfAvailabilityPageCommand"));
            // This reuses IsVisibleBtnOpenRelocation instead of a flag of its own, so this
            // button's visibility always matches the relocation button's.
            btnShelfAvailability.SetBinding(Button.IsVisibleProperty, new Binding("IsVisibleBtnOpenRelocation"));

        }
    }
}

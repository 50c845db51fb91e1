/*
 * Builds a two-button selection page whose buttons run RevisionByItemCommand and
 * RevisionByShelfCommand on a view model created with the page's Navigation. The buttons are
 * created in the constructor before the view model, the layout and the bindings are set up in
 * sequence. Only the second button's visibility is bound, so the first is always shown.
 */
using SelveVik.Resources.Resx;
using SelveVik.ViewModels.DocumentPage;
using SelveVik.Views.Base;
using System;
using Xamarin.Forms;

namespace SelveVik.Views.Documents.LocationAndRelocation
{
    public class SelectRevisionTypePage : BaseContentPage
    {
        #region === Controls ===
        private Button btnRevisionByItem;
        private Button btnRevisionByShelf;
        #endregion

        /// <summary>
        /// This is the same instance as BindingContext, and every binding in LoadEvents resolves
        /// against it.
        /// </summary>
        private SelectRevisionTypePageViewModel vm;

        public SelectRevisionTypePage()
        {
            btnRevisionByItem = new Button
            {
                Text = "Ревизия по артикул",
                Style = (Style)Application.Current.Resources["btnCenter"],
                Margin = new Thickness
                {
                    Top = 0,
                    Left = 10,
                    Right = 10,
                    Bottom = 10
                }
            };

            btnRevisionByShelf = new Button
            {
                Text = "Ревизия по рафт",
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

            // The order matters: LoadMainControls places the buttons created above, and LoadEvents
            // binds them, so running it before they exist would throw.
            this.LoadViewModel();
            this.LoadMainControls();
            this.LoadEvents();
        }

        protected virtual void LoadViewModel()
        {
            // Navigation is handed over so the commands can open the next page.
            BindingContext = vm = new SelectRevisionTypePageViewModel(Navigation);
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
                    btnRevisionByItem,
                    btnRevisionByShelf,
                }
            };


            // This throws if the resource key is missing, and a fractional value is rounded to an
            // integer.
            int buttonCornerRadius = Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]);
            SelveVik.CustomControls.Effects.RoundCornersEffect.SetCornerRadius(mainStackLayout, buttonCornerRadius);


            Content = mainStackLayout;
        }

        protected virtual void LoadEvents()
        {
            btnRevisionByItem.SetBinding(Button.CommandProperty, new Binding("RevisionByItemCommand"));
            btnRevisionByShelf.SetBinding(Button.CommandProperty, new Binding("RevisionByShelfCommand"));
            // When IsVisibleBtnRevisionByShelf is false, only the by-item button is left on the
            // page.
            btnRevisionByShelf.SetBinding(Button.IsVisibleProperty, new Binding("IsVisibleBtnRevisionByShelf"));

        }
    }

}

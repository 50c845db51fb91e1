using SelveVik.CustomControls.Effects;
using SelveVik.Models;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models;
using SelveVik.UserInterface.ListViews;
using SelveVik.ViewModels.Base;
using SelveVik.Views.Base;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SelveVik.Views.Base
{
    public class BaseDocumentListPage : BaseContentPage
    {
        #region Controls
        protected Xamarin.Forms.SearchBar _sbSearchBar;

        /// <summary>
        /// Buttons Control - SHOULD BE OVERRIDE AT INHERIT PAGES
        /// </summary>
        protected StackLayout slButtons;

        /// <summary>
        /// List View Control
        /// </summary>
        protected Xamarin.Forms.StackLayout slListView;
        #endregion

        #region Constructor
        /// <summary>
        /// Runs the virtual load hooks in order. The view model comes first, then the layout that
        /// calls LoadButtonsControls and LoadDocumentsListViewControls, and events last. Overrides
        /// run before the derived constructor body, so they cannot rely on fields set there.
        /// </summary>
        public BaseDocumentListPage()
        {
            _sbSearchBar = new SearchBar
            {
                Placeholder = SharedResources.SearchByDocumentNumber,
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BackgroundColorPrimary"]
            };

            slButtons = new StackLayout { Orientation = StackOrientation.Horizontal };
            slListView = new StackLayout{ Orientation = StackOrientation.Horizontal };

            LoadViewModel();
            LoadMainControls();
            LoadEvents();
        }
        #endregion

        #region Load Design Elements Methods
        /// <summary>
        /// Empty by default. A derived page must create and bind its view model here, before the
        /// controls are loaded.
        /// </summary>
        protected virtual void LoadViewModel() { }

        // Load Main Page Design Elements Method
        private void LoadMainControls()
        {
            LoadButtonsControls();

            // The buttons sit in a horizontal scroll view, so a wide button row can be scrolled
            // instead of being cut off.
            ScrollView scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
            };
            scrollView.Content = new StackLayout
            {
                Children = {
                    slButtons
                }
            };
            LoadDocumentsListViewControls();

            Content = new StackLayout
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["mainContentStackLayout"],
                Children = {
                    _sbSearchBar,
                    scrollView,
                    slListView,
                }
            };
        }

        /// <summary>
        /// Load Page Buttons Controls - SHOULD BE OVERRIDE ONLY AT FIRST LEVEL INHERIT PAGES
        /// </summary>
        protected virtual void LoadButtonsControls() { }

        /// <summary>
        /// Load List View Controls, Should be override at the inherit pages
        /// </summary>
        protected virtual void LoadDocumentsListViewControls() { }

        /// <summary>
        /// Self Explaining
        /// </summary>
        protected virtual void LoadEvents() {  }
        #endregion
    }
}

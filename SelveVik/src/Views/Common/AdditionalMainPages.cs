/*
 * Builds a menu page from the locally cached list of additional main page forms, with one button
 * per form followed by an exit button. The constructor's order matters. LoadViewModel must run
 * before LoadMainControls, because each generated button takes vm.OpenPageCommand directly and
 * passes its PageFormList as the command parameter. LoadEvents binds the exit button by path to
 * ExitCommand on the binding context that LoadViewModel set.
 */
using SelveVik.CustomControls.Effects;
using SelveVik.Resources.Resx;
using SelveVik.Services.Models.Nomenclature;
using SelveVik.ViewModels.Common;
using SelveVik.Views.Base;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SelveVik.Views.Common
{
    public class AdditionalMainPages : BaseContentPage
    {
        /// <summary>
        /// Created as a field so that LoadMainControls can append it and LoadEvents can bind its
        /// command. It always sits below all form buttons.
        /// </summary>
        Button btnExit = new Button { Text = SharedResources.Exit, Style = (Style)Application.Current.Resources["btnCenter"], Margin = new Thickness { Top = 0, Left = 10, Right = 10, Bottom = 10 } };

        AdditionalMainPagesViewModel vm;

        public AdditionalMainPages()
        {
            Title = SharedResources.Other;

            // This must precede LoadMainControls, which reads vm.OpenPageCommand.
            LoadViewModel();

            LoadMainControls();

            LoadEvents();
        }
        protected virtual void LoadViewModel()
        {
            BindingContext = vm = new AdditionalMainPagesViewModel(this.Navigation);
        }

        void LoadMainControls()
        {

            var contentLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)Application.Current.Resources["mainContentStackLayout"],
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                Padding = new Thickness { Top = 20, Left = 0, Right = 0, Bottom = 10 }
            };

            RoundCornersEffect.SetCornerRadius(contentLayout, Convert.ToInt32(Application.Current.Resources["mediumCornerRadius"]));

            List<PageFormList> pageForms = AWMSData.LocalData.AllPageForms.АdditionalМainPagesForms;

            // With an empty list, the layout holds only the exit button.
            if (pageForms.Count > 0)
            {
                foreach (PageFormList pageForm in pageForms)
                {
                    contentLayout.Children.Add(new Button
                    {
                        Text = pageForm.Caption,
                        Style = (Style)Application.Current.Resources["btnCenter"],
                        Margin = new Thickness { Top = 0, Left = 10, Right = 10, Bottom = 10 },
                        Command = vm.OpenPageCommand,
                        CommandParameter = pageForm
                    });
                }
            }

            contentLayout.Children.Add(btnExit);

            // The ScrollView lets a long list of form buttons scroll.
            this.Content = new ScrollView()
            {
                Content = contentLayout
            };
        }

        protected virtual void LoadEvents()
        {
            // The path is resolved against the BindingContext assigned in LoadViewModel, not
            // against vm directly.
            btnExit.SetBinding(Button.CommandProperty, "ExitCommand");
        }
    }
}

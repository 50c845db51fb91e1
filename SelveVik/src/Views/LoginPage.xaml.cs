/*
 * Login screen code-behind: binds a view model built with this page's navigation, refreshes its
 * services then business groups whenever the page appears, and starts login from the password
 * entry or the button.
 */
using SelveVik.ViewModels.LoginPage;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelveVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        readonly LoginPageViewModel vm;

        public LoginPage ()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = vm = new LoginPageViewModel(Navigation);

            // Pressing return in the password entry logs in, the same as the login button.
            tbPassword.Completed += async (sender, e) => await vm.LogIn();

            ddUsers.SelectedIndexChanged += DdUsers_SelectedIndexChanged;
        }


        protected override async void OnAppearing()
        {
            await vm.UpdateServices();
            await vm.PopulateBusinessGroups();
            base.OnAppearing();
        }

        private void DdUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index -1 means nothing is selected, so focus moves to the password only once a user
            // is picked.
            if (ddUsers.SelectedIndex > -1)
            {
                tbPassword.Focus();
            }
        }

        private async void OnLoginClicked(object sender, EventArgs e)
        {
            await vm.LogIn();
        }
    }
}

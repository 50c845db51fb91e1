/*
 * Loads the compiled XAML layout, then builds the settings view model from this page's navigation
 * and binds the page to it.
 */
using SelveVik.ViewModels.LoginPage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelveVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        private readonly SettingsPageViewModel vm;
        public SettingsPage()
        {
            InitializeComponent();
            // The view model is created after InitializeComponent, and the field holds the same
            // instance as the BindingContext.
            this.BindingContext = vm = new SettingsPageViewModel(this.Navigation);
        }
    }
}

/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML layout and sets a fixed title.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelveVik.Views.Base
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseDocumentPage : ContentPage
    {
        public BaseDocumentPage()
        {
            InitializeComponent();
            // Set after InitializeComponent, so this overrides any Title the XAML assigns.
            Title = "Доставки";
        }
    }
}

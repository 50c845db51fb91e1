/*
 * Content view with no logic of its own; its layout comes from paired, compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelveVik.Views.Base
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseGetDocumentPage : ContentView
    {
        public BaseGetDocumentPage()
        {
            // Builds the children declared in XAML; skipping it leaves the view empty.
            InitializeComponent();
        }
    }
}

/*
 * Sets up a badge view that sits at the top-right of its container, one unit in from the top and
 * right edges, colored by the app's "colorAccentLightBlue" resource.
 */
using Xamarin.Forms;

namespace SelveVik.UserInterface
{
    public class BadgeInButtonCustom : SelveVik.CustomControls.BadgeView
    {
        public BadgeInButtonCustom()
        {
            BadgeColor = (Color)(Xamarin.Forms.Application.Current.Resources["colorAccentLightBlue"]);
            VerticalOptions = LayoutOptions.Start;
            HorizontalOptions = LayoutOptions.End;
            Margin = new Thickness() { Top = 1, Right = 1 };
        }
    }
}

/*
 * Sets up a grid with zero spacing and one auto-sized row and column, so children added without a
 * position share that cell and draw over each other.
 */
using Xamarin.Forms;

namespace SelveVik.UserInterface
{
    public class GridButtonWithBadgeCustom : Xamarin.Forms.Grid
    {
        public GridButtonWithBadgeCustom()
        {
            RowSpacing = 0;
            ColumnSpacing = 0;
            VerticalOptions = LayoutOptions.StartAndExpand;
            this.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            this.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
        }
    }
}

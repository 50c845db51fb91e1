/*
 * Builds a list of shelf movements where each row shows a shelf code in bold, a quantity and a
 * date. All three are centred in their cells and bound to the item's ShelfCode, Quantity and Date
 * properties. The list has no header, and the row background and separator colours are read from
 * application resources.
 */
using Xamarin.Forms;

namespace SelveVik.UserInterface.ListViews
{
    public class ShelfMovementListView : ListView
    {
        public ShelfMovementListView()
        {
            this.ItemTemplate = new DataTemplate(() =>
            {
                // The row grid uses a 70/30 column split and one auto-height row, so each cell is
                // as tall as its tallest label plus the labels' 6-unit top and bottom margins.
                Grid layout = new Grid
                {
                    BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],

                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) }
                    },

                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                Label label_ShelfCode = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 6, 0, 6)
                };
                label_ShelfCode.SetBinding(Label.TextProperty, new Binding("ShelfCode"));

                Label label_Quantity = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 6, 0, 6)
                };
                label_Quantity.SetBinding(Label.TextProperty, new Binding("Quantity"));

                Label label_Date = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 6, 0, 6),
                };
                // No StringFormat is set on this binding, so the text is the bound Date value
                // converted as is.
                label_Date.SetBinding(Label.TextProperty, new Binding("Date"));

                //Add children
                layout.Children.Add(label_ShelfCode, 0, 0);
                layout.Children.Add(label_Quantity, 1, 0);
                layout.Children.Add(label_Date, 2, 0);

                ViewCell viewCellShelfAvailability = new ViewCell
                {
                    View = layout
                };
                return viewCellShelfAvailability;
            });
            // Uneven rows let each cell take the height of its content rather than a fixed row
            // height.
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.Default;
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
        }
    }
}

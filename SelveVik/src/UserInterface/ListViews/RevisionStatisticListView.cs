/*
 * Defines a ListView for per-item statistics. Each row is a one-row grid with the bold item id in
 * the wider left column and a short formatted quantity centered on the right. Colors are read from
 * application resources each time a cell is built, so a missing key or a value that is not a Color
 * throws at that point.
 */
using Xamarin.Forms;

namespace SelveVik.UserInterface.ListViews
{
    public class RevisionStatisticListView : ListView
    {
        public RevisionStatisticListView()
        {
            var revLineTemplate = new DataTemplate(() => {
                // The 0.70 and 0.30 star widths give the id 70 percent of the usable width, for
                // example 210 of 300 units, leaving 90 for the quantity.
                Grid grid = new Grid
                {
                    BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(0.70, GridUnitType.Star)},
                        new ColumnDefinition { Width = new GridLength(0.30, GridUnitType.Star)},
                    },
                    RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto},
                        }
                };

                Label lblItemNo = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],                    
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(3, 6, 0, 6)                    
                };
                lblItemNo.SetBinding(Label.TextProperty, "ItemId");

                Label lblquantity = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],                    
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 6, 0, 6)
                };
                lblquantity.SetBinding(Label.TextProperty, "QuantityShortFormatted");

                grid.Children.Add(lblItemNo, 0, 0);
                grid.Children.Add(lblquantity, 1, 0);

                return new ViewCell
                {
                    View = grid
                };
            });

            ItemTemplate = revLineTemplate;
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.Default;
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
        }
    }
}

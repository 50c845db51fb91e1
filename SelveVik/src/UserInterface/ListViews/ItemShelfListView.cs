/*
 * Builds a list whose rows each show three bound values side by side: ShelfCode in bold on the
 * left, then Priority and ShelfQuantityFormatted centred. Each cell the list creates runs the
 * template lambda and gets its own grid and labels. Colours come from application resources.
 */
using Xamarin.Forms;

namespace SelveVik.UserInterface.ListViews
{
    public class ItemShelfListView : ListView
    {
        public ItemShelfListView()
        {
            var dataTemplate = new DataTemplate(() =>
            {
                // The three star weights are equal, so each column gets a third of the row width
                // (0.33 of a total of 0.99).
                var grid = new Grid
                {
                    BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = new GridLength(0.33, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength(0.33, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength(0.33, GridUnitType.Star) }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition{ Height = GridLength.Auto }
                    }
                };
                // The resource lookup runs whenever a cell is built, so the key must already exist
                // by then and its value must be a Color, or the cast fails.
                var label0 = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(3, 6, 0, 6)
                };
                label0.SetBinding(Label.TextProperty, "ShelfCode");
                var label1 = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 6, 0, 6)
                };
                label1.SetBinding(Label.TextProperty, "Priority");
                var label2 = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 6, 0, 6)
                };
                label2.SetBinding(Label.TextProperty, "ShelfQuantityFormatted");
                // Children.Add takes the column and then the row, which places the labels in
                // columns 0, 1 and 2 of the single row.
                grid.Children.Add(label0, 0, 0);
                grid.Children.Add(label1, 1, 0);
                grid.Children.Add(label2, 2, 0);
                return new ViewCell { View = grid };
            });
            ItemTemplate = dataTemplate;
            // This lets each row take its Auto content height instead of one fixed row height.
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.Default;
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
        }
    }
}

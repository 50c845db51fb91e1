/*
 * Builds a list whose rows each show the item's ShelfCode in bold, its Description, and its
 * ShelfQuantityFormatted value in three equal columns. The layout matches ItemShelfListView except
 * for the middle binding. Each cell the list creates gets a new grid from the template lambda.
 */
using Xamarin.Forms;

namespace SelveVik.UserInterface.ListViews
{
    public class LocationItemShelfListView : ListView
    {
        public LocationItemShelfListView()
        {
            var dataTemplate = new DataTemplate(() =>
            {
                // Three equal star weights give each column a third of the width, whatever the
                // total is, so 0.33 each acts as one third.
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
                var label0 = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(3, 6, 0, 6)
                };
                // Bindings resolve against the cell's binding context, which the list sets to the
                // row's item, so the bound items must expose these property names.
                label0.SetBinding(Label.TextProperty, "ShelfCode");
                var label1 = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 6, 0, 6)
                };
                label1.SetBinding(Label.TextProperty, "Description");
                // The right-hand value is centred in its column, as the middle one is; only the
                // code on the left is start-aligned, with a 3-unit left margin.
                var label2 = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 6, 0, 6)
                };
                label2.SetBinding(Label.TextProperty, "ShelfQuantityFormatted");
                // Children.Add takes the column and then the row, so the three labels fill columns
                // 0, 1 and 2 of the one row.
                grid.Children.Add(label0, 0, 0);
                grid.Children.Add(label1, 1, 0);
                grid.Children.Add(label2, 2, 0);
                return new ViewCell { View = grid };
            });
            ItemTemplate = dataTemplate;
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.Default;
            // The separator colour is read once, when the list is constructed, while the colours
            // inside the template are read for each new cell.
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
        }
    }
}

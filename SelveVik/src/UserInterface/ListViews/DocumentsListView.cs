/*
 * Builds a list that shows each item as a row with an image on the left and three centred text
 * lines on the right. The DataTemplate lambda runs once for each cell the list creates and builds
 * a new grid. That grid's controls bind to the item's ImageSource, ContragentName,
 * DocumentNoAndDateText and Comment properties.
 */
using Xamarin.Forms;

namespace SelveVik.UserInterface.ListViews
{
    public class DocumentsListView : ListView
    {
        public DocumentsListView()
        {
            var dataTemplate = new DataTemplate(() =>
            {
                // Star widths are relative, so 0.15 and 0.85 split the row width 15% to 85%, and
                // each Auto row sizes to its label text.
                var grid = new Grid()
                {
                    BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                    VerticalOptions = LayoutOptions.Start,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = new GridLength(0.15, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength(0.85, GridUnitType.Star) }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = GridLength.Auto },
                        new RowDefinition{ Height = GridLength.Auto }
                    }
                };
                var image0 = new Xamarin.Forms.Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };
                // Binding paths resolve against the cell's binding context, which the list sets to
                // the item that row shows.
                image0.SetBinding(Xamarin.Forms.Image.SourceProperty, "ImageSource");
                var label0 = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                label0.SetBinding(Label.TextProperty, "ContragentName");
                var label1 = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalTextAlignment = TextAlignment.Center
                };
                label1.SetBinding(Label.TextProperty, "DocumentNoAndDateText");
                var label2 = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                    HorizontalTextAlignment = TextAlignment.Center
                };
                label2.SetBinding(Label.TextProperty, "Comment");
                // Children.Add takes the column and then the row, so the image sits at column 0,
                // row 0 and the labels stack down column 1.
                grid.Children.Add(image0, 0, 0);
                // Spanning all three rows centres the image against the whole text block rather
                // than only the first line.
                Grid.SetRowSpan(image0, 3);
                grid.Children.Add(label0, 1, 0);
                grid.Children.Add(label1, 1, 1);
                grid.Children.Add(label2, 1, 2);
                return new ViewCell { View = grid };
            });
            ItemTemplate = dataTemplate;
            // Each row is sized by its content; without this the list uses one fixed row height
            // and can clip the three lines.
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.Default;
            // The separator colour is read once, when the list is built, while the colours inside
            // the template are read for each new cell.
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
        }
    }
}

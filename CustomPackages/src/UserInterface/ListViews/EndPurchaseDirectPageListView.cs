/*
 * Builds a four-column list of per-item quantities. The header is a fixed grid with bold column
 * titles, and the row template binds each item's ItemId and three preformatted quantity strings
 * into the same column layout. Everything is set up in the constructor, so a caller only has to
 * supply items through the inherited ItemsSource, and those items must expose the bound property
 * names. Colors and the separator style come from the application's resource dictionary. Those
 * keys must therefore exist before the list is constructed and again whenever a row cell is
 * created.
 */
using SelveVik.Helpers.Fonts;
using Xamarin.Forms;

namespace CustomPackages.UserInterface.ListViews
{
    public class EndPurchaseDirectPageListView : ListView
    {
        /// <summary>
        /// The header is built once as a single shared instance. The template below makes fresh
        /// controls for every cell, so no label is shared between rows.
        /// </summary>
        public EndPurchaseDirectPageListView()
        {
            // If a key is missing, the resource indexer throws KeyNotFoundException. If the stored
            // value is not a Color, the cast throws. Either way construction fails outright
            // instead of falling back to a default color.
            Grid header = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                ColumnSpacing =2.0,
                RowSpacing = 2.0
            };

            // Star widths are proportional shares of the width left after the 2.0 column spacing.
            // For example, at 400 units wide the 3 gaps take 6, and the remaining 394 splits into
            // about 216.7 for the item column and about 59.1 for each quantity column. The row
            // template repeats these exact widths, so changing one set without the other misaligns
            // titles and values.
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.55, GridUnitType.Star) }); //0
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            // Row 0 holds the titles and row 1 the separator line; Auto sizes each to its content.
            header.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); //0
            header.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            //header
            Label lblItemNo = new Label
            {
                Text = "Артикул",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 6, 0, 6)
            };
            Label lblDocumentQty = new Label
            {
                Text = "Кол.",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            };
            Label lblQty = new Label
            {
                Text = "Мар.",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            };
            Label lblDiff = new Label
            {
                Text = "Разл.",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            };

            BoxView separator = new BoxView
            {
                Style = (Style)Application.Current.Resources["separator"],
            };

            // Children.Add takes column then row, so each title lands over the template column
            // that shows its value: item in column 0, quantities in columns 1 to 3.
            header.Children.Add(lblItemNo, 0, 0);
            header.Children.Add(lblDocumentQty, 1, 0);
            header.Children.Add(lblQty, 2, 0);
            header.Children.Add(lblDiff, 3, 0);
            header.Children.Add(separator, 0, 1);
            // The span must equal the column count, four here, or the line stops short of the
            // right edge.
            Grid.SetColumnSpan(separator, 4);

            // This factory runs whenever the list creates a cell. Its bindings resolve against the
            // item set as that cell's BindingContext, and a misspelled or absent property just
            // leaves the label blank rather than throwing.
            DataTemplate dataTemplate = new DataTemplate(() =>
            {
                Grid grid = new Grid
                {
                    BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                    ColumnSpacing = 2.0,
                    RowSpacing = 2.0
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.55, GridUnitType.Star) }); //0
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });

                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); //0

                Label lblItem = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 6, 0, 6)
                };
                lblItem.SetBinding(Label.TextProperty, "ItemId");

                Label lblDocQty = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 6, 0, 6)
                };
                // The bindings take ready-made strings, with no converter or StringFormat. Number
                // formatting is therefore up to the item class, and changing a format means
                // changing that property.
                lblDocQty.SetBinding(Label.TextProperty, "DocumentQuantityFormatted");

                Label lblQty = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 6, 0, 6)
                };
                lblQty.SetBinding(Label.TextProperty, "QuantityFormatted");

                Label lblDiffQty = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 6, 0, 6)
                };
                lblDiffQty.SetBinding(Label.TextProperty, "DifferenceQtyFormatted");

                // Columns 1, 2 and 3 show DocumentQuantityFormatted, QuantityFormatted and
                // DifferenceQtyFormatted, in the same order as the header titles.
                grid.Children.Add(lblItem, 0, 0);
                grid.Children.Add(lblDocQty, 1, 0);
                grid.Children.Add(lblQty, 2, 0);
                grid.Children.Add(lblDiffQty, 3, 0);

                return new ViewCell { View = grid };
            });

            Header = header;
            ItemTemplate = dataTemplate;
            // Each row takes the height of its Auto row, so an item id that wraps onto two lines
            // makes only that row taller.
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.Default;
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
        }
    }
}

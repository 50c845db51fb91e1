/*
 * Builds a stock list with a fixed two-column header and one entry per item. Each entry shows the
 * item code and quantity on its first line, and an optional description on a second line that
 * spans both columns. Header and entries share the same 75/25 column split, so the quantity lines
 * up under its title. Items are expected to expose ItemId, Description, IsVisibleDescription and
 * QuantityFormatted. Colours and the separator style are read from application resources, which
 * must already be defined when the constructor runs.
 */
using Xamarin.Forms;

namespace SelveVik.UserInterface.ListViews
{
    public class ShelfAvailabilityListView : ListView
    {
        public ShelfAvailabilityListView()
        {
            // In the header grid, row 0 holds the two column titles and row 1 holds a separator
            // line drawn under them.
            Grid header = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.75, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) }
                },

                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            Label label_ItemCode = new Label
            {
                Text = "Артикул код",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 6, 0, 6),
            };

            Label label_QuantityFormatted = new Label
            {
                Text = "Брой",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 6, 0, 6),
            };

            BoxView separator = new BoxView
            {
                Style = (Style)Application.Current.Resources["separator"]
            };

            header.Children.Add(label_ItemCode, 0, 0);
            header.Children.Add(label_QuantityFormatted, 1, 0);
            header.Children.Add(separator, 0, 1);
            // Without the span, the separator would cover only the code column and stop short of
            // the quantity column.
            Grid.SetColumnSpan(separator, 2);

            // The header is shown once, above the first item, not repeated for each row.
            this.Header = header;

            this.ItemTemplate = new DataTemplate(() =>
            {
                // Three auto-height rows are defined, but only the first two receive children. The
                // third stays empty and, with zero row spacing, adds no height.
                Grid layout = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],

                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(0.75, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) }
                    },

                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                Label label_ItemId = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 0, 0, 0),
                };
                label_ItemId.SetBinding(Label.TextProperty, new Binding("ItemId"));

                Label label_Description = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 0, 0, 0),
                };
                label_Description.SetBinding(Label.TextProperty, new Binding("Description"));
                // When IsVisibleDescription is false, the label is hidden and its auto-height row
                // collapses, so the cell shrinks to a single line.
                label_Description.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleDescription"));

                Label label_QuantityFormatted = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 0, 0, 0),
                };
                label_QuantityFormatted.SetBinding(Label.TextProperty, new Binding("QuantityFormatted"));

                layout.Children.Add(label_ItemId, 0, 0);
                layout.Children.Add(label_Description, 0, 1);
                // The quantity goes in column 1 of row 0, beside the code, under the header's
                // quantity title.
                layout.Children.Add(label_QuantityFormatted, 1, 0);

                // The span lets a long description use the full width of the cell instead of only
                // the code column.
                Grid.SetColumnSpan(label_Description, 2);

                ViewCell viewCellSerialNo = new ViewCell
                {
                    View = layout
                };
                return viewCellSerialNo;
            });
            // Cells must size to their content, since entries with and without a description have
            // different heights.
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.Default;
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
        }

        private void BtnItemSerialNoDelete(string id)
        {
            MessagingCenter.Send<object, string>(this, "MessagingCallback_DeleteReceiver_ChooseReceiverListView", id);
        }
    }
}

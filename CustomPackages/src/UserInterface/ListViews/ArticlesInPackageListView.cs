/*
 * Builds a list view whose fixed header row and item rows use the same two-column layout, so the
 * header titles line up over the bound values. The constructor first assembles the header grid,
 * then a data template that creates a new row grid for each item, and finally assigns both to the
 * list. Every color and the separator style are read from the application's resource dictionary
 * during construction, so those keys must already exist at that point.
 */
using SelveVik.Resources.Resx;
using Xamarin.Forms;

namespace CustomPackages.UserInterface.ListViews
{
    public class ArticlesInPackageListView : ListView
    {
        public ArticlesInPackageListView()
        {
            // The 0.7 and 0.3 star widths split the available width 70/30. The item template
            // repeats the same widths so header and item columns align. Row 0 holds the titles and
            // row 1 holds the separator.
            var headerGrid = new Grid
            {
                BackgroundColor = (Application.Current.Resources["backgroundColorPrimary"] as Color?).Value,
                ColumnSpacing = 2,
                RowSpacing = 2,

                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) } },

                RowDefinitions =
                {
                    new RowDefinition() { Height = GridLength.Auto },
                    new RowDefinition() { Height = GridLength.Auto }
                }
            };

            var lblHeaderName = new Label
            {
                Text = "Пакет",
                HorizontalOptions = LayoutOptions.Start,
                TextColor = (Application.Current.Resources["textColorPrimaryDark"] as Color?).Value,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(5, 6, 0, 6)
            };

            var lblQuantity = new Label
            {
                Text = "Количество",
                TextColor = (Application.Current.Resources["textColorPrimaryDark"] as Color?).Value,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6),
            };

            var separatorHeader = new BoxView
            {
                Style = (Style)Application.Current.Resources["separator"]
            };

            headerGrid.Children.Add(lblHeaderName, 0, 0);
            headerGrid.Children.Add(lblQuantity, 1, 0);
            headerGrid.Children.Add(separatorHeader, 0, 1);
            // Without the span, the separator would cover only the first, 70% column.
            Grid.SetColumnSpan(separatorHeader, 2);

            // The factory runs once per realized cell, so each item gets its own grid and labels
            // rather than shared instances.
            var packagesDataTemplate = new DataTemplate(() =>
            {
                var resultGrid = new Grid
                {
                    BackgroundColor = (Application.Current.Resources["backgroundColorPrimary"] as Color?).Value,
                    ColumnSpacing = 2,
                    RowSpacing = 2,

                    ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) } },

                    RowDefinitions =
                    {
                        new RowDefinition() { Height = GridLength.Auto }
                    }
                };

                var lblBoxNo = new Label
                {
                    TextColor = (Application.Current.Resources["textColorPrimaryDark"] as Color?).Value,
                    Margin = new Thickness(5, 6, 0, 6),
                    HorizontalOptions = LayoutOptions.Start
                };
                // Bound by property name to the item's BoxNo, and below to QuantityFormatted. An
                // item lacking either property leaves that label empty, because a failed binding
                // does not throw.
                lblBoxNo.SetBinding(Label.TextProperty, "BoxNo");

                var lblQuantityValue = new Label
                {
                    TextColor = (Application.Current.Resources["textColorPrimaryDark"] as Color?).Value,
                    Margin = new Thickness(0, 6, 0, 6),
                    HorizontalOptions = LayoutOptions.Center,
                };
                lblQuantityValue.SetBinding(Label.TextProperty, "QuantityFormatted");

                resultGrid.Children.Add(lblBoxNo, 0, 0);
                resultGrid.Children.Add(lblQuantityValue, 1, 0);

                return new ViewCell { View = resultGrid };
            });

            Header = headerGrid;
            ItemTemplate = packagesDataTemplate;
            // Uneven rows let each row size to its Auto-height grid instead of using a fixed row
            // height.
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.Default;
            SeparatorColor = (Application.Current.Resources["textColorPrimary"] as Color?).Value;
        }
    }
}

/*
 * Shows distribution quantities per receiver in three columns: receiver code, needed quantity and
 * collected quantity. All three are colored by a converter applied to the item's
 * DifferenceQuantityLabelTextColor. Tapping a row highlights it with the accent color and clears
 * the highlight from the row tapped before. A single field tracks that row, and only the tap
 * handler reads or writes it. Header and cells use the same 0.5/0.25/0.25 column split so the
 * titles line up over their values.
 */
using SelveVik.Helpers.Converters;
using System;
using Xamarin.Forms;

namespace CustomPackages.UserInterface.ListViews
{
    public class DistributionPurchListView : ListView
    {
        /// <summary>
        /// The cell currently highlighted, kept so the next tap can restore it. It stays null until
        /// the first tap.
        /// </summary>
        ViewCell lastCell;
        public DistributionPurchListView() : base()
        {
            var headerGrid = new Grid { ColumnSpacing = 1, RowSpacing = 2, BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"] };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var wareHCodeHeaderLabel = new Label
            {
                Text = "Обект",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 6, 0, 6)
            };
            var quantityHeaderLabel = new Label
            {
                Text = "К-во",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            };
            var collectedQuantityHeaderLabel = new Label
            {
                Text = "Марк",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            };
            var separator = new BoxView { Style = (Style)Application.Current.Resources["separator"] };

            headerGrid.Children.Add(wareHCodeHeaderLabel, 0, 0);
            headerGrid.Children.Add(quantityHeaderLabel, 1, 0);
            headerGrid.Children.Add(collectedQuantityHeaderLabel, 2, 0);
            // The second header row holds the separator, which the span below stretches across all
            // three columns.
            headerGrid.Children.Add(separator, 0, 1);
            Grid.SetColumnSpan(separator, 3);

            // The factory runs for each cell the list creates. Each new cell attaches
            // ViewCell_Tapped to its own Tapped event.
            DataTemplate listItemTemplate = new DataTemplate(() =>
            {
                var layout = new Grid { ColumnSpacing = 0, RowSpacing = 0, BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"] };
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var itemCode = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                itemCode.SetBinding(Label.TextProperty, "ReceiverCode");
                // The text color set in the initializer is only a starting value. This binding
                // replaces it with whatever the converter returns for the item's color property.
                // The same binding is repeated on all three labels so a row changes color as a
                // whole.
                itemCode.SetBinding(Label.TextColorProperty, new Binding("DifferenceQuantityLabelTextColor", converter: new LabelTextColorConverter()));

                var quantity = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                quantity.SetBinding(Label.TextProperty, "NeededQuantityFormatted");
                quantity.SetBinding(Label.TextColorProperty, new Binding("DifferenceQuantityLabelTextColor", converter: new LabelTextColorConverter()));

                var collectedQuantity = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                collectedQuantity.SetBinding(Label.TextProperty, "CollectedQuantityFormatted");
                collectedQuantity.SetBinding(Label.TextColorProperty, new Binding("DifferenceQuantityLabelTextColor", converter: new LabelTextColorConverter()));

                layout.Children.Add(itemCode, 0, 0);
                layout.Children.Add(quantity, 1, 0);
                layout.Children.Add(collectedQuantity, 2, 0);

                var v = new ViewCell();
                // Every cell shares this one handler and the lastCell field, which is how a tap on
                // one row can clear the highlight on another.
                v.Tapped += ViewCell_Tapped;

                v.View = layout;
                return v;
            });

            Header = headerGrid;
            ItemTemplate = listItemTemplate;
            HasUnevenRows = true;
            // Single selection mode is set here, but the visible highlight comes from the tap
            // handler below, which sets the background itself.
            SelectionMode = ListViewSelectionMode.Single;
            SeparatorVisibility = SeparatorVisibility.Default;
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
        }

        /// <summary>
        /// Clears the previous highlight, then highlights the tapped cell. Example: tap row A, then
        /// row B. A's background becomes transparent and B gets the accent color. Tapping B again
        /// clears it and then reapplies the accent, so B stays highlighted.
        /// </summary>
        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            if (lastCell != null)
                lastCell.View.BackgroundColor = Color.Transparent;

            // The sender is the ViewCell, because the template attaches this handler directly to
            // each cell's Tapped event.
            var viewCell = (ViewCell)sender;
            // A cell without a view is neither highlighted nor remembered. In that case lastCell
            // keeps its earlier reference, whose highlight was already cleared above.
            if (viewCell.View != null)
            {
                viewCell.View.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["colorAccentLightBlue"];
                lastCell = viewCell;
            }
        }
    }
}

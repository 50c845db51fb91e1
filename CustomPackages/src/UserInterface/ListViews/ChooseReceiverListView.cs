/*
 * Builds a receiver list with a fixed two-row header and a cell template that shows each item's
 * code, type and name next to a delete icon. Everything is set up in the constructor. After that,
 * the only behavior is the delete icon, which sends the bound item's Id through MessagingCenter,
 * and the subscribing page does the deletion. Items need Code, TypeFormatted, Name and Id
 * properties for the bindings to fill in.
 */
using SelveVik.Helpers.Fonts;
using Xamarin.Forms;

namespace CustomPackages.UserInterface.ListViews
{
    public class ChooseReceiverListView : ListView
    {
        /// <summary>
        /// Every resource key read here must exist in the application's resource dictionary when
        /// the list is constructed, or the indexer throws.
        /// </summary>
        public ChooseReceiverListView() : base()
        {
            var headerGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0, BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"] };
            // The header splits 0.65/0.35. That matches the cell's first column plus its last two
            // (0.25 + 0.1), so each title sits above its values.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.65, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.35, GridUnitType.Star) });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var codeNameLabel = new Label
            {
                Text = "Код и Име",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 6, 0, 6)
            };

            var typeLabel = new Label
            {
                Text = "Тип",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 6, 0, 6)
            };

            var separator = new BoxView
            {
                Style = (Style)Application.Current.Resources["separator"]
            };

            // Row 0 holds the two titles and row 1 holds the separator, which the span below
            // stretches across both columns.
            headerGrid.Children.Add(codeNameLabel, 0, 0);
            headerGrid.Children.Add(typeLabel, 1, 0);
            headerGrid.Children.Add(separator, 0, 1);
            Grid.SetColumnSpan(separator, 2);

            // The factory runs for each cell the list creates, so every cell gets its own labels,
            // button and click handler instead of sharing instances.
            DataTemplate listItemTemplate = new DataTemplate(() =>
            {
                var layout = new Grid { ColumnSpacing = 0, RowSpacing = 0, BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"] };
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.65, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
                // The narrow 0.1 column holds only the delete icon. The name goes in the second
                // row, under the code.
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var code = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                code.SetBinding(Label.TextProperty, "Code");

                var type = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                type.SetBinding(Label.TextProperty, "TypeFormatted");

                var name = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                name.SetBinding(Label.TextProperty, "Name");

                // The glyph comes from the icon font helper, tinted with the accent color at size
                // 18.
                var btnReceiverDelete = new ImageButton
                {
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = FAOperations.GetFontImageSource("\uF1F8", (Color)Xamarin.Forms.Application.Current.Resources["colorAccentLightBlue"], 18)
                };
                // The Id travels on the button itself through binding. The click handler therefore
                // reads whichever item is bound to this cell at click time, not a value captured
                // when the cell was built.
                btnReceiverDelete.SetBinding(Button.CommandParameterProperty, "Id");
                btnReceiverDelete.Clicked += (sender, e) => { RequestReceiverDelete(btnReceiverDelete.CommandParameter.ToString()); };

                layout.Children.Add(code, 0, 0);
                layout.Children.Add(type, 1, 0);
                layout.Children.Add(btnReceiverDelete, 2, 0);
                layout.Children.Add(name, 0, 1);
                Grid.SetColumnSpan(name, 1);

                return new ViewCell()
                {
                    View = layout
                };
            });

            // HasUnevenRows lets each cell take the height of its two auto-sized rows instead of a
            // fixed row height.
            Header = headerGrid;
            ItemTemplate = listItemTemplate;
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.Default;
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
        }

        /// <summary>
        /// Sends the id with this list as the sender under a fixed message name. A subscriber must
        /// register with the same object/string type arguments and the exact message string to
        /// receive it. If nobody is subscribed, the send has no effect.
        /// </summary>
        private void RequestReceiverDelete(string id)
        {
            MessagingCenter.Send<object, string>(this, "MessagingCallback_DeleteReceiver_ChooseReceiverListView", id);
        }
    }
}

/*
 * Shows a list of box codes, one per row, each with a delete button. A tap does not remove
 * anything here; it becomes a MessagingCenter message carrying that row's BoxId. The constructor
 * builds a header and a row template with a wide code column and a narrow button column, and
 * RequestBoxDelete is the only route from a tap to other code. Whatever owns the item collection
 * has to subscribe to that message and do the removal, otherwise a tap has no visible effect.
 */
using SelveVik.Helpers.Fonts;
using Xamarin.Forms;

namespace CustomPackages.UserInterface.ListViews
{
    public class LoadBoxesListView : ListView
    {
        public LoadBoxesListView()
        {
            Grid header = new Grid
            {
                ColumnSpacing =2.0,
                RowSpacing = 2.0,
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"]
            };

            // At 0.9 and 0.1 stars the code column is nine times as wide as the button column. The
            // header leaves column 1 empty, so the title sits above the codes only.
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });

            header.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); //0
            header.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            //header
            Label lblBoxCode = new Label
            {
                Text = "Код",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 6, 0, 6)
            };

            BoxView separator = new BoxView
            {
                Style = (Style)Application.Current.Resources["separator"],
            };

            header.Children.Add(lblBoxCode, 0, 0);
            header.Children.Add(separator, 0, 1);
            // Spanning both columns makes the line run the full width of the list.
            Grid.SetColumnSpan(separator, 2);

            DataTemplate dataTemplate = new DataTemplate(() =>
            {
                // The template keeps the header's 0.9 and 0.1 widths so codes line up under the
                // title.
                Grid grid = new Grid
                {
                    ColumnSpacing =2.0,
                    RowSpacing = 2.0,
                    BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"]
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) }); //0
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });

                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                Label lblValue = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                // BoxId feeds both this label and the button's parameter below, so the text shown
                // and the id sent belong to the same item.
                lblValue.SetBinding(Label.TextProperty, "BoxId");

                ImageButton btnBoxDelete = new ImageButton
                {
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = FAOperations.GetFontImageSource("\uF1F8", (Color)Application.Current.Resources["colorAccentLightBlue"], 18.0)
                };
                // The item's BoxId reaches the click handler through CommandParameter, so the handler
                // needs no reference to the item.
                btnBoxDelete.SetBinding(ImageButton.CommandParameterProperty, "BoxId");
                // Each cell has its own handler closing over its own button. CommandParameter is
                // read at tap time, so the id sent is whatever is bound to that cell at that
                // moment.
                btnBoxDelete.Clicked += (sender, e) =>
                {
                    // ToString throws if BoxId is null or the binding has not yet been applied, since
                    // CommandParameter is then null.
                    RequestBoxDelete(btnBoxDelete.CommandParameter.ToString());
                };

                grid.Children.Add(lblValue, 0, 0);
                grid.Children.Add(btnBoxDelete, 1, 0);

                return new ViewCell { View = grid };
            });

            Header = header;
            ItemTemplate = dataTemplate;
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.Default;
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
        }

        /// <summary>
        /// Subscribers must use the same type arguments, object and string, and the same message
        /// name, or they never receive it. The sender is this list view, and the box id arrives as
        /// the string argument.
        /// </summary>
        private void RequestBoxDelete(string id)
        {
            MessagingCenter.Send<object, string>(this, "MessagingCallback_DeleteBox_LoadBoxesListView", id);
        }
    }
}

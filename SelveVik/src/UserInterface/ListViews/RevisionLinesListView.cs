/*
 * Defines a ListView whose constructor installs a cell template for revision lines. Each item is
 * shown as a three-column grid: a bound image on the left, a bold item id and a two-line
 * description beside it, and a formatted quantity underneath. Colors come from application
 * resources, so those keys must exist before the list is built. The bound property names must also
 * exist on the item type.
 */
using SelveVik.Helpers;
using SelveVik.Helpers.Fonts;
using Xamarin.Forms;

namespace SelveVik.UserInterface.ListViews
{
    public class RevisionLinesListView : ListView
    {
        public RevisionLinesListView()
        {
            // The factory runs once for each cell the list creates, so every cell gets its own
            // controls and binds to whichever item it shows through its BindingContext.
            var revLineTemplate = new DataTemplate(() => {
                // Star widths are proportions: 0.20, 0.40 and 0.40 split the width left after
                // spacing 1:2:2, so 300 units gives 60, 120 and 120.
                Grid grid = new Grid
                {
                    BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                    VerticalOptions = LayoutOptions.Start,
                    ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(0.20, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(0.40, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(0.40, GridUnitType.Star)},
                        },
                    RowDefinitions =
                        {
                            new RowDefinition { Height =  GridLength.Auto},
                            new RowDefinition { Height =  GridLength.Auto},
                            new RowDefinition { Height =  GridLength.Auto},
                            new RowDefinition { Height =  GridLength.Auto}
                        }
                };

                var imageSize = 35.0;

                Xamarin.Forms.Image imgItem = new Xamarin.Forms.Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = imageSize,
                    HeightRequest = imageSize
                };
                imgItem.SetBinding(Xamarin.Forms.Image.SourceProperty, "ImageSource");

                Label lblItemId = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                lblItemId.SetBinding(Label.TextProperty, "ItemId");

                // MaxLines together with WordWrap caps a long description at two wrapped lines, so
                // a single item cannot make its row very tall.
                Label lblDescription = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.None,
                    HorizontalTextAlignment = TextAlignment.Start,
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                lblDescription.SetBinding(Label.TextProperty, "Description");

                Label lblquantity = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                lblquantity.SetBinding(Label.TextProperty, "DocumentQuantityFormatted");

                grid.Children.Add(imgItem, 0, 0);
                // Spanning rows 0 to 2 keeps the image centered beside the id and description,
                // while the quantity at row 3 sits below that span.
                Grid.SetRowSpan(imgItem, 3);
                grid.Children.Add(lblItemId, 1, 0);
                Grid.SetColumnSpan(lblItemId, 2);
                grid.Children.Add(lblDescription, 1, 1);
                Grid.SetColumnSpan(lblDescription, 2);

                grid.Children.Add(lblquantity, 1, 3);

                return new ViewCell
                {
                    View = grid
                };
            });

            ItemTemplate = revLineTemplate;
            // HasUnevenRows lets each row take the height its Auto-sized grid rows need instead of
            // one fixed row height for the whole list.
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.Default;
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
        }
    }
}

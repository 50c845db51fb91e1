/*
 * Defines a ListView for revision documents. Each cell shows a fixed document icon spanning the
 * left column and, stacked on the right, the bold document number, its date text and an optional
 * comment. The icon is not bound, so every row shows the same image, and only the three labels
 * take values from the item the cell displays.
 */
using SelveVik.Helpers;
using SelveVik.Helpers.Fonts;
using Xamarin.Forms;

namespace SelveVik.UserInterface.ListViews
{
    public class RevisionsListView : ListView
    {
        public RevisionsListView()
        {
            var revLineTemplate = new DataTemplate(() => {
                // The two star columns split the usable width 15 to 85, so the icon column gets 45
                // of 300 units and the text column 255.
                Grid grid = new Grid
                {
                    BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                    VerticalOptions = LayoutOptions.Start,
                    ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(0.85, GridUnitType.Star)},
                        },
                    RowDefinitions =
                        {
                            new RowDefinition { Height =  GridLength.Auto},
                            new RowDefinition { Height =  GridLength.Auto},
                            new RowDefinition { Height =  GridLength.Auto}
                        }
                };

                Xamarin.Forms.Image imgDocument = new Xamarin.Forms.Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Source = FAOperations.GetFontImageSource("\uF15B", (Color)Application.Current.Resources["colorAccentLightBlue"], 35),
                };

                Label lblDocumentNo = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                lblDocumentNo.SetBinding(Label.TextProperty, "DocumentNo");

                Label lblDocumentDate = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],                    
                    HorizontalTextAlignment = TextAlignment.Center
                };
                lblDocumentDate.SetBinding(Label.TextProperty, "DocumentDateText");

                Label lblComment = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimary"],
                    HorizontalTextAlignment = TextAlignment.Start
                };
                lblComment.SetBinding(Label.TextProperty, "Comment");
                // Binding IsVisible lets items hide their comment; a hidden label leaves the third
                // Auto row nothing to measure, so the cell shrinks, which HasUnevenRows allows.
                lblComment.SetBinding(Label.IsVisibleProperty, "IsVisibleComment");

                grid.Children.Add(imgDocument, 0, 0);
                // Spanning all three rows keeps the icon vertically centered against whichever
                // text rows are shown.
                Grid.SetRowSpan(imgDocument, 3);
                grid.Children.Add(lblDocumentNo, 1, 0);
                grid.Children.Add(lblDocumentDate, 1, 1);
                grid.Children.Add(lblComment, 1, 2);

                return new ViewCell
                {
                    View = grid
                };
            });

            ItemTemplate = revLineTemplate;
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.Default;
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
        }
    }
}

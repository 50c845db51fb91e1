/*
 * Builds a list of items in a box, each row showing a fixed icon beside the item identifier and a
 * description cut to two lines, bound from ItemInBoxLVModel. The constructor only sets the
 * template and list options, and callers provide the items.
 */
using CustomPackages.UserInterface.ListViews.Models;
using SelveVik.Helpers;
using SelveVik.Helpers.Fonts;
using Xamarin.Forms;

namespace CustomPackages.UserInterface.ListViews
{
    public class RevisionPackageLinesListView : ListView
    {
        public RevisionPackageLinesListView()
        {

            // Runs once per created cell, so each row owns its grid, icon and labels.
            DataTemplate itemTemplate = new DataTemplate(() =>
            {
                // Stars 0.2, 0.4 and 0.4 give the icon 20% of the row and the text 80% across the
                // last two columns. Four auto rows are declared, and only the first two hold
                // labels.
                Grid grid = new Grid
                {
                    BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                    VerticalOptions = LayoutOptions.Start,
                    ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) },
                },
                    RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                }
                };

                // Size requests of 35 match the glyph size passed to the font image source,
                // keeping the icon box square.
                Image itemImage = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Source = FAOperations.GetFontImageSource("\uF1C5", (Color)Application.Current.Resources["colorAccentLightBlue"], 35),

                   
                    WidthRequest = 35,
                    HeightRequest = 35
                };

                Label itemIdLbl = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                itemIdLbl.SetBinding(Label.TextProperty, nameof(ItemInBoxLVModel.ItemId));

                // Long descriptions stop at two lines and end with an ellipsis instead of growing
                // the row further.
                Label itemDescLbl = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.None,
                    HorizontalTextAlignment = TextAlignment.Start,
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                itemDescLbl.SetBinding(Label.TextProperty, nameof(ItemInBoxLVModel.ItemDesc));

       

                grid.Children.Add(itemImage, 0, 0);
                // The icon spans three rows so it stays centred against the text beside it.
                Grid.SetRowSpan(itemImage, 3);

                grid.Children.Add(itemIdLbl, 1, 0);
                // Spanning columns 1 and 2 lets the label use the full 80% text area.
                Grid.SetColumnSpan(itemIdLbl, 2);


                grid.Children.Add(itemDescLbl, 1, 1);
                Grid.SetColumnSpan(itemDescLbl, 2);

                



                return new ViewCell { View = grid };
            });


            ItemTemplate = itemTemplate;
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.None;
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
        }

    }
}

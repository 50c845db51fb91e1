/*
 * Builds a list view whose rows each show a fixed icon beside a package's document number and
 * creation date, read from PackageListLVModel items by binding. The constructor only sets the row
 * template and list options. The caller supplies the items, and each row's binding context is one
 * item.
 */
using CustomPackages.UserInterface.ListViews.Models;
using SelveVik.Helpers;
using SelveVik.Helpers.Fonts;
using Xamarin.Forms;

namespace CustomPackages.UserInterface.ListViews
{
    public class LoadPackagesListView : ListView
    {
        public LoadPackagesListView()
        {

            // The factory runs once per cell the list creates, so every row gets its own grid,
            // image and labels rather than shared controls.
            DataTemplate itemTemplate = new DataTemplate(() =>
            {
                // Star widths 0.15 and 0.85 add up to 1, so the icon column takes 15% of the row
                // width and the text column 85%. Every colour key read here must exist in the
                // application resources and hold a Color, or building the cell fails at the cast.
                Grid grid = new Grid
                {
                    BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                    VerticalOptions = LayoutOptions.Start,
                    ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.85, GridUnitType.Star) },
                },
                    RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                }
                };

                Image accountImage = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Source = FAOperations.GetFontImageSource("\uF15B", (Color)Application.Current.Resources["colorAccentLightBlue"], 35)
                };

                Label docNoLbl = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center

                };
                // Binding paths come from nameof, so renaming the model property keeps the path in
                // step. The date is bound through CreateDateText so that it shows in its fixed
                // format.
                docNoLbl.SetBinding(Label.TextProperty, nameof(PackageListLVModel.DocumentNo));

                Label createDateLbl = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalTextAlignment = TextAlignment.Center

                };
                createDateLbl.SetBinding(Label.TextProperty, nameof(PackageListLVModel.CreateDateText));


                grid.Children.Add(accountImage, 0, 0);
                // Spanning three rows keeps the icon vertically centred against both text lines.
                Grid.SetRowSpan(accountImage, 3);

                grid.Children.Add(docNoLbl, 1, 0);
                grid.Children.Add(createDateLbl, 1, 1);

                return new ViewCell { View = grid };
            });

            ItemTemplate = itemTemplate;
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.None;
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
        }

    }
}

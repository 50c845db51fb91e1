/*
 * Builds a list of receiver search results, each row showing a bold code above a name of at most
 * two lines, bound from ReceiverLVModel. Only the template and list options are set here, and the
 * caller supplies the items.
 */
using CustomPackages.UserInterface.ListViews.Models;
using SelveVik.Helpers;
using Xamarin.Forms;

namespace CustomPackages.UserInterface.ListViews
{
    public class SearchReceiverListView : ListView
    {
        public SearchReceiverListView()
        {

            DataTemplate itemTemplate = new DataTemplate(() =>
            {
                // The single star column takes the full width whatever its 0.1 factor, because it
                // is the only column. The padding of 20 surrounds both labels.
                Grid grid = new Grid
                {
                    Padding = 20,
                    BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                    VerticalOptions = LayoutOptions.Start,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) },
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                    }
                };

              

                Label receiverCodeLbl = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start
                   
                };
                receiverCodeLbl.SetBinding(Label.TextProperty, nameof(ReceiverLVModel.Code));

                // The name is cut to two lines with a trailing ellipsis, so a long name cannot
                // push the row taller.
                Label receiverNameLbl = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.None,
                    HorizontalTextAlignment = TextAlignment.Start,
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                receiverNameLbl.SetBinding(Label.TextProperty, nameof(ReceiverLVModel.Name));


                grid.Children.Add(receiverCodeLbl, 0, 0);
                // Code and name share column 0 and stack in rows 0 and 1, both auto-sized, and
                // HasUnevenRows lets each row take that height.
                grid.Children.Add(receiverNameLbl, 0, 1);


                return new ViewCell { View = grid };
            });


            ItemTemplate = itemTemplate;
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.None;
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
        }

    }
}

/*
 * Builds a list of serial numbers where each row shows the bound SerialNo in bold beside a delete
 * button. The button does not delete anything itself. It broadcasts the row's Id through
 * MessagingCenter, and whichever subscriber listens for that message name decides what happens.
 * Bound items are expected to expose SerialNo and Id properties.
 */
using SelveVik.Helpers.Fonts;
using Xamarin.Forms;

namespace SelveVik.UserInterface.ListViews
{
    public class SerialNumbersListView : ListView
    {
        public SerialNumbersListView()
        {
            // Each row is a two-column grid split 85/15, so the text takes most of the width and
            // the button sits in a narrow right column.
            this.ItemTemplate = new DataTemplate(() =>
            {
                Grid layout = new Grid
                {
                    BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],

                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(0.85, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) }
                    },

                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                Label SerialNo = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(3, 6, 0, 6)
                };
                SerialNo.SetBinding(Label.TextProperty, new Binding("SerialNo"));

                ImageButton btnItemSerialNoDelete = new ImageButton
                {
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = FAOperations.GetFontImageSource(
                        imageSource: "\uF1F8",
                        imageColor: (Color)Application.Current.Resources["colorAccentLightBlue"],
                        imageSize: 18)
                };
                // Binding Id into CommandParameter lets the Clicked handler read the id of the
                // item the cell is bound to at click time, not when the template ran.
                btnItemSerialNoDelete.SetBinding(ImageButton.CommandParameterProperty, new Binding("Id"));
                btnItemSerialNoDelete.Clicked += (sender, e) => BtnItemSerialNoDelete(btnItemSerialNoDelete.CommandParameter.ToString());

                layout.Children.Add(SerialNo, 0, 0);
                layout.Children.Add(btnItemSerialNoDelete, 1, 0);

                ViewCell viewCellSerialNo = new ViewCell
                {
                    View = layout
                };
                return viewCellSerialNo;
            });
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.Default;
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
        }

        /// <summary>
        /// Subscribers must use this exact message name and the same object, string type arguments,
        /// or they will not receive the id.
        /// </summary>
        private void BtnItemSerialNoDelete(string itemSerialNoId)
        {
            MessagingCenter.Send<object, string>(this, "MessagingCallback_DeleteItemSerialNumber_SerialNumbersListView", itemSerialNoId);
        }
    }
}

/*
 * Shows a list in which each item renders as a single label: the item's Name followed by its bold
 * IdFormatted value, both taken from bindings on the item. The whole row layout lives in the data
 * template, and the constructor only wires up that template and the separator settings.
 */
using SelveVik.Services.Models.Custom.VelvaLix;
using System;
using Xamarin.Forms;

namespace CustomPackages.UserInterface.ListViews
{
    public class ChooseItemCountryOfOriginListView : ListView
    {
        public ChooseItemCountryOfOriginListView()
        {
            var chooseItemDataTemplate = new DataTemplate(() =>
            {
                // With a single star column the 0.1 weight has no effect, because the one column
                // takes the full width.
                var resultGrid = new Grid
                {
                    Padding = new Thickness(20, 20),
                    BackgroundColor = (Application.Current.Resources["backgroundColorPrimary"] as Color?).Value,

                    VerticalOptions = LayoutOptions.Start,

                    ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) } },

                    RowDefinitions =
                {
                    new RowDefinition() { Height = GridLength.Auto }
                }
                };

                var idData = new Span { TextColor = (Application.Current.Resources["textColorPrimaryDark"] as Color?).Value, FontAttributes = FontAttributes.Bold };
                idData.SetBinding(Span.TextProperty, "IdFormatted");

                var nameData = new Span { TextColor = (Application.Current.Resources["textColorPrimaryDark"] as Color?).Value };
                nameData.SetBinding(Span.TextProperty, "Name");


                // Span order decides display order, so the name comes first and the bold id
                // follows directly after it, with no separator added here.
                var lblName = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,

                    FormattedText = new FormattedString
                    {
                        Spans = { nameData, idData }
                    }
                };

                resultGrid.Children.Add(lblName, 0, 0);

                return new ViewCell { View = resultGrid };
            });

            ItemTemplate = chooseItemDataTemplate;
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.Default;
            // This direct cast throws if the resource is not a Color. The as-casts used for the
            // other colors yield null first and only fail at .Value.
            SeparatorColor = ((Color?)Application.Current.Resources["textColorPrimary"]).Value;
        }
    }
}

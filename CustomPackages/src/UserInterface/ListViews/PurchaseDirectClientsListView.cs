/*
 * Builds a list of client purchase summaries with a fixed column header and tap highlighting. The
 * header grid and each row template use the same four proportional columns, so the captions line
 * up over the name, article count, total quantity and weight bound from PurchaseClientInfoLVModel.
 * Every created cell subscribes its Tapped event to one handler. That handler keeps the previously
 * tapped cell in a field so that only one row stays highlighted at a time.
 */
using CustomPackages.UserInterface.ListViews.Models;
using SelveVik.Helpers;
using System;
using Xamarin.Forms;

namespace CustomPackages.UserInterface.ListViews
{
    public class PurchaseDirectClientsListView : ListView
    {
        /// <summary>
        /// Most recently highlighted cell, null until the first tap on a cell with a view. The tap
        /// handler reads and replaces it, so it must stay in step with what is coloured on screen.
        /// </summary>
        private ViewCell lastCell;

        public PurchaseDirectClientsListView()
        {

            // Column stars 0.55 plus three times 0.15 total 1, giving the client column 55% of the
            // width and each figure column 15%. The row template below repeats these values, so
            // changing one without the other misaligns the captions.
            Grid headerGrid = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                ColumnSpacing = 1,
                RowSpacing = 2,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.55, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) },

                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                }
            };

            // Captions are literal text. The header is a plain view rather than a bound item, so
            // nothing here comes from the list's items.
            Label clientInfoLbl = new Label
            {
                Text = "Клиент",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 6, 0, 6)
            };
            Label qtyLbl = new Label
            {
                Text = "Бр. арт.",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            };

            Label totalLbl = new Label
            {
                Text = "Тотал",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            };

            Label weightLbl = new Label
            {
                Text = "Тегло",
                TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 6)
            };

            // The separator sits in the second header row and spans all four columns, drawing one
            // line under the captions.
            BoxView separator = new BoxView
            {
                Style = (Style)Application.Current.Resources["separator"]
            };


            headerGrid.Children.Add(clientInfoLbl, 0, 0);
            headerGrid.Children.Add(qtyLbl, 1, 0);
            headerGrid.Children.Add(totalLbl, 2, 0);
            headerGrid.Children.Add(weightLbl, 3, 0);

            headerGrid.Children.Add(separator, 0, 1);
            Grid.SetColumnSpan(separator, 4);


            // The factory runs for each cell the list creates, so each row gets fresh controls and
            // its own Tapped subscription.
            DataTemplate itemTemplate = new DataTemplate(() =>
            {
                Grid grid = new Grid
                {
                    BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(0.55, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) },

                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                    }
                };

                Label clientNameLbl = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                clientNameLbl.SetBinding(Label.TextProperty, nameof(PurchaseClientInfoLVModel.Name));

                Label countLbl = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                // Count is an int bound directly, so its text does not go through the shared
                // formatter that the two totals use.
                countLbl.SetBinding(Label.TextProperty, nameof(PurchaseClientInfoLVModel.Count));

                Label totalQtyLbl = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                totalQtyLbl.SetBinding(Label.TextProperty, nameof(PurchaseClientInfoLVModel.TotalQtyFormatted));

                Label totalWeightLbl = new Label
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                totalWeightLbl.SetBinding(Label.TextProperty, nameof(PurchaseClientInfoLVModel.TotalWeightFormatted));



                grid.Children.Add(clientNameLbl, 0, 0);
                grid.Children.Add(countLbl, 1, 0);
                grid.Children.Add(totalQtyLbl, 2, 0);
                grid.Children.Add(totalWeightLbl, 3, 0);



                var viewCell = new ViewCell { View = grid };

                // Subscribing inside the factory ties every row to ViewCell_Tapped, and the
                // handler recovers the tapped cell from sender.
                viewCell.Tapped += ViewCell_Tapped;

                return viewCell;
            });


            Header = headerGrid;
            ItemTemplate = itemTemplate;
            HasUnevenRows = true;
            // Single selection matches the handler's rule of one highlighted row.
            SelectionMode = ListViewSelectionMode.Single;
            SeparatorVisibility = SeparatorVisibility.None;
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
        }

        /// <summary>
        /// Moves the highlight to the tapped cell. The previous cell is cleared to transparent
        /// first, so tapping the same cell twice clears it and then re-colours it, leaving it
        /// highlighted. A cell whose View is null gets no highlight and does not replace lastCell,
        /// but the earlier highlight has already been removed.
        /// </summary>
        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            if (lastCell != null)
                lastCell.View.BackgroundColor = Color.Transparent;
            // The cast relies on only ViewCells being subscribed, which the template ensures.
            var viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                viewCell.View.BackgroundColor = (Color)Application.Current.Resources["colorAccentLightBlue"];
                lastCell = viewCell;
            }
        }

    }
}

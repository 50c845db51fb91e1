/*
 * Shows document lines as a list where each cell is a four-column grid. The first row holds the
 * item id and the document, collected and difference quantities. Up to three detail rows below it
 * show part number, expiry date and serial number. All values come from bindings to
 * DocumentLineModel properties, which are resolved against each cell's binding context. Visibility
 * flags on the model hide the detail rows, and uneven row heights let each cell shrink to the rows
 * that stay visible.
 */
using SelveVik.Helpers;
using SelveVik.Helpers.Converters;
using SelveVik.Services;
using SelveVik.Models.Documents;
using Xamarin.Forms;

namespace SelveVik.UserInterface.ListViews
{
    public class ReferenceListView : ListView
    {
        /// <summary>
        /// Builds the item template and list settings once per instance. Nothing here refers to a
        /// specific item: the template's bindings are resolved later, when the list assigns an item
        /// as a cell's binding context.
        /// </summary>
        public ReferenceListView()
        {
            // The factory runs whenever the list needs a new cell, so every cell gets its own
            // grid, labels and converter instances instead of sharing views.
            var template = new DataTemplate(() =>
            {
                // The star widths 0.61 and three times 0.13 sum to 1.0, so they act as fractions:
                // in a 400-unit-wide cell the item column gets 244 and each quantity column 52.
                // All four rows are Auto-sized and spacing is zero, so hidden detail rows leave no
                // gaps between them.
                var grid = new Grid()
                {
                    BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    ColumnDefinitions = new ColumnDefinitionCollection {
                        new ColumnDefinition { Width = new GridLength(0.61, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.13, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.13, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.13, GridUnitType.Star) }
                    },
                    RowDefinitions = new RowDefinitionCollection {
                        new RowDefinition {Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto}
                    }
                };

                // Only the item label is bold and left-aligned. The three quantity labels below
                // are centred in their narrow columns and share its vertical margin of 6, so the
                // first row reads as one line.
                var labelItem = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(3, 6, 0, 6)
                };

                var labelDocumentQuantity = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 6, 0, 6)
                };

                var labelCollectedQuantity = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 6, 0, 6)
                };

                var labelDifferenceQuantity = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 6, 0, 6)
                };

                // nameof only checks the property names at compile time; the paths are still
                // resolved at run time against whatever object is the cell's binding context.
                labelItem.SetBinding(Label.TextProperty, nameof(DocumentLineModel.ItemId));
                labelDocumentQuantity.SetBinding(Label.TextProperty, nameof(DocumentLineModel.DocumentQuantityShortFormatted));
                labelCollectedQuantity.SetBinding(Label.TextProperty, nameof(DocumentLineModel.CollectedQuantityShortFormatted));
                // Collected and difference quantities take their text colour from a model property
                // passed through LabelTextColorConverter, so each line can colour them
                // differently. The item and document quantity keep the fixed resource colour.
                labelCollectedQuantity.SetBinding(Label.TextColorProperty, new Binding(nameof(DocumentLineModel.CollectedQuantityLabelTextColor), converter: new LabelTextColorConverter()));
                labelDifferenceQuantity.SetBinding(Label.TextProperty, nameof(DocumentLineModel.DifferenceQuantityShortFormatted));
                labelDifferenceQuantity.SetBinding(Label.TextColorProperty, new Binding(nameof(DocumentLineModel.DifferenceQuantityLabelTextColor), converter: new LabelTextColorConverter()));

                // Grid.Children.Add takes the column before the row, so these four labels fill row
                // 0 across columns 0 to 3.
                grid.Children.Add(labelItem, 0, 0);
                grid.Children.Add(labelDocumentQuantity, 1, 0);
                grid.Children.Add(labelCollectedQuantity, 2, 0);
                grid.Children.Add(labelDifferenceQuantity, 3, 0);

                // The caption and value for the part number share one visibility flag, so both
                // disappear together and row 1 is left empty.
                var labelPartNo = new Label()
                {
                    Text = "Партида :",
                    TextColor = (Color)Application.Current.Resources["TextColorPrimary"],
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(3, 0, 0, 0)
                };

                var valueLabelPartNo = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["TextColorPrimary"],
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(3, 0, 0, 0)
                };

                //hides all
                labelPartNo.SetBinding(Label.IsVisibleProperty, nameof(DocumentLineModel.IsVisiblePartNo));
                valueLabelPartNo.SetBinding(Label.TextProperty, nameof(DocumentLineModel.PartNo));
                valueLabelPartNo.SetBinding(Label.IsVisibleProperty, nameof(DocumentLineModel.IsVisiblePartNo));

                grid.Children.Add(labelPartNo, 0, 1);
                grid.Children.Add(valueLabelPartNo, 1, 1);
                // The value starts in column 1 and spans three columns, through column 3. A long
                // part number can therefore use the width of all three quantity columns instead of
                // being squeezed into 13%.
                Grid.SetColumnSpan(valueLabelPartNo, 3);

                var labelExpiryDate = new Label()
                {
                    Text = "Срок на год. :",
                    TextColor = (Color)Application.Current.Resources["TextColorPrimary"],
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(3, 0, 0, 0)
                };

                var valueLabelExpiryDate = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["TextColorPrimary"],
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(3, 0, 0, 0)
                };

                //hides all
                labelExpiryDate.SetBinding(Label.IsVisibleProperty, nameof(DocumentLineModel.IsVisibleExpiryDate));
                // The expiry row repeats the same pattern in row 2, but it binds the already
                // formatted date text rather than a raw date value.
                valueLabelExpiryDate.SetBinding(Label.TextProperty, nameof(DocumentLineModel.ExpiryDateFormatted));
                valueLabelExpiryDate.SetBinding(Label.IsVisibleProperty, nameof(DocumentLineModel.IsVisibleExpiryDate));

                grid.Children.Add(labelExpiryDate, 0, 2);
                grid.Children.Add(valueLabelExpiryDate, 1, 2);
                Grid.SetColumnSpan(valueLabelExpiryDate, 3);

                var labelSerialNo = new Label()
                {
                    Text = "Сериен номер :",
                    TextColor = (Color)Application.Current.Resources["TextColorPrimary"],
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(3, 0, 0, 0)
                };

                var valueSerialNo = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["TextColorPrimary"],
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(3, 0, 0, 0)
                };

                //hides all
                labelSerialNo.SetBinding(Label.IsVisibleProperty, nameof(DocumentLineModel.IsVisibleSerialNo));
                // The serial number row follows the same pattern in row 3, with its caption and
                // value sharing one visibility flag.
                valueSerialNo.SetBinding(Label.TextProperty, nameof(DocumentLineModel.SerialNo));
                valueSerialNo.SetBinding(Label.IsVisibleProperty, nameof(DocumentLineModel.IsVisibleSerialNo));

                grid.Children.Add(labelSerialNo, 0, 3);
                grid.Children.Add(valueSerialNo, 1, 3);
                Grid.SetColumnSpan(valueSerialNo, 3);

                // Wrapping the grid in a ViewCell is what lets a custom layout serve as a ListView
                // row.
                var viewCell = new ViewCell { View = grid };             

                return viewCell;
            });

            ItemTemplate = template;           

            // Rows differ in height depending on how many detail rows are visible. Without uneven
            // rows, every cell would use one fixed row height and the detail rows could be cut
            // off.
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.Default;
            SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];

        }
    }
}

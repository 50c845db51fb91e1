/*
 * Sets up a list view whose rows each show one item as a four-row, three-column grid. Controls
 * bind by name to the item's ImageSource, ItemId, Description, Description2,
 * IsVisibleDescription2, DocumentQuantityFullFormatted and CollectedQuantityFullFormatted
 * properties. The image and the three text labels fill the top three rows, and the two quantities
 * share the bottom row. Row heights follow content, so the list allows rows of different heights.
 */
using Xamarin.Forms;

namespace SelveVik.UserInterface.ListViews
{
    public class DocumentLinesListView : Xamarin.Forms.ListView
    {
        public DocumentLinesListView()
        {
            #region ItemTemplate
            // The factory runs for each cell the list creates, so every row gets its own controls,
            // and the bindings resolve against the item shown in that cell.
            var dataTemplate = new Xamarin.Forms.DataTemplate(() =>
            {
                #region grid
                // The resource is looked up each time a cell is built; the cast fails if the key
                // holds something other than a Color.
                Xamarin.Forms.Grid grid = new Xamarin.Forms.Grid
                {
                    BackgroundColor = (Xamarin.Forms.Color)(Xamarin.Forms.Application.Current.Resources["backgroundColorPrimary"]),
                    VerticalOptions = Xamarin.Forms.LayoutOptions.Start
                };
                // Star weights 0.2, 0.4 and 0.4 split the width 1:2:2, so a 300-unit row gives
                // columns of 60, 120 and 120.
                grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(0.2, Xamarin.Forms.GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(0.4, Xamarin.Forms.GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(0.4, Xamarin.Forms.GridUnitType.Star) });
                // All four rows size to their content; the image spans rows 0 to 2, so its height
                // also affects those rows.
                grid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition { Height = Xamarin.Forms.GridLength.Auto });
                grid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition { Height = Xamarin.Forms.GridLength.Auto });
                grid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition { Height = Xamarin.Forms.GridLength.Auto });
                grid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition { Height = Xamarin.Forms.GridLength.Auto });
                #endregion

                #region ImageCoordinator
                var imageCoordinator = new SelveVik.UserInterface.Image.ImageCustom();
                // The image gets its picture by binding the FFImageLoading CachedImage source
                // property to the item's ImageSource.
                imageCoordinator.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImageSource");
                #endregion

                #region itemId
                var labelItemId = new Xamarin.Forms.Label
                {
                    TextColor = (Xamarin.Forms.Color)(Xamarin.Forms.Application.Current.Resources["textColorPrimaryDark"]),
                    FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start
                };
                labelItemId.SetBinding(Xamarin.Forms.Label.TextProperty, "ItemId");
                #endregion

                #region description
                // MaxLines with WordWrap caps the description at two wrapped lines, so long text
                // cannot grow the row without limit.
                var labelDescription = new Xamarin.Forms.Label
                {
                    TextColor = (Xamarin.Forms.Color)(Xamarin.Forms.Application.Current.Resources["textColorPrimaryDark"]),
                    FontAttributes = Xamarin.Forms.FontAttributes.None,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                    MaxLines = 2,
                    LineBreakMode = Xamarin.Forms.LineBreakMode.WordWrap
                };
                labelDescription.SetBinding(Xamarin.Forms.Label.TextProperty, "Description");
                #endregion

                #region description2
                var labelDescription2 = new Xamarin.Forms.Label
                {
                    TextColor = (Xamarin.Forms.Color)(Xamarin.Forms.Application.Current.Resources["textColorPrimary"]),
                    FontAttributes = Xamarin.Forms.FontAttributes.None,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                    MaxLines = 2,
                    LineBreakMode = Xamarin.Forms.LineBreakMode.WordWrap
                };
                labelDescription2.SetBinding(Xamarin.Forms.Label.TextProperty, "Description2");
                // The item controls both the text and whether the second description shows at all,
                // through a separate boolean property.
                labelDescription2.SetBinding(Xamarin.Forms.Label.IsVisibleProperty, "IsVisibleDescription2");
                #endregion

                #region documentQuantityFullFormatted
                var labelDocumentQuantityFullFormatted = new Xamarin.Forms.Label
                {
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                    Margin = new Xamarin.Forms.Thickness(10, 0, 0, 0)
                };
                labelDocumentQuantityFullFormatted.SetBinding(Xamarin.Forms.Label.TextProperty, "DocumentQuantityFullFormatted");
                #endregion

                #region collectedquantityfullformatted
                var labelCollectedQuantityFullFormatted = new Xamarin.Forms.Label
                {
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                };
                labelCollectedQuantityFullFormatted.SetBinding(Xamarin.Forms.Label.TextProperty, "CollectedQuantityFullFormatted");
                #endregion

                // The image takes column 0 across the three text rows, and each text label spans
                // columns 1 and 2 beside it.
                grid.Children.Add(imageCoordinator, 0, 0);
                Xamarin.Forms.Grid.SetRowSpan(imageCoordinator, 3);
                grid.Children.Add(labelItemId, 1, 0);
                Xamarin.Forms.Grid.SetColumnSpan(labelItemId, 2);
                grid.Children.Add(labelDescription, 1, 1);
                Xamarin.Forms.Grid.SetColumnSpan(labelDescription, 2);
                grid.Children.Add(labelDescription2, 1, 2);
                Xamarin.Forms.Grid.SetColumnSpan(labelDescription2, 2);
                // In the bottom row, the document quantity spans columns 0 and 1, which is 0.6 of
                // the width. The collected quantity gets column 2, which is 0.4 of the width.
                grid.Children.Add(labelDocumentQuantityFullFormatted, 0, 3);
                Xamarin.Forms.Grid.SetColumnSpan(labelDocumentQuantityFullFormatted, 2);
                grid.Children.Add(labelCollectedQuantityFullFormatted, 2, 3);

                return new Xamarin.Forms.ViewCell { View = grid };
            });
            #endregion

            this.ItemTemplate = dataTemplate;
            // Uneven rows let each cell take its own height, since wrapped descriptions and a
            // hidden Description2 change how tall a row is.
            this.HasUnevenRows = true;
            this.SeparatorVisibility = Xamarin.Forms.SeparatorVisibility.Default;
            // Unlike the per-cell lookups in the template, this resource is read once when the
            // list is built.
            this.SeparatorColor = (Xamarin.Forms.Color)(Xamarin.Forms.Application.Current.Resources["textColorPrimary"]);
        }
    }
}

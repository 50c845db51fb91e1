/*
 * Shows a list in which each row is a two-row grid: a bold, underlined description across the full
 * width, then four centered values bound to formatted height, width, length and weight. The
 * template builds a fresh grid for each cell, and the list lets rows grow to fit their content.
 */
using Xamarin.Forms;

namespace SelveVik.UserInterface.ListViews
{
	public class ReferenceBoxesListView : ListView
	{
		public ReferenceBoxesListView()
		{
			DataTemplate dataTemplate = new DataTemplate(() =>
			{
				// Zero spacing makes the four columns and the two rows meet with no gaps between
				// them.
				var grid = new Grid()
				{
					BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"],
					ColumnSpacing = 0f,
					RowSpacing = 0f
				};

				// Four equal weights of 2.5 give each column 2.5/10, a quarter of the row width.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				var label0 = new Label
				{
					TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
					FontAttributes = FontAttributes.Bold,
					TextDecorations = TextDecorations.Underline,
					Margin = new Thickness(3, 6, 0, 6)
				};

				label0.SetBinding(Label.TextProperty, "DescriptionFormatted");

				Label label1 = new Label
				{
					TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
					HorizontalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 6, 0, 6),
				};
				label1.SetBinding(Label.TextProperty, "HeightFormatted");

				Label label2 = new Label
				{
					TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
					HorizontalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 6, 0, 6)
				};
				label2.SetBinding(Label.TextProperty, "WidthFormatted");

				Label label3 = new Label
				{
					TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
					HorizontalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 6, 0, 6)
				};
				label3.SetBinding(Label.TextProperty, "LengthFormatted");

				Label label4 = new Label
				{
					TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
					HorizontalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 6, 0, 6)
				};
				label4.SetBinding(Label.TextProperty, "WeightFormatted");

				grid.Children.Add(label0, 0, 0);
				// Spanning all four columns gives the description the full row width instead of
				// only the first quarter; without the span, long text would wrap inside one
				// column.
				Grid.SetColumnSpan(label0, 4);
				grid.Children.Add(label1, 0, 1);
				grid.Children.Add(label2, 1, 1);
				grid.Children.Add(label3, 2, 1);
				grid.Children.Add(label4, 3, 1);

				return new ViewCell { View = grid };
			});

			ItemTemplate = dataTemplate;
			// Uneven rows let each cell take the height its two Auto rows need; with a fixed row
			// height the second line could be clipped.
			HasUnevenRows = true;
			SeparatorVisibility = SeparatorVisibility.Default;
			SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
		}
	}
}

/*
 * Shows a list of two-column rows: each item's ItemId in bold on the left and its
 * QuantityOrSerialNum centered on the right, built for each cell from one shared template.
 */
using Xamarin.Forms;

namespace SelveVik.UserInterface.ListViews
{
	public class RecolacationItemsListView : ListView
	{
		public RecolacationItemsListView()
		{
			DataTemplate dataTemplate = new DataTemplate(() =>
			{
				var grid = new Grid()
				{
					BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"]
				};

				// Two equal star weights split the row width in half, e.g. 5/(5+5) = 0.5 each;
				// only the ratio between them matters, not the number 5.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });


				var label0 = new Label
				{
					TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
					FontAttributes = FontAttributes.Bold,
					HorizontalOptions = LayoutOptions.Start,
					Margin = new Thickness(3, 6, 0, 6)
				};

				label0.SetBinding(Label.TextProperty, "ItemId");

				Label label1 = new Label
				{
					TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
					HorizontalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 6, 0, 6)
				};

				// Binding paths resolve against each row's item; an item without this property
				// leaves the label empty rather than throwing.
				label1.SetBinding(Label.TextProperty, "QuantityOrSerialNum");

				grid.Children.Add(label0, 0, 0);
				grid.Children.Add(label1, 1, 0);

				return new ViewCell { View = grid };
			});

			ItemTemplate = dataTemplate;
			HasUnevenRows = true;
			SeparatorVisibility = SeparatorVisibility.Default;
			SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
		}
	}
}

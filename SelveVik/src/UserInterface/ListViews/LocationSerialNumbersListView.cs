/*
 * Shows a list in which each row displays one item's SerialNo in bold on the primary background,
 * with separators between rows colored from application resources.
 */
using Xamarin.Forms;

namespace SelveVik.UserInterface.ListViews
{
	public class LocationSerialNumbersListView : ListView
	{
		public LocationSerialNumbersListView()
		{
			// The factory runs once for each cell the list creates, so every row gets its own grid
			// and label; the resource keys must exist and hold Color values, or the lookup or cast
			// fails.
			DataTemplate dataTemplate = new DataTemplate(() =>
			{
				var grid = new Grid()
				{
					BackgroundColor = (Color)Application.Current.Resources["backgroundColorPrimary"]
				};

				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });


				var label0 = new Label
				{
					TextColor = (Color)Application.Current.Resources["textColorPrimaryDark"],
					FontAttributes = FontAttributes.Bold,
					HorizontalOptions = LayoutOptions.Start,
					Margin = new Thickness(3, 6, 0, 6)
				};

				label0.SetBinding(Label.TextProperty, "SerialNo");

				grid.Children.Add(label0, 0, 0);

				return new ViewCell { View = grid };
			});

			ItemTemplate = dataTemplate;
			HasUnevenRows = true;
			SeparatorVisibility = SeparatorVisibility.Default;
			SeparatorColor = (Color)Application.Current.Resources["textColorPrimary"];
		}
	}
}

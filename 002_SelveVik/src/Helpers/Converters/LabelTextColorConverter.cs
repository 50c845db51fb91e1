using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelveVik.Helpers.Converters
{
    /// <summary>
    /// Turns a view model's colour value into a Color for TextColor. The value may be a Color, the
    /// key of an application resource holding a Color (e.g. "TextColorPrimaryDark"), or a colour
    /// name or hex string (e.g. "Green", "#FF0000"). Anything else gives Color.Default.
    /// </summary>
    public class LabelTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Color color)
            {
                return color;
            }

            if (!(value is string text) || string.IsNullOrWhiteSpace(text))
            {
                return Color.Default;
            }

            // Resource keys are tried first, since a key such as "TextColorPrimaryDark" is not a
            // colour name.
            if (Application.Current?.Resources != null
                && Application.Current.Resources.TryGetValue(text, out object resource)
                && resource is Color resourceColor)
            {
                return resourceColor;
            }

            try
            {
                return new ColorTypeConverter().ConvertFromInvariantString(text);
            }
            catch (InvalidOperationException)
            {
                return Color.Default;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

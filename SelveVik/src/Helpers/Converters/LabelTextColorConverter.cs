using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelveVik.Helpers.Converters
{
    /// <summary>
    /// Turns a view model's colour name into a Color for TextColor: the key of an application
    /// resource holding a Color (e.g. "TextColorPrimaryDark") or a colour name (e.g. "Green").
    /// </summary>
    public class LabelTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string text))
            {
                return Color.Default;
            }

            // Resource keys are tried first, since a key such as "TextColorPrimaryDark" is not a
            // colour name.
            if (Application.Current.Resources.TryGetValue(text, out object resource))
            {
                return resource;
            }

            return new ColorTypeConverter().ConvertFromInvariantString(text);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

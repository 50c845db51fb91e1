using System;
using System.Globalization;

namespace SelveVik.Helpers
{
    /// <summary>
    /// Culture-independent conversions between numbers or dates and the text shown and typed in
    /// the app. Numbers are written with '.' and no thousands separator; both '.' and ',' are read
    /// as the decimal separator.
    /// </summary>
    public static class StringHelper
    {
        private const int DefaultDecimals = 3;

        /// <summary>
        /// Up to three decimals, trailing zeros dropped: 5 → "5", 2.50 → "2.5", 1.2345 → "1.235".
        /// </summary>
        public static string ConvertDecimalToString(this decimal value)
        {
            return ConvertDecimalToString(value, DefaultDecimals);
        }

        /// <summary>
        /// Rounded to at most <paramref name="decimals"/> decimals, trailing zeros dropped:
        /// (1.256, 2) → "1.26", (3.0, 2) → "3".
        /// </summary>
        public static string ConvertDecimalToString(this decimal value, int decimals)
        {
            string format = decimals > 0 ? "0." + new string('#', decimals) : "0";
            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        public static string ConvertDecimalToString(this int value)
        {
            return ConvertDecimalToString((decimal)value);
        }

        /// <summary>
        /// Null for null, otherwise as ConvertDecimalToString.
        /// </summary>
        public static string ConvertNullableDecimalToString(this decimal? value)
        {
            return value.HasValue ? ConvertDecimalToString(value.Value) : null;
        }

        /// <summary>
        /// "12.5", "12,5" and " 12.5 " all give 12.5; empty or unreadable text gives 0 (callers
        /// validate the text before converting it).
        /// </summary>
        public static decimal ConvertStringToDecimal(this string value)
        {
            return ConvertStringToDecimalNULL(value) ?? 0m;
        }

        /// <summary>
        /// As ConvertStringToDecimal, but empty or unreadable text gives null.
        /// </summary>
        public static decimal? ConvertStringToDecimalNULL(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            const NumberStyles styles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;
            if (decimal.TryParse(value.Replace(',', '.'), styles, CultureInfo.InvariantCulture, out decimal result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Date as day.month.year, e.g. "05.03.2024".
        /// </summary>
        public static string ConvertDateTimeToString(this DateTime value)
        {
            return value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }
    }
}

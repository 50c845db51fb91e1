using Xamarin.Forms;

namespace SelveVik.Helpers.Fonts
{
    /// <summary>
    /// Builds icon images from Font Awesome 5 (solid) glyphs. The font file is an Android asset
    /// of the head.
    /// </summary>
    public static class FAOperations
    {
        private const string FontFamily = "fa-solid-900.ttf#Font Awesome 5 Free Solid";
        private const double DefaultSize = 30;

        public const string info_circle = "\uF05A";

        /// <summary>
        /// Glyph with an optional colour and size; without them the platform's default colour and
        /// a 30 unit size are used (toolbar and tab icons).
        /// </summary>
        public static FontImageSource GetFontImageSource(string imageSource, Color color = default, double size = DefaultSize)
        {
            return new FontImageSource
            {
                Glyph = imageSource,
                // default(Color) counts as "no colour" like Color.Default, but only Color.Default
                // equals the property's own default.
                Color = color.IsDefault ? Color.Default : color,
                Size = size,
                FontFamily = FontFamily
            };
        }

        /// <summary>
        /// Same as above, for callers that name the arguments imageColor and imageSize.
        /// </summary>
        public static FontImageSource GetFontImageSource(string imageSource, Color imageColor, int imageSize)
        {
            return GetFontImageSource(imageSource, color: imageColor, size: imageSize);
        }
    }
}

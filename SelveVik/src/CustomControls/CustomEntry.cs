using Xamarin.Forms;

namespace SelveVik.CustomControls
{
    /// <summary>
    /// Entry with a coloured border and optionally rounded corners. The three properties are only
    /// carried here; no platform renderer of the head draws the border.
    /// </summary>
    public class CustomEntry : Entry
    {
        public Color BorderColor { get; set; }

        /// <summary>
        /// Corner radius of the border; used only while IsCurvedCornersEnabled is true.
        /// </summary>
        public int CornerRadius { get; set; }

        public bool IsCurvedCornersEnabled { get; set; }
    }
}

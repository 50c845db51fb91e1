using Xamarin.Forms;

namespace SelveVik.CustomControls
{
    /// <summary>
    /// Invisible entry that pages focus so the scanner's keystrokes land in it and not in a
    /// quantity box. The scanned code itself reaches the page through MainActivity's
    /// MessagingCenter message, so the text typed here is dropped when the scan's Enter arrives.
    /// </summary>
    public class ScanEntry : Entry
    {
        public ScanEntry()
        {
            // Fully transparent and not touchable, so it can overlap other controls in its grid
            // cell without hiding them or taking their taps. IsVisible stays true: a hidden view
            // cannot take focus.
            Opacity = 0;
            InputTransparent = true;
            Completed += (sender, e) => Text = string.Empty;
        }
    }
}

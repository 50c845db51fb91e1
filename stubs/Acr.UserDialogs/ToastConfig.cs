// Stand-in for the Acr.UserDialogs package, which the registry does not serve: the static toast
// defaults SelveVik sets before each UserDialogs.Toast. The renderer that shows the toast
// message may read them.
using System.Drawing;

namespace Acr.UserDialogs
{
    public static class ToastConfig
    {
        public static Color DefaultBackgroundColor { get; set; }
        public static Color DefaultMessageTextColor { get; set; }
        public static ToastPosition DefaultPosition { get; set; } = ToastPosition.Bottom;
    }

    public enum ToastPosition
    {
        Bottom,
        Top,
    }
}

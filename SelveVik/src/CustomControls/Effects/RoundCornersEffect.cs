using Xamarin.Forms;

namespace SelveVik.CustomControls.Effects
{
    /// <summary>
    /// Attached corner radius for any view, set from XAML
    /// (effects:RoundCornersEffect.CornerRadius="...") or code. Only the value is kept: no
    /// platform effect of the head draws it.
    /// </summary>
    public static class RoundCornersEffect
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.CreateAttached("CornerRadius", typeof(int), typeof(RoundCornersEffect), 0);

        /// <summary>
        /// XAML needs the getter to know the attached property's type.
        /// </summary>
        public static int GetCornerRadius(BindableObject view)
        {
            return (int)view.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(this BindableObject view, int value)
        {
            view.SetValue(CornerRadiusProperty, value);
        }
    }
}

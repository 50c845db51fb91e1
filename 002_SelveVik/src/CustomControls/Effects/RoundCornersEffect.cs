using System.Linq;
using Xamarin.Forms;

namespace SelveVik.CustomControls.Effects
{
    /// <summary>
    /// Attached corner radius for any view, set from XAML
    /// (effects:RoundCornersEffect.CornerRadius="...") or code. A radius above 0 also adds a
    /// routing effect "SelveVik.RoundCornersEffect" that a platform effect exported under that
    /// name can pick up; without one the effect does nothing.
    /// </summary>
    public static class RoundCornersEffect
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.CreateAttached("CornerRadius", typeof(int), typeof(RoundCornersEffect), 0,
                propertyChanged: OnCornerRadiusChanged);

        public static int GetCornerRadius(BindableObject view)
        {
            return (int)view.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(this BindableObject view, int value)
        {
            view.SetValue(CornerRadiusProperty, value);
        }

        private static void OnCornerRadiusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is View view))
            {
                return;
            }

            var effect = view.Effects.OfType<RoundCornersRoutingEffect>().FirstOrDefault();
            if ((int)newValue > 0)
            {
                if (effect == null)
                {
                    view.Effects.Add(new RoundCornersRoutingEffect());
                }
            }
            else if (effect != null)
            {
                view.Effects.Remove(effect);
            }
        }

        private class RoundCornersRoutingEffect : RoutingEffect
        {
            public RoundCornersRoutingEffect() : base("SelveVik.RoundCornersEffect")
            {
            }
        }
    }
}

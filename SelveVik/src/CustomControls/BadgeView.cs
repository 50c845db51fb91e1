/*
 * Shows a short text in a rounded, coloured frame. Text and BadgeColor are bindable properties,
 * and the constructor binds the inner label's text and the frame's background to them, so setting
 * either one, from code, XAML or a binding, updates what is drawn.
 */
using Xamarin.Forms;

namespace SelveVik.CustomControls
{
    /// <summary>
    /// Small coloured frame showing a short text, e.g. a document count over a button.
    /// </summary>
    public class BadgeView : ContentView
    {
        /// <summary>
        /// Defaults to an empty string, so a new badge shows no text until Text is set.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(BadgeView), string.Empty);

        public static readonly BindableProperty BadgeColorProperty =
            BindableProperty.Create(nameof(BadgeColor), typeof(Color), typeof(BadgeView), Color.Red);

        public BadgeView()
        {
            var label = new Label
            {
                TextColor = Color.White,
                FontSize = 10,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Both bindings read this view itself, so they keep working whatever BindingContext
            // the page gives the badge.
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));

            // A minimum width of 16 is twice the corner radius of 8, so a one-character badge
            // stays at least as wide as its two rounded ends.
            var frame = new Frame
            {
                Padding = new Thickness(5, 1),
                CornerRadius = 8,
                HasShadow = false,
                MinimumWidthRequest = 16,
                Content = label
            };
            // The colour goes on the frame, not the label, so the whole rounded shape is tinted
            // while the text stays white.
            frame.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(BadgeColor), source: this));

            Content = frame;
        }

        public string Text
        {
            // Reads go through the bindable property store, so a value set by a binding or style
            // is returned here too.
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color BadgeColor
        {
            get => (Color)GetValue(BadgeColorProperty);
            set => SetValue(BadgeColorProperty, value);
        }
    }
}

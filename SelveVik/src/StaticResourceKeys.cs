namespace SelveVik
{
    /// <summary>
    /// Keys of the application resources that App's constructor adds (App.xaml.cs): Color values,
    /// the keyed styles, and the medium corner radius as a string ("10").
    /// </summary>
    public static class StaticResourceKeys
    {
        // Color
        public const string TextColorPrimary = "textColorPrimary";
        public const string TextColorPrimaryDark = "textColorPrimaryDark";
        public const string TextColorErrorMessage = "textColorErrorMessage";
        public const string BackgroundColorPrimary = "backgroundColorPrimary";
        public const string ColorAccentLightBlue = "colorAccentLightBlue";

        // Style
        public const string MainContentStackLayout = "mainContentStackLayout";
        public const string FrameListViewStyle = "frameListViewStyle";

        // string, read through Convert.ToInt32
        public const string MediumCornerRadius = "mediumCornerRadius";
    }
}

// Stand-in for the Xamarin.FFImageLoading.Forms package, which the registry does not serve:
// CachedImage as a plain Xamarin.Forms Image (Source, Aspect and SourceProperty inherited) with
// the download/cache settings SelveVik's ImageCustom sets, kept as plain properties that change
// nothing.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public double DownsampleWidth { get; set; }
        public double DownsampleHeight { get; set; }
        public bool DownsampleToViewSize { get; set; }
        public TimeSpan? CacheDuration { get; set; }
        public int RetryCount { get; set; }
        public int RetryDelay { get; set; }
        public bool? BitmapOptimizations { get; set; }
        public ImageSource LoadingPlaceholder { get; set; }
    }
}

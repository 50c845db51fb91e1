/*
 * Sets up a cached image view as a centred 55 by 55 icon, decoded at that size and kept in cache
 * for a day. It shows a placeholder while loading and makes no retries when a load fails.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using static System.TimeSpan;

namespace SelveVik.UserInterface.Image
{
    public class ImageCustom : CachedImage
    {
        public ImageCustom()
        {
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;

            WidthRequest = 55;
            HeightRequest = 55;

            DownsampleWidth = 55;
            DownsampleHeight = 55;

            Aspect = Aspect.AspectFit;

            CacheDuration = FromDays(1);

            DownsampleToViewSize = true;

            RetryCount = 0;

            RetryDelay = 250;

            BitmapOptimizations = false;

            LoadingPlaceholder = "Loading55x55.png";
        }
    }
}

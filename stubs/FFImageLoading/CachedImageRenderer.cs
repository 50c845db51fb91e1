// Stand-in for the Xamarin.FFImageLoading.Forms package's Android platform part, which the
// registry does not serve: the head's CachedImageRenderer.Init call. CachedImage is a plain Image
// here, so there is nothing to set up.
namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer) { }
    }
}

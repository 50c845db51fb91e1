// Stand-in for Android.Net.Uri (Mono.Android): a parsed URI string.
namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _uri;

        private Uri(string uri)
        {
            _uri = uri;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _uri;
    }
}

// Stand-in for Android.Content.BroadcastReceiver (Mono.Android). Nothing broadcasts on this host;
// a caller may call OnReceive directly.
namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

using Android.Content;

namespace SelveVik.Droid
{
    /// <summary>
    /// The scanner's broadcast receiver. MainActivity only declares a field of this type and never
    /// creates or registers one, so it receives nothing; scans arrive as key events.
    /// </summary>
    public class DataWedgeReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
        }
    }
}

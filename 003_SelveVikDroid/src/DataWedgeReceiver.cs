using Android.Content;
using Xamarin.Forms;

namespace SelveVik.Droid
{
    /// <summary>
    /// Receives the scans a Zebra scanner's DataWedge broadcasts and hands them on like the
    /// scanner keystrokes: codes that start with '^'.
    /// </summary>
    public class DataWedgeReceiver : BroadcastReceiver
    {
        private const string DataString = "com.symbol.datawedge.data_string";

        public override void OnReceive(Context context, Intent intent)
        {
            string code = intent.GetStringExtra(DataString);
            if (code != null && code.StartsWith('^') && code.Length > 1)
            {
                MessagingCenter.Send<object, string>(this, "MessagingCallback_SendCode_FromBarcodeScanner", code);
            }
        }
    }
}

using System.Collections.Generic;
using Android.Views;
using SelveVik.Tests.Harness;
using Xamarin.Forms;
using Xunit;

namespace SelveVik.Tests
{
    /// <summary>
    /// The scanner, the hardware Enter key and Back, as MainActivity and App handle them.
    /// </summary>
    public class DeviceInputTests
    {
        /// <summary>
        /// Returns the codes published on the scanner message while the events are dispatched on
        /// the UI thread. The finally block removes the subscription even when dispatch throws, so
        /// later calls don't collect into this list.
        /// </summary>
        private static List<string> Scans(AppSession app, params KeyEvent[] events)
        {
            var scans = new List<string>();
            var subscriber = new object();
            MessagingCenter.Subscribe<object, string>(subscriber, "MessagingCallback_SendCode_FromBarcodeScanner", (s, code) => scans.Add(code));
            try
            {
                app.Screen.Ui.Invoke(() =>
                {
                    foreach (var e in events)
                    {
                        app.Activity.DispatchKeyEvent(e);
                    }
                });
            }
            finally
            {
                MessagingCenter.Unsubscribe<object, string>(subscriber, "MessagingCallback_SendCode_FromBarcodeScanner");
            }
            return scans;
        }

        /// <summary>
        /// A scanner's typing: Shift down, one key Up carrying each character, then Enter from
        /// enterDeviceId.
        /// </summary>
        private static KeyEvent[] Typed(string code, int deviceId, int enterDeviceId)
        {
            var events = new List<KeyEvent> { new KeyEvent(KeyEventActions.Down, Keycode.ShiftLeft, null, deviceId) };
            foreach (char c in code)
            {
                events.Add(new KeyEvent(KeyEventActions.Up, Keycode.A, null, deviceId, c));
            }
            events.Add(new KeyEvent(KeyEventActions.Up, Keycode.Enter, null, enterDeviceId));
            return events.ToArray();
        }

        [Fact]
        public void ScannerCodesReachTheSubscribersOnlyWithTheCaret()
        {
            using var app = new AppSession(pointAtServer: false);

            // A whole code in one Multiple event is passed on only when it starts with the caret.
            Assert.Equal(new[] { "^A12" }, Scans(app, new KeyEvent(KeyEventActions.Multiple, Keycode.Unknown, "^A12")));
            Assert.Empty(Scans(app, new KeyEvent(KeyEventActions.Multiple, Keycode.Unknown, "A12")));
            Assert.Equal(new[] { "^B7" }, Scans(app, Typed("^B7", -1, -1)));
            Assert.Empty(Scans(app, Typed("B7", -1, -1)));
            // The code still ends when Enter comes from another device (7) than the characters
            // (-1).
            Assert.Equal(new[] { "^C3" }, Scans(app, Typed("^C3", -1, 7)));
        }

        [Fact]
        public void HardwareEnterIsAnnounced()
        {
            using var app = new AppSession(pointAtServer: false);
            int enters = 0;
            var subscriber = new object();
            MessagingCenter.Subscribe<object>(subscriber, "MessagingCallback_PressedButton_Enter", s => enters++);

            app.Screen.Ui.Invoke(() => app.Activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Enter, null, 7, 0, InputSourceType.Keyboard, 28)));
            // The subscription is removed before the assert so later dispatches don't count here.
            MessagingCenter.Unsubscribe<object>(subscriber, "MessagingCallback_PressedButton_Enter");

            Assert.Equal(1, enters);
        }
    }
}

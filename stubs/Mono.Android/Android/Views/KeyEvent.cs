// Stand-in for Android.Views.KeyEvent, Keycode, KeyEventActions and InputSourceType
// (Mono.Android). Values follow the Android API documentation.
namespace Android.Views
{
    public class KeyEvent : Java.Lang.Object
    {
        /// <summary>Host-side constructor with every field the head reads. A scanner in "whole
        /// string" mode sends <c>new KeyEvent(KeyEventActions.Multiple, Keycode.Unknown, code)</c>.</summary>
        public KeyEvent(KeyEventActions action, Keycode code, string characters,
            int deviceId = 0, int unicodeChar = 0, InputSourceType source = InputSourceType.Keyboard, int scanCode = 0)
        {
            Action = action;
            KeyCode = code;
            Characters = characters;
            DeviceId = deviceId;
            UnicodeChar = unicodeChar;
            Source = source;
            ScanCode = scanCode;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        public string Characters { get; }
        public int DeviceId { get; }
        public int UnicodeChar { get; }
        public InputSourceType Source { get; }
        public int ScanCode { get; }
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
        Multiple = 2,
    }

    public enum InputSourceType
    {
        Unknown = 0,
        None = 0,
        Keyboard = 0x101,
    }

    public enum Keycode
    {
        Unknown = 0,
        A = 29,
        ShiftLeft = 59,
        Enter = 66,
    }
}

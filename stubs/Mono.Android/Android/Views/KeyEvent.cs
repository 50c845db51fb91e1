// Stand-in for Android.Views.KeyEvent, Keycode, KeyEventActions and InputSourceType
// (Mono.Android). Values follow the Android API documentation.
namespace Android.Views
{
    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
            : this(action, code, null)
        {
        }

        /// <summary>Host-side constructor with every field the head reads. A scanner in "whole
        /// string" mode sends <c>new KeyEvent(KeyEventActions.Multiple, Keycode.Unknown, code)</c>.
        /// Without <paramref name="unicodeChar"/> the character of a letter/digit key is used.</summary>
        public KeyEvent(KeyEventActions action, Keycode code, string characters,
            int deviceId = 0, int unicodeChar = 0, InputSourceType source = InputSourceType.Keyboard, int scanCode = 0)
        {
            Action = action;
            KeyCode = code;
            Characters = characters;
            DeviceId = deviceId;
            UnicodeChar = unicodeChar != 0 ? unicodeChar : DefaultChar(code);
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

        private static int DefaultChar(Keycode code)
        {
            if (code >= Keycode.Num0 && code <= Keycode.Num9) return '0' + (code - Keycode.Num0);
            if (code >= Keycode.A && code <= Keycode.Z) return 'a' + (code - Keycode.A);
            if (code == Keycode.Space) return ' ';
            return 0;
        }

        public override string ToString() => $"KeyEvent {Action} {KeyCode} '{Characters}' dev={DeviceId}";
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
        Dpad = 0x201,
        Touchscreen = 0x1002,
    }

    public enum Keycode
    {
        Unknown = 0,
        Back = 4,
        Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11,
        Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
        A = 29, B = 30, C = 31, D = 32, E = 33, F = 34, G = 35, H = 36, I = 37, J = 38,
        K = 39, L = 40, M = 41, N = 42, O = 43, P = 44, Q = 45, R = 46, S = 47, T = 48,
        U = 49, V = 50, W = 51, X = 52, Y = 53, Z = 54,
        ShiftLeft = 59,
        ShiftRight = 60,
        Tab = 61,
        Space = 62,
        Enter = 66,
        Del = 67,
    }
}

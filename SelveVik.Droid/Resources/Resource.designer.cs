// The resource ids of Resources/ and Properties/AndroidManifest.xml, as aapt numbers them.
namespace SelveVik.Droid
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int sliding_tabs = 0x7f040000;
            public const int toolbar = 0x7f040001;
        }

        public partial class Layout
        {
            public const int Tabbar = 0x7f020000;
            public const int Toolbar = 0x7f020001;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f030000;
        }
    }
}

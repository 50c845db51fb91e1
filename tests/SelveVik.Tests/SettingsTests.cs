using System.IO;
using Xunit;

namespace SelveVik.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void MissingOrBlankNodeGivesTheDefault()
        {
            // ApiHost holds only spaces, so blank counts like missing and gives the default;
            // PrinterNo has no node at all.
            File.WriteAllText(TestEnvironment.SettingsFile,
                "<configuration><appSettings><ApiHost>  </ApiHost><ApiPort>5080</ApiPort></appSettings></configuration>");

            Assert.Equal("default", AWMSData.ReadNodeValue("ApiHost", "default"));
            Assert.Equal("1", AWMSData.ReadNodeValue("PrinterNo", "1"));
            Assert.Equal("5080", AWMSData.ReadNodeValue("ApiPort", ""));
        }

        [Fact]
        public void WriteNodeValueCreatesTheNodeAndSaveSettingsRoundTrips()
        {
            File.Delete(TestEnvironment.SettingsFile);
            AWMSData.ReadNodeValue("ApiHost", "");

            // The settings file was deleted above, so this write has to create the UserId node
            // rather than update one.
            AWMSData.WriteNodeValue("UserId", "U7");
            // Arguments are positional after host, port and printer number; only PartNo and UseSSL
            // are checked, both expected back as "True".
            AWMSData.SaveSettings("127.0.0.1", "5080", "3", "True", "False", "True", "False", "True", "False", "True");

            Assert.Contains("<UserId>U7</UserId>", File.ReadAllText(TestEnvironment.SettingsFile));
            AWMSData.LoadSettings();
            Assert.Equal("U7", AWMSData.Settings.UserId);
            Assert.Equal("127.0.0.1", AWMSData.Settings.ApiHost);
            Assert.Equal("5080", AWMSData.Settings.ApiPort);
            // The stored text "3" comes back as the integer 3.
            Assert.Equal(3, AWMSData.GetPrinterNo());
            Assert.Equal("True", AWMSData.Settings.PartNo);
            Assert.Equal("True", AWMSData.Settings.UseSSL);
        }

        /// <summary>
        /// A port of "0" or empty leaves the port out of the URL, and useSsl "True" switches the
        /// scheme to https.
        /// </summary>
        [Theory]
        [InlineData("host", "5080", "False", "http://host:5080/")]
        [InlineData("host", "443", "True", "https://host:443/")]
        [InlineData("host", "0", "False", "http://host/")]
        [InlineData("host", "", "True", "https://host/")]
        public void ApiUrlFollowsSslAndPort(string host, string port, string useSsl, string expected)
        {
            Assert.Equal(expected, AWMSData.GetApiURL(host, port, useSsl));
        }
    }
}

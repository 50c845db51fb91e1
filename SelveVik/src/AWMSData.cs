/*
 * Holds app-wide state in static members: device settings kept as XML in a text file in the
 * documents folder, two SignalR hub connections, and session data set after login. LoadSettings
 * fills the shared Settings object by calling ReadNodeValue once per key, and ReadNodeValue
 * creates the file with an empty appSettings section if it is missing. WriteNodeValue adds or
 * updates one element, saves the file and reloads every setting, so Settings matches the file
 * after each write. The API base URL is built from the loaded host, port and SSL flag, so
 * LoadSettings should run before InitializeSignalR.
 */
using FFImageLoading.Forms;
using Microsoft.AspNetCore.SignalR.Client;
using SelveVik.Models.Settings;
using SelveVik.Services.Helpers;
using SelveVik.Services.Models.Documents.Boxes;
using SelveVik.Services.Models.Nomenclature;
using SelveVik.Services.Models.User;
using SelveVik.Services.Models.User.Enums;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace SelveVik
{
    public class AWMSData
    {
        /// <summary>
        /// Assigning this replaces the shared instance; LoadSettings then fills whichever instance
        /// is current.
        /// </summary>
        public static Settings Settings { set { settings = value; } get { return settings; } }
        private static Settings settings = new Settings();

        /// <summary>
        /// The file holds XML despite its extension.
        /// </summary>
        const string DeviceSettingsFile = "AWMSSettings.txt";
        private const string NotificationHubPath = "hubs/notificationHub";
        private const string UserHubPath = "hubs/userHub";

        private static HubConnection notificationHubConnection;
        public static HubConnection NotificationHubConnection
        {
            get
            {
                return notificationHubConnection;
            }
        }

        private static HubConnection userHubConnection;
        public static HubConnection UserHubConnection
        {
            get
            {
                return userHubConnection;
            }
        }

        public static async Task InitializeSignalR()
        {
            var host = GetApiURL();

            notificationHubConnection = new HubConnectionBuilder()
                .WithUrl(host + NotificationHubPath)
                .Build();

            userHubConnection = new HubConnectionBuilder()
                .WithUrl(host + UserHubPath)
                .Build();

            // Start errors are swallowed, so callers get no exception. The hubs start one after
            // the other, so if the first fails the second is not attempted and may stay unstarted.
            try
            {
                await notificationHubConnection.StartAsync();
                await userHubConnection.StartAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each call rereads the file once per key; the defaults are the text "False" for flags,
        /// "1" for the printer and empty strings for the host, port and user.
        /// </summary>
        public static void LoadSettings()
        {
            settings.BussinesGroupId = ReadNodeValue("BussinesGroupId", "0011");
            settings.UserId = ReadNodeValue("UserId", "");
            settings.ApiHost = ReadNodeValue("ApiHost", "");
            settings.ApiPort = ReadNodeValue("ApiPort", "");
            settings.PrinterNo = ReadNodeValue("PrinterNo", "1");
            settings.PartNo = ReadNodeValue("PartNo", false.ToString());
            settings.ExpiryDate = ReadNodeValue("ExpiryDate", false.ToString());
            settings.SerialNo = ReadNodeValue("SerialNo", false.ToString());
            settings.PreCollection = ReadNodeValue("PreCollection", false.ToString());
            settings.ConfirmQtyScan = ReadNodeValue("ConfirmQtyScan", false.ToString());
            settings.ReceiveNotifications = ReadNodeValue("ReceiveNotifications", false.ToString());
            settings.UseSSL = ReadNodeValue("UseSSL", false.ToString());
        }
        /// <summary>
        /// Seed content for a new settings file; ReadNodeValue and WriteNodeValue both look up
        /// configuration/appSettings, so this element must stay.
        /// </summary>
        private const string c_DefaultSettings =
@"<configuration>
                                <appSettings>
                                </appSettings>
                                </configuration>";



        /// <summary>
        /// Returns the element's text under appSettings, or DefValue when the element is absent or
        /// its text is blank.
        /// </summary>
        public static string ReadNodeValue(string NodeName, string DefValue)
        {
            // Read Node's value
            string fileName = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), DeviceSettingsFile);
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

            // Creating the file here lets WriteNodeValue assume it exists; WriteNodeValue opens it
            // without this check.
            if (!File.Exists(fileName))
            {
                doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                doc.LoadXml(c_DefaultSettings);
                doc.Save(fileName);
            }

            string text = "";
            using (StreamReader sr = new StreamReader(fileName))
            {
                text = sr.ReadToEnd();
            }
            doc.LoadXml(text);
            // If the file lacks configuration/appSettings, the first lookup returns null and the
            // chained call throws.
            XmlNode xn_Node = doc.SelectSingleNode("//configuration/appSettings").SelectSingleNode(NodeName);
            if (xn_Node == null || string.IsNullOrWhiteSpace(xn_Node.InnerText))
            {
                return DefValue;
            }
            return xn_Node.InnerText;
        }
        /// <summary>
        /// Needs the settings file to already exist, which a prior ReadNodeValue or LoadSettings
        /// call ensures.
        /// </summary>
        public static void WriteNodeValue(string NodeName, string value)
        {
            // Write Node's value (Create Node If is not exist)
            string fileName = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), DeviceSettingsFile);
            XmlDocument doc = new System.Xml.XmlDocument();

            string text = "";
            using (StreamReader sr = new StreamReader(fileName))
            {
                text = sr.ReadToEnd();
            }

            doc.LoadXml(text);
            XmlNode xn_Node = doc.SelectSingleNode("//configuration/appSettings");
            XmlNode xn_Value = xn_Node.SelectSingleNode(NodeName);
            if (xn_Value == null)
            {
                // The new element gets the root element's namespace, so it matches what later
                // lookups by plain name find in a file without a namespace.
                string nameSpace = doc.DocumentElement.NamespaceURI;
                xn_Value = doc.CreateNode(XmlNodeType.Element, NodeName, nameSpace);
                xn_Value.InnerText = value;
                xn_Node.AppendChild(xn_Value);
            }
            else xn_Value.InnerText = value;

            doc.Save(fileName);

            // Reloading after each save keeps Settings in step with the file, so a single write
            // costs one file save plus a full reread of every key.
            LoadSettings();
        }

        public static string GetApiURL()
        {
            return GenerateApiURL(settings.ApiHost, settings.ApiPort, settings.UseSSL);
        }

        public static string GetApiURL(string apiHost, string apiPort, string useSSL)
        {
            return GenerateApiURL(apiHost, apiPort, useSSL);
        }

        private static string GenerateApiURL(string apiHost, string apiPort, string useSSL)
        {
            var stringBuilder = new StringBuilder();

            // Convert.ToBoolean accepts "True"/"False" in any case and returns false for null; any
            // other text throws FormatException.
            if (Convert.ToBoolean(useSSL))
            {
                stringBuilder.Append("https://");
            }
            else
            {
                stringBuilder.Append("http://");
            }

            stringBuilder.Append(apiHost);

            // A port of "0" is treated like no port, so the scheme's default port is used.
            if (!string.IsNullOrWhiteSpace(apiPort)
                && apiPort != "0")
            {
                stringBuilder.Append(":");
                stringBuilder.Append(apiPort);
            }

            stringBuilder.Append("/");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns 0 when PrinterNo is not a number or is outside 0-255, e.g. "300".
        /// </summary>
        public static byte GetPrinterNo()
        {
            byte printerNo;
            byte.TryParse(Settings.PrinterNo, out printerNo);
            return printerNo;
        }

        /// <summary>
        /// Every call to WriteNodeValue rewrites the file and reloads all settings, so the ten keys
        /// are saved one at a time in this order.
        /// </summary>
        public static void SaveSettings(string apiHost, string apiPort, string printerNo,
            string partNo, string expiryDate, string serialNo, string preCollection, string confirmQtyScan, string receiveNotifications, string useSSL)
        {
            WriteNodeValue("ApiHost", apiHost);
            WriteNodeValue("ApiPort", apiPort);
            WriteNodeValue("PrinterNo", printerNo);

            WriteNodeValue("PartNo", partNo);
            WriteNodeValue("ExpiryDate", expiryDate);
            WriteNodeValue("SerialNo", serialNo);
            WriteNodeValue("PreCollection", preCollection);
            WriteNodeValue("ConfirmQtyScan", confirmQtyScan);
            WriteNodeValue("ReceiveNotifications", receiveNotifications);
            WriteNodeValue("UseSSL", useSSL);
        }

        /// <summary>
        /// Static session state shared by the whole app, filled at login through SaveLocalData.
        /// </summary>
        public class LocalData
        {
            public static BusinessGroup BusinessGroup { get; set; }
            public static User User { get; set; }
            public static AllPageForms AllPageForms { get; set; } = new AllPageForms();
            public static BGMachinesSettings BGMachinesSettings { get; private set; } = new BGMachinesSettings();

            public static SerialNumbersTypeCheck SerialNumbersTypeCheck { get; set; }
            /// <summary>
            /// Read-only from outside; only SaveLocalData sets these.
            /// </summary>
            public static bool FillQtyFromDocCheck { get; private set; }
            public static bool ShowQtyInRevisionDetailsPage { private set; get; }

            public static BoxesTypeCheck BoxesTypeCheck { get; set; }

            public static void SaveLocalData(
                User user,
                BusinessGroup businessGroup,
                SerialNumbersTypeCheck serialNumbersTypeCheck,
                bool fillQtyFromDocCheck,
                BoxesTypeCheck boxesTypeCheck,
                bool showQtyInRevisionDetailsPage,
                BGMachinesSettings bgMachinesSettings)
            {
                User = user;
                BusinessGroup = businessGroup;
                SerialNumbersTypeCheck = serialNumbersTypeCheck;
                FillQtyFromDocCheck = fillQtyFromDocCheck;
                BoxesTypeCheck = boxesTypeCheck;
                ShowQtyInRevisionDetailsPage = showQtyInRevisionDetailsPage;
                BGMachinesSettings = bgMachinesSettings;
                // user and businessGroup must not be null, since their Ids are read here. Each
                // write also reloads Settings, so UserId and BussinesGroupId reflect the new
                // values afterwards.
                AWMSData.WriteNodeValue("UserId", user.Id);
                AWMSData.WriteNodeValue("BussinesGroupId", businessGroup.Id);
            }
            public class Constants
            {
                public const ClientEnum Client = ClientEnum.AlvaRen;
                public const string ApplicationId = "SelveVik";
                public const int PageSize = 10;
                public const int PageSizeForList = 100000;
                public const int PageSizeReference = 20;
                /// <summary>
                /// Each call returns a new model with the same fixed contragent id and logo name,
                /// flagged for a custom page.
                /// </summary>
                public static SystemContragentModel GetClient()
                {
                    SystemContragentModel model = new SystemContragentModel();
                    model.ContragentId = "D73ABAAE1AA945C0BBEE321617A16D83";
                    model.ContragentImage = "LogoAlvaRen.jpg";
                    model.IsCustomPage = true;
                    return model;
                }
            }
        }
    }
    /// <summary>
    /// Every value is stored as text, with flags as "True"/"False"; UseShelfs and Lang are not
    /// filled by LoadSettings.
    /// </summary>
    public class Settings
    {
        public string UserId { get; set; }
        public string BussinesGroupId { get; set; }
        public bool UseShelfs { get; set; }
        public string Lang { get; set; }
        public string ApiHost { get; set; }
        public string ApiPort { get; set; }
        public string PrinterNo { get; set; }
        public string PartNo { get; set; }
        public string ExpiryDate { get; set; }
        public string SerialNo { get; set; }
        public string PreCollection { get; set; }
        public string ConfirmQtyScan { get; set; }
        public string ReceiveNotifications { get; set; }
        public string UseSSL { get; set; }
    }
}

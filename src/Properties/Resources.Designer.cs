using System.Globalization;
using System.Resources;

namespace ShurikenSupportTool.Properties
{
    /// <summary>
    /// The strings the window shows, from Resources.resx (English) and its satellite
    /// Resources.ja.resx (Japanese); Culture picks the language they are read in.
    /// </summary>
    public class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("ShurikenSupportTool.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string WindowTitle { get { return ResourceManager.GetString("WindowTitle", resourceCulture); } }
        public static string PenSoftware { get { return ResourceManager.GetString("PenSoftware", resourceCulture); } }
        public static string PenMobile { get { return ResourceManager.GetString("PenMobile", resourceCulture); } }
        public static string TdlNetwork { get { return ResourceManager.GetString("TdlNetwork", resourceCulture); } }
        public static string H2hNetwork { get { return ResourceManager.GetString("H2hNetwork", resourceCulture); } }
        public static string TdlPort { get { return ResourceManager.GetString("TdlPort", resourceCulture); } }
        public static string TdlClientPort { get { return ResourceManager.GetString("TdlClientPort", resourceCulture); } }
        public static string H2hPort { get { return ResourceManager.GetString("H2hPort", resourceCulture); } }
        public static string CpcpPort { get { return ResourceManager.GetString("CpcpPort", resourceCulture); } }
        public static string FirewallService { get { return ResourceManager.GetString("FirewallService", resourceCulture); } }
        public static string FirewallRules { get { return ResourceManager.GetString("FirewallRules", resourceCulture); } }
        public static string RegisterFirewallRules { get { return ResourceManager.GetString("RegisterFirewallRules", resourceCulture); } }
        public static string TdlLogFile { get { return ResourceManager.GetString("TdlLogFile", resourceCulture); } }
        public static string TdlLogLevel { get { return ResourceManager.GetString("TdlLogLevel", resourceCulture); } }
        public static string TdlClientLogFile { get { return ResourceManager.GetString("TdlClientLogFile", resourceCulture); } }
        public static string TdlClientLogLevel { get { return ResourceManager.GetString("TdlClientLogLevel", resourceCulture); } }
        public static string CpcpLogFile { get { return ResourceManager.GetString("CpcpLogFile", resourceCulture); } }
        public static string CpcpLoggingEnabled { get { return ResourceManager.GetString("CpcpLoggingEnabled", resourceCulture); } }
        public static string SaveLogSettings { get { return ResourceManager.GetString("SaveLogSettings", resourceCulture); } }
        public static string SaveNetstatTaskList { get { return ResourceManager.GetString("SaveNetstatTaskList", resourceCulture); } }
    }
}

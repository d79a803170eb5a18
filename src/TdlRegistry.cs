/*
 * Reads and writes settings for the TDL server, TDL client, H2H sharer and CPCP components, from
 * the Windows registry or from XML settings files. For the server, IsTdlUseSettingFile picks the
 * source on every call: when the HKLM SettingsFolderPath value names a folder holding
 * DEFAULT_TDL_SETTING_FILE_NAME, values come from that file; otherwise they come from the HKCU
 * key. CPCP values likewise come from their XML file when it exists, else from HKLM, while client
 * log settings always come from HKCU. Nothing is cached, and every helper catches exceptions, so
 * failures yield the supplied default on reads and false on writes.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Xml;

namespace ShurikenSupportTool
{
    class TdlRegistry
    {
        // TDL
        private const string HKLM_TDL_SUB_KEY = @"Software\SHARP\TouchDisplayLink";
        private const string INSTALL_LOCATION_KEY = "InstallLocation";
        public const string LANGUAGE_JA = "ja";
        private const string LANGUAGE_KEY = "Language";
        private const string DEFAULT_LANGUAGE = LANGUAGE_JA;
        private const string SETTINGS_FOLDER_PATH_KEY = "SettingsFolderPath";
        
        // CPCP
        private const string HKLM_CPCP_SUB_KEY = @"Software\SHARP\Cpcp";
        private const string CPCP_LOG_FILE_PATH = "LogFilePath";
        private const string CPCP_LOGGING_ENABLED = "LoggingEnabled";
        private const string CPCP_SETTING_FOLDER = "SettingFolder";

        // TDL Server
        private const string HKCU_TDL_SUB_KEY = @"Software\SHARP\TouchDisplayLink";
        /// <summary>
        /// These value names under the HKCU server key double as element names for the XML getters,
        /// so each must match its element in the settings file.
        /// </summary>
        private const string NETWORK_IF_NAME_KEY = "NetworkIFName";
        private const string IS_AUTO_PORT_NUMBER_KEY = "IsAutoPortNumber";
        private const string PORT_NUMBER_KEY = "PortNumber";
        private const string LOG_FILE = "_LogFile";
        private const string LOG_LEVEL = "_LogLevel";
        private const string H2H_NETWORK_IF_NAME_KEY = "H2HNetworkIFName";
        private const string H2H_PORT_NUMBER_KEY = "H2HPortNumber";

        // TDL Client 
        private const string HKCU_TDL_CLIENT_SUB_KEY = @"Software\SHARP\TouchDisplayLinkClient";
        // NETWORK_IF_NAME_KEY same above
        // IS_AUTO_PORT_NUMBER_KEY same above
        // PORT_NUMBER_KEY same above
        // LOG_FILE same above
        // LOG_LEVEL same above

        public enum TdlLogLevel
        {
            /// <summary>
            /// Values are stored as the integers 0 to 4 in declaration order. The log-level getters
            /// fall back to DEFAULT_LOG_LEVEL for any other number, so reordering members changes
            /// what stored values mean.
            /// </summary>
            Debug,
            Verbose,
            Info,
            Warning,
            Error
        }
        private const TdlLogLevel DEFAULT_LOG_LEVEL = TdlLogLevel.Verbose;

        private const string TDL_APP_NAME = "TouchDisplayLink.exe";
        private const string TDL_CLIENT_APP_NAME = "TouchDisplayLinkClient.exe";
        private const string H2H_SHARER_APP_NAME = "H2HSharer.exe";

        /// <summary>
        /// Port 0 means no fixed port, and NetworkChecker skips the TDL port checks for it.
        /// </summary>
        private const int DEFAULT_PORT_NUMBER = 0;
        /// <summary>
        /// 1 means auto port; only the exact value 1 reads as true.
        /// </summary>
        private const int DEFAULT_IS_AUTO_PORT_NUMBER = 1;
        private const int DEFAULT_H2H_PORT_NUMBER = 7889;

        /// <summary>
        /// Used when the HKLM CPCP key has no SettingFolder value.
        /// </summary>
        private const string DEFAULT_CPCP_SETTING_FOLDER_PATH = "C:\\ProgramData\\SHARP\\Cpcp";
        private const string DEFAULT_CPCP_SETTING_FILE_NAME = "CpcpDeviceConfiguration.xml";
        private const string DEFAULT_TDL_SETTING_FOLDER_PATH = "D:\\User\\TouchDisplayLink";
        private const string DEFAULT_TDL_SETTING_FILE_NAME = "TouchDisplayLink.xml";

        // Element Name
        // TDL_SERVER_SETTING_XML
        // TDL_CLIENT_SETTING_XML
        private const string ELEMENT_NETWORK_IF_NAME = "NetworkIFName";
        private const string ELEMENT_IS_AUTO_PORT_NUMBER = "IsAutoPortNumber";
        private const string ELEMENT_PORT_NUMBER = "PortNumber";
        private const string ELEMENT_LOG_FILE = "_LogFile";
        private const string ELEMENT_LOG_LEVEL = "_LogLevel";
        private const string ELEMENT_H2H_NETWORK_IF_NAME = "H2HNetworkIFName";
        private const string ELEMENT_H2H_PORT_NUMBER = "H2HPortNumber";

        private const string XPATH_SETTINGS = "Settings/";
        /// <summary>
        /// The setters use these XPaths, evaluated from the document node, while the getters search
        /// by the bare element name instead.
        /// </summary>
        private const string XPATH_LOG_FILE = "Settings/_LogFile";
        private const string XPATH_LOG_LEVEL = "Settings/_LogLevel";

        // Cpcp Element Name
        private const string ELEMENT_CPCP_LOG_FILE_PATH = "logFilePath";
        private const string ELEMENT_CPCP_LOGGING_ENABLED = "loggingEnabled";
        private const string XPATH_CPCP_LOG_CONFIG = "CpcpDeviceConfiguration/LoggingConfiguration/";
        /// <summary>
        /// The setters use these paths for the CPCP file; the getters find logFilePath and
        /// loggingEnabled by name anywhere in the document.
        /// </summary>
        private const string XPATH_CPCP_LOG_FILE_PATH = "CpcpDeviceConfiguration/LoggingConfiguration/logFilePath";
        private const string XPATH_CPCP_LOGGING_ENABLED = "CpcpDeviceConfiguration/LoggingConfiguration/loggingEnabled";

        /// <summary>
        /// Returns null when no InstallLocation value is found, because GetTdlInstallPath passes
        /// null as its default; the executable itself is not checked for existence.
        /// </summary>
        public static string GetTdlApplicationPath()
        {
            string tdlInstallPath = GetTdlInstallPath();
            if (tdlInstallPath != null)
            {
                return Path.Combine(tdlInstallPath, TDL_APP_NAME);
            }
            return null;
        }

        public static string GetTdlInstallPath()
        {
            return GetHKLMRegValue(HKLM_TDL_SUB_KEY, INSTALL_LOCATION_KEY, null);
        }

        /// <summary>
        /// Falls back to ja when the value is missing or is not a string.
        /// </summary>
        public static string GetTdlLanguage()
        {
            return GetHKLMRegValue(HKLM_TDL_SUB_KEY, LANGUAGE_KEY, DEFAULT_LANGUAGE);
        }

        public static string GetTdlNetworkIfName()
        {
            if (IsTdlUseSettingFile() == true)
            {
                return GetTdlSettingFileValue(NETWORK_IF_NAME_KEY, "");
            }
            return GetHKCURegValue(HKCU_TDL_SUB_KEY, NETWORK_IF_NAME_KEY, "");
        }

        public static int GetTdlPortNumber()
        {
            if (IsTdlUseSettingFile() == true)
            {
                Int32 portNumber = DEFAULT_PORT_NUMBER;
                // A failed TryParse leaves portNumber at 0, which is DEFAULT_PORT_NUMBER. For
                // example, an empty PortNumber element reads as "" and yields 0.
                Int32.TryParse(GetTdlSettingFileValue(PORT_NUMBER_KEY, DEFAULT_PORT_NUMBER.ToString()), out portNumber);
                return portNumber;
                
            }
            return GetHKCURegValue(HKCU_TDL_SUB_KEY, PORT_NUMBER_KEY, DEFAULT_PORT_NUMBER);
        }

        /// <summary>
        /// Only the exact value 1 gives true, so 0, 2 or -1 give false. A missing or unparsable
        /// file value, or a missing or non-DWORD registry value, becomes 1 and so gives true.
        /// </summary>
        public static bool GetTdlIsAutoPortNumber()
        {
            Int32 value = DEFAULT_IS_AUTO_PORT_NUMBER;
            if (IsTdlUseSettingFile() == true)
            {
                if (!Int32.TryParse(GetTdlSettingFileValue(IS_AUTO_PORT_NUMBER_KEY, DEFAULT_IS_AUTO_PORT_NUMBER.ToString()), out value))
                {
                    value = DEFAULT_IS_AUTO_PORT_NUMBER;
                }
                
            }
            else
            {
                value = GetHKCURegValue(HKCU_TDL_SUB_KEY, IS_AUTO_PORT_NUMBER_KEY, DEFAULT_IS_AUTO_PORT_NUMBER);
            }

            if (value != 1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static string GetTdlLogFilePath()
        {
            if (IsTdlUseSettingFile() == true)
            {
                return GetTdlSettingFileValue(LOG_FILE , "");
            }
            return GetHKCURegValue(HKCU_TDL_SUB_KEY, LOG_FILE, "");
        }

        /// <summary>
        /// Writes to whichever source the getter reads, so a later GetTdlLogFilePath sees the new
        /// value. In the file case the _LogFile element under Settings is created if absent; in the
        /// registry case the key must already exist.
        /// </summary>
        public static bool SetTdlLogFilePath(string path)
        {
            if (IsTdlUseSettingFile() == true)
            {
                return SetTdlSettingFileValue(XPATH_LOG_FILE, path);
            }
            return SetHKCURegValue(HKCU_TDL_SUB_KEY, LOG_FILE, path);
        }

        /// <summary>
        /// Example: a stored 3 returns Warning, while a stored 9, or file text that is not a
        /// number, returns Verbose.
        /// </summary>
        public static TdlLogLevel GetTdlLogLevel()
        {
            Int32 value = -1;
            if (IsTdlUseSettingFile() == true)
            {
                if (!Int32.TryParse(GetTdlSettingFileValue(LOG_LEVEL, ((int)DEFAULT_LOG_LEVEL).ToString()), out value))
                {
                    value = (int)DEFAULT_LOG_LEVEL;
                }
            }
            else
            {
                value = GetHKCURegValue(HKCU_TDL_SUB_KEY, LOG_LEVEL, (int)DEFAULT_LOG_LEVEL);
            }

            if (Enum.IsDefined(typeof(TdlLogLevel), value) == true)
            {
                return (TdlLogLevel)value;
            }

            return DEFAULT_LOG_LEVEL;
        }

        /// <summary>
        /// Stores the numeric value, e.g. Error as 4, as text in the file or as a DWORD in the
        /// registry.
        /// </summary>
        public static bool SetTdlLogLevel(TdlLogLevel value)
        {
            if (IsTdlUseSettingFile() == true)
            {
                return SetTdlSettingFileValue(XPATH_LOG_LEVEL, ((int)value).ToString());
            }
            return SetHKCURegValue(HKCU_TDL_SUB_KEY, LOG_LEVEL, (int)value);
        }

        /// <summary>
        /// key here is an element name, not a path, and GetXmlFileValue returns the first element
        /// with that name anywhere in the file.
        /// </summary>
        private static string GetTdlSettingFileValue(string key, string defaultValue)
        {
            return GetXmlFileValue(GetTdlSettingFilePath(), key, defaultValue);
        }

        private static bool SetTdlSettingFileValue(string key, string value)
        {
            return SetXmlFileValue(GetTdlSettingFilePath(), key, value);
        }

        /// <summary>
        /// True only when the HKLM SettingsFolderPath value is non-empty and the combined file
        /// exists. This is checked on each getter and setter call, so creating or deleting the file
        /// switches the source immediately.
        /// </summary>
        public static bool IsTdlUseSettingFile()
        {
            string path = GetTdlSettingFilePath();
            if (path.Length > 0)
            {
                if (File.Exists(path) == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns an empty string, not null, when the folder value is missing, and callers test
        /// the result with Length.
        /// </summary>
        private static string GetTdlSettingFilePath()
        {
            string path = GetHKLMRegValue(HKLM_TDL_SUB_KEY, SETTINGS_FOLDER_PATH_KEY, "");
            if (path.Length == 0)
            {
                return "";
            }
            return Path.Combine(path, DEFAULT_TDL_SETTING_FILE_NAME);
        }
        
        private static string GetCpcpSettingFileValue(string key, string defaultValue)
        {
            return GetXmlFileValue(GetCpcpSettingFilePath(), key, defaultValue);
        }

        /// <summary>
        /// Falls back to DEFAULT_CPCP_SETTING_FOLDER_PATH when the value is missing or not a
        /// string, so the result is empty only when the registry holds an empty string.
        /// </summary>
        private static string GetCpcpSettingFilePath()
        {
            string path = GetHKLMRegValue(HKLM_CPCP_SUB_KEY, CPCP_SETTING_FOLDER, DEFAULT_CPCP_SETTING_FOLDER_PATH);
            if (path.Length == 0)
            {
                return "";
            }
            return Path.Combine(path, DEFAULT_CPCP_SETTING_FILE_NAME);
        }

        private static bool SetCpcpSettingFileValue(string key, string value)
        {
            return SetXmlFileValue(GetCpcpSettingFilePath(), key, value);
        }

        private static bool IsCpcpUseSettingFile()
        {
            string path = GetCpcpSettingFilePath();
            if (path.Length > 0)
            {
                if (File.Exists(path) == true)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Uses the same null rule as GetTdlApplicationPath and looks for the client executable in
        /// the same InstallLocation folder.
        /// </summary>
        public static string GetTdlClientApplicationPath()
        {
            string tdlInstallPath = GetTdlInstallPath();
            if (tdlInstallPath != null)
            {
                return Path.Combine(tdlInstallPath, TDL_CLIENT_APP_NAME);
            }
            return null;
        }

        /// <summary>
        /// When the TDL settings file exists, this returns 0 without reading anything, so
        /// IsTdlClientPortEnabled skips its check.
        /// </summary>
        public static int GetTdlClientPortNumber()
        {
            if (IsTdlUseSettingFile() == true)
            {
                // 対応せず
                return DEFAULT_PORT_NUMBER;
            }
            return GetHKCURegValue(HKCU_TDL_CLIENT_SUB_KEY, PORT_NUMBER_KEY, DEFAULT_PORT_NUMBER);
        }

        /// <summary>
        /// Uses the same 1-means-true rule as GetTdlIsAutoPortNumber; with the settings file
        /// present the default 1 applies, so the result is true.
        /// </summary>
        public static bool GetTdlClientIsAutoPortNumber()
        {
            Int32 value = DEFAULT_IS_AUTO_PORT_NUMBER;
            if (IsTdlUseSettingFile() == true)
            {
                // 対応せず
                value = DEFAULT_IS_AUTO_PORT_NUMBER;
      
            }
            else
            {
                value = GetHKCURegValue(HKCU_TDL_CLIENT_SUB_KEY, IS_AUTO_PORT_NUMBER_KEY, DEFAULT_IS_AUTO_PORT_NUMBER);
            }

            if (value != 1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Client log settings always use the HKCU client key, whether or not the settings file
        /// exists.
        /// </summary>
        public static string GetTdlClientLogFilePath()
        {
            return GetHKCURegValue(HKCU_TDL_CLIENT_SUB_KEY, LOG_FILE, "");
        }

        public static bool SetTdlClientLogFilePath(string path)
        {
            return SetHKCURegValue(HKCU_TDL_CLIENT_SUB_KEY, LOG_FILE, path);
        }

        public static TdlLogLevel GetTdlClientLogLevel()
        {
            Int32 value = GetHKCURegValue(HKCU_TDL_CLIENT_SUB_KEY, LOG_LEVEL, (int)DEFAULT_LOG_LEVEL);

            if (Enum.IsDefined(typeof(TdlLogLevel), value) == true)
            {
                return (TdlLogLevel)value;
            }

            return DEFAULT_LOG_LEVEL;
        }

        public static bool SetTdlClientLogLevel(TdlLogLevel value)
        {
            return SetHKCURegValue(HKCU_TDL_CLIENT_SUB_KEY, LOG_LEVEL, (int)value);
        }

        public static string GetH2hSharerApplicationPath()
        {
            string tdlInstallPath = GetTdlInstallPath();
            if (tdlInstallPath != null)
            {
                return Path.Combine(tdlInstallPath, H2H_SHARER_APP_NAME);
            }
            return null;
        }

        /// <summary>
        /// Unparsable file text, such as an empty element, falls back to DEFAULT_H2H_PORT_NUMBER.
        /// The registry path also falls back to it when the value is missing or not a DWORD.
        /// </summary>
        public static int GetH2hPortNumber()
        {
            if (IsTdlUseSettingFile() == true)
            {
                Int32 portNumber = DEFAULT_H2H_PORT_NUMBER;
                if (!Int32.TryParse(GetTdlSettingFileValue(H2H_PORT_NUMBER_KEY, DEFAULT_H2H_PORT_NUMBER.ToString()), out portNumber))
                {
                    portNumber = DEFAULT_H2H_PORT_NUMBER;
                }
                return portNumber;

            }
            return GetHKCURegValue(HKCU_TDL_SUB_KEY, H2H_PORT_NUMBER_KEY, DEFAULT_H2H_PORT_NUMBER);
        }


        public static string GetH2hNetworkIfName()
        {
            if (IsTdlUseSettingFile() == true)
            {
                return GetTdlSettingFileValue(H2H_NETWORK_IF_NAME_KEY, "");
            }
            return GetHKCURegValue(HKCU_TDL_SUB_KEY, H2H_NETWORK_IF_NAME_KEY, "");
        }

        /// <summary>
        /// If the CPCP file exists but has no logFilePath element, the result is empty and the
        /// registry is not consulted.
        /// </summary>
        public static string GetCpcpLogFilePath()
        {
            if (IsCpcpUseSettingFile() == true)
            {
                return GetCpcpSettingFileValue(ELEMENT_CPCP_LOG_FILE_PATH, "");
            }
            return GetHKLMRegValue(HKLM_CPCP_SUB_KEY, CPCP_LOG_FILE_PATH, "");
        }

        /// <summary>
        /// Writing to HKLM needs write access there. Without it OpenSubKey throws, the helper
        /// catches the exception, and false is returned.
        /// </summary>
        public static bool SetCpcpLogFilePath(string value)
        {
            bool result = false;
            if (IsCpcpUseSettingFile() == true)
            {
                result = SetCpcpSettingFileValue(XPATH_CPCP_LOG_FILE_PATH, value);
            }
            else
            {
                result = SetHKLMRegValue(HKLM_CPCP_SUB_KEY, CPCP_LOG_FILE_PATH, value);
            }
            return result;
        }

        /// <summary>
        /// The value is compared case-insensitively with "true", so True or TRUE enable logging,
        /// while 1, yes or an empty value do not.
        /// </summary>
        public static bool GetCpcpLoggingEnabled()
        {
            string loggingEnabled = "";
            if (IsCpcpUseSettingFile() == true)
            {
                loggingEnabled = GetCpcpSettingFileValue(ELEMENT_CPCP_LOGGING_ENABLED, "");
            }
            else
            {
                loggingEnabled = GetHKLMRegValue(HKLM_CPCP_SUB_KEY, CPCP_LOGGING_ENABLED, "");
            }

            if ((loggingEnabled.Length > 0) && (String.Compare(loggingEnabled, "true", true) == 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes lowercase true or false as text, which is the form GetCpcpLoggingEnabled accepts.
        /// </summary>
        public static bool SetCpcpLoggingEnabled(bool value)
        {
            bool result = false;
            string strValue;
            if (value)
            {
                strValue = "true";
            }
            else
            {
                strValue = "false";
            }
            
            if (IsCpcpUseSettingFile() == true)
            {
                result = SetCpcpSettingFileValue(XPATH_CPCP_LOGGING_ENABLED, strValue);
            }
            else
            {
                result = SetHKLMRegValue(HKLM_CPCP_SUB_KEY, CPCP_LOGGING_ENABLED, strValue);
            }
            return result;
        }


        /// <summary>
        /// Returns defaultValue when the key or value is missing or the value is not a string,
        /// because the (string) cast throws and the catch keeps the default. Example: a DWORD
        /// stored under Language gives ja.
        /// </summary>
        private static string GetHKLMRegValue(string subkey, string key, string defaultValue)
        {
            string result = defaultValue;
            RegistryKey regKey = null;
            try
            {

                regKey = Registry.LocalMachine.OpenSubKey(subkey);
                if (regKey != null)
                {
                    result = (string)regKey.GetValue(key, defaultValue);
                }
            }
            catch
            {
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Opens an existing key for writing and never creates one, so a missing key returns false
        /// without an exception. The value is always written as REG_SZ.
        /// </summary>
        private static bool SetHKLMRegValue(string subkey, string key, string value)
        {
            bool result = false;
            RegistryKey regKey = null;
            try
            {

                regKey = Registry.LocalMachine.OpenSubKey(subkey, true);
                if (regKey != null)
                {
                    regKey.SetValue(key, value, RegistryValueKind.String);
                    result = true;
                }
            }
            catch
            {
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            return result;
        }

        private static string GetHKCURegValue(string subkey, string key, string defaultValue)
        {
            string result = defaultValue;
            RegistryKey regKey = null;
            try
            {

                regKey = Registry.CurrentUser.OpenSubKey(subkey);
                if (regKey != null)
                {
                    result = (string)regKey.GetValue(key, defaultValue);
                }
            }
            catch
            {
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// The value must be a REG_DWORD, since a string or QWORD fails the Int32 unboxing cast and
        /// the default is kept. Example: PortNumber stored as the string 5000 reads as 0.
        /// </summary>
        private static Int32 GetHKCURegValue(string subkey, string key, Int32 defaultValue)
        {
            Int32 result = defaultValue;
            RegistryKey regKey = null;
            try
            {

                regKey = Registry.CurrentUser.OpenSubKey(subkey);
                if (regKey != null)
                {
                    result = (Int32)regKey.GetValue(key, defaultValue);
                }
            }
            catch
            {
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// This overload writes REG_SZ; the Int32 overload below writes REG_DWORD, the only type
        /// the Int32 getter can read back.
        /// </summary>
        private static bool SetHKCURegValue(string subkey, string key, string value)
        {
            bool result = false;
            RegistryKey regKey = null;
            try
            {

                regKey = Registry.CurrentUser.OpenSubKey(subkey, true);
                if (regKey != null)
                {
                    regKey.SetValue(key, value, RegistryValueKind.String);
                    result = true;
                }
            }
            catch
            {
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            return result;
        }

        private static bool SetHKCURegValue(string subkey, string key, Int32 value)
        {
            bool result = false;
            RegistryKey regKey = null;
            try
            {

                regKey = Registry.CurrentUser.OpenSubKey(subkey, true);
                if (regKey != null)
                {
                    regKey.SetValue(key, value, RegistryValueKind.DWord);
                    result = true;
                }
            }
            catch
            {
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Streams the file and stops at the first element named key in document order, at any
        /// depth. An empty element reads as "", while a missing element, a missing file or an empty
        /// path gives defaultValue. Content with child elements, or malformed XML, throws; the
        /// message is printed to the console and defaultValue is returned.
        /// </summary>
        private static string GetXmlFileValue(string path, string key, string defaultValue)
        {
            try
            {
                if ((path.Length > 0) && (File.Exists(path) == true))
                {
                    string result = defaultValue;
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                    using (var reader = XmlReader.Create(stream))
                    {
                        if (reader.ReadToFollowing(key) == true)
                        {
                            result = reader.ReadElementContentAsString();
                        }
                    }
                    return result;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return defaultValue;
        }

        /// <summary>
        /// key is an XPath evaluated from the document node, so a path such as XPATH_LOG_FILE
        /// requires Settings to be the root element. The file must already exist; it is loaded
        /// whole, changed, and saved back over itself.
        /// </summary>
        private static bool SetXmlFileValue(string path, string key, string value)
        {
            bool result = false;
            try
            {
                if ((path.Length > 0) && (File.Exists(path) == true))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(path);
                    XmlNode node = doc.SelectSingleNode(key);
                    if (node != null)
                    {
                        // InnerText replaces all content of the existing node, including any child
                        // elements.
                        node.InnerText = value;
                    }
                    else
                    {
                        // For example, "Settings/_LogLevel" gives the new element "_LogLevel"
                        // under "Settings". If the parent is missing, parentNode is null, the
                        // exception is caught and the result is false with the file left unsaved.
                        int index = key.LastIndexOf("/");
                        XmlElement element = doc.CreateElement(key.Substring(index + 1));
                        element.InnerText = value;
                        string parentXPath = key.Substring(0, index);
                        XmlNode parentNode = doc.SelectSingleNode(parentXPath);
                        parentNode.AppendChild(element);
                    }
                    doc.Save(path);
                    result = true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return result;
        }
    }
}

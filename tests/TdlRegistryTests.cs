/*
 * Tests the TdlRegistry getters and setters, imported statically so they are called by bare name.
 * The TDL and client values live in HKCU unless a settings XML named by HKLM exists; in that case
 * the file is read and written instead. The CPCP values come from HKLM or from their own XML file.
 */
using System.Globalization;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using ShurikenSupportTool.Properties;
using Xunit;
using static ShurikenSupportTool.TdlRegistry;

namespace ShurikenSupportTool.Tests
{
    public class TdlRegistryTests : RegistryTestBase
    {
        private string TdlSettingFile
        {
            get { return Path.Combine(Folder, "TouchDisplayLink.xml"); }
        }

        private string CpcpSettingFile
        {
            get { return Path.Combine(Folder, "CpcpDeviceConfiguration.xml"); }
        }

        /// <summary>
        /// Both steps are needed: the HKLM value only names the folder, and the getters switch to
        /// the file only when it exists there.
        /// </summary>
        private void UseTdlSettingFile(string xml)
        {
            SetMachineValue(TdlKey, "SettingsFolderPath", Folder);
            File.WriteAllText(TdlSettingFile, xml);
        }

        /// <summary>
        /// Returns null when the node is missing, so a test can tell an absent element from an
        /// empty one.
        /// </summary>
        private static string ReadXml(string path, string xpath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlNode node = doc.SelectSingleNode(xpath);
            return node == null ? null : node.InnerText;
        }

        [Fact]
        public void LanguageComesFromHklmWithJapaneseByDefaultAndPicksTheResourceStrings()
        {
            // With no Language value the result is "ja"; once the value is set to "en", it is read
            // back as is.
            Assert.Equal("ja", GetTdlLanguage());
            SetMachineValue(TdlKey, "Language", "en");
            Assert.Equal("en", GetTdlLanguage());

            // Setting Culture switches which resx the same property reads; the static culture
            // stays set for later tests.
            Resources.Culture = new CultureInfo("ja-JP");
            Assert.Equal("ログ設定を保存", Resources.SaveLogSettings);
            Resources.Culture = new CultureInfo("en-US");
            Assert.Equal("Save log settings", Resources.SaveLogSettings);
        }

        [Fact]
        public void ApplicationPathsAreNullWithoutInstallLocation()
        {
            // All three paths need InstallLocation; once it is set, the file name is joined to
            // that folder.
            Assert.Null(GetTdlApplicationPath());
            Assert.Null(GetTdlClientApplicationPath());
            Assert.Null(GetH2hSharerApplicationPath());
            SetMachineValue(TdlKey, "InstallLocation", Folder);
            Assert.Equal(Path.Combine(Folder, "H2HSharer.exe"), GetH2hSharerApplicationPath());
        }

        [Fact]
        public void TdlLogSettingsAreReadAndWrittenInHkcu()
        {
            SetUserValue(TdlKey, "_LogFile", @"C:\log\tdl.log");
            // Levels are DWORDs: 0 Debug, 1 Verbose, 2 Info, 3 Warning, 4 Error, as the asserts
            // here and below pin down.
            SetUserValue(TdlKey, "_LogLevel", 3);
            Assert.Equal(@"C:\log\tdl.log", GetTdlLogFilePath());
            Assert.Equal(TdlLogLevel.Warning, GetTdlLogLevel());

            Assert.True(SetTdlLogFilePath(@"D:\other.log"));
            Assert.True(SetTdlLogLevel(TdlLogLevel.Info));
            Assert.Equal(@"D:\other.log", GetTdlLogFilePath());
            // The level is stored as an int, not a string, which is what this compares against.
            Assert.Equal(2, GetUserValue(TdlKey, "_LogLevel"));
            Assert.Equal(TdlLogLevel.Info, GetTdlLogLevel());
        }

        [Fact]
        public void TdlLogSettingsUseTheSettingsFileOverHkcuWhenItExists()
        {
            SetUserValue(TdlKey, "_LogFile", "registry.log");
            SetUserValue(TdlKey, "_LogLevel", 0);
            // The file's values win over the conflicting HKCU ones.
            UseTdlSettingFile("<Settings><_LogFile>file.log</_LogFile><_LogLevel>4</_LogLevel></Settings>");
            Assert.Equal("file.log", GetTdlLogFilePath());
            Assert.Equal(TdlLogLevel.Error, GetTdlLogLevel());

            Assert.True(SetTdlLogFilePath("new.log"));
            Assert.True(SetTdlLogLevel(TdlLogLevel.Debug));
            Assert.Equal("new.log", ReadXml(TdlSettingFile, "Settings/_LogFile"));
            Assert.Equal("0", ReadXml(TdlSettingFile, "Settings/_LogLevel"));
            // Writes went to the file only; HKCU still holds its old value.
            Assert.Equal("registry.log", GetUserValue(TdlKey, "_LogFile"));
        }

        [Fact]
        public void TdlClientLogSettingsAreReadAndWrittenInHkcu()
        {
            SetUserValue(TdlClientKey, "_LogFile", "client.log");
            SetUserValue(TdlClientKey, "_LogLevel", 4);
            Assert.Equal("client.log", GetTdlClientLogFilePath());
            Assert.Equal(TdlLogLevel.Error, GetTdlClientLogLevel());

            Assert.True(SetTdlClientLogFilePath("client2.log"));
            Assert.True(SetTdlClientLogLevel(TdlLogLevel.Verbose));
            Assert.Equal("client2.log", GetTdlClientLogFilePath());
            Assert.Equal(1, GetUserValue(TdlClientKey, "_LogLevel"));
        }

        [Fact]
        public void CpcpLogSettingsUseTheSettingsFile()
        {
            // The CPCP file is found through its own HKLM SettingFolder value, and the HKLM
            // LogFilePath is ignored while the file exists.
            SetMachineValue(CpcpKey, "SettingFolder", Folder);
            SetMachineValue(CpcpKey, "LogFilePath", "registry.log");
            File.WriteAllText(CpcpSettingFile, "<CpcpDeviceConfiguration><LoggingConfiguration>" +
                "<logFilePath>cpcp.log</logFilePath><loggingEnabled>True</loggingEnabled>" +
                "</LoggingConfiguration></CpcpDeviceConfiguration>");
            Assert.Equal("cpcp.log", GetCpcpLogFilePath());
            Assert.True(GetCpcpLoggingEnabled());

            Assert.True(SetCpcpLogFilePath("cpcp2.log"));
            Assert.True(SetCpcpLoggingEnabled(false));
            Assert.Equal("cpcp2.log", ReadXml(CpcpSettingFile, "//logFilePath"));
            // The value is written as lowercase "false", while "True" in the file was read as
            // true.
            Assert.Equal("false", ReadXml(CpcpSettingFile, "//loggingEnabled"));
            Assert.False(GetCpcpLoggingEnabled());
        }

        [Fact]
        public void CpcpLogSettingsUseHklmWithoutTheSettingsFile()
        {
            // With neither file nor key, the setter fails and does not create the key.
            Assert.False(SetCpcpLogFilePath("cpcp.log"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(CpcpKey));

            SetMachineValue(CpcpKey, "LogFilePath", "cpcp.log");
            // "TRUE" in upper case still reads as true.
            SetMachineValue(CpcpKey, "LoggingEnabled", "TRUE");
            Assert.Equal("cpcp.log", GetCpcpLogFilePath());
            Assert.True(GetCpcpLoggingEnabled());

            Assert.True(SetCpcpLogFilePath("cpcp2.log"));
            Assert.True(SetCpcpLoggingEnabled(false));
            Assert.Equal("cpcp2.log", GetCpcpLogFilePath());
            Assert.False(GetCpcpLoggingEnabled());
        }

        [Fact]
        public void MissingElementIsAppendedUnderSettingsAndAMissingSettingsFails()
        {
            UseTdlSettingFile("<Settings><_LogFile>file.log</_LogFile></Settings>");
            // A missing _LogLevel element reads as Verbose.
            Assert.Equal(TdlLogLevel.Verbose, GetTdlLogLevel());
            Assert.True(SetTdlLogLevel(TdlLogLevel.Warning));
            // The setter appended the missing element under Settings, holding 3.
            Assert.Equal("3", ReadXml(TdlSettingFile, "Settings/_LogLevel"));
            Assert.Equal(TdlLogLevel.Warning, GetTdlLogLevel());

            File.WriteAllText(TdlSettingFile, "<Other />");
            // A root other than Settings makes the write fail and leaves the file text unchanged.
            Assert.False(SetTdlLogFilePath("new.log"));
            Assert.Equal("<Other />", File.ReadAllText(TdlSettingFile));
        }

        [Fact]
        public void BadLevelsFallBack()
        {
            // Non-numeric text in the file gives the default, Verbose.
            UseTdlSettingFile("<Settings><_LogLevel>high</_LogLevel></Settings>");
            Assert.Equal(TdlLogLevel.Verbose, GetTdlLogLevel());
            // With the file gone, the getters fall back to HKCU, even though SettingsFolderPath is
            // still set.
            File.Delete(TdlSettingFile);

            // An out-of-range number, or a string where a DWORD is read, gives Verbose.
            SetUserValue(TdlKey, "_LogLevel", 7);
            Assert.Equal(TdlLogLevel.Verbose, GetTdlLogLevel());
            SetUserValue(TdlClientKey, "_LogLevel", "4");
            // A string where a DWORD is read is not parsed, even though the number 4 would mean
            // Error.
            Assert.Equal(TdlLogLevel.Verbose, GetTdlClientLogLevel());
        }
    }
}

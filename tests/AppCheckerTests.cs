/*
 * Checks AppChecker against registry values and version-stamped files written through
 * RegistryTestBase. Each case builds only the entries it needs, so a check made before any entry
 * exists shows the not-installed result.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace ShurikenSupportTool.Tests
{
    public class AppCheckerTests : RegistryTestBase
    {
        private const string AdobeKey = @"Software\Adobe\Acrobat Reader";

        private readonly AppChecker checker = new AppChecker();

        /// <summary>
        /// Writes a two-step lookup: the ProgID's CLSID value names a class id, and that class's
        /// LocalServer32 value holds the quoted executable path plus an argument. The class id is
        /// just the ProgID in braces, matching the CLSID keys that RegistryTestBase deletes.
        /// </summary>
        private static void RegisterOffice(string progId, string exePath)
        {
            string clsid = "{" + progId + "}";
            SetMachineValue(@"Software\Classes\" + progId + @"\CLSID", "", clsid);
            SetMachineValue(@"Software\Classes\CLSID\" + clsid + @"\LocalServer32", "", "\"" + exePath + "\" /Automation");
        }

        /// <summary>
        /// The category follows the file version, not only the key: under the same V3 key, 3.3
        /// gives Ver3_3 while 3.2 gives Ver3.
        /// </summary>
        [Theory]
        [InlineData("PensoftV3", "3.3.0.3", "Ver3_3")]
        [InlineData("PensoftV3", "3.2.0.0", "Ver3")]
        [InlineData("PensoftV2", "2.9.0.0", "Ver2_9")]
        [InlineData("PensoftV2", "2.1.0.0", "Ver2")]
        public void PenSoftwareVersionFollowsTheInstalledFile(string key, string version, string expected)
        {
            SetMachineValue(@"Software\Pensoft\" + key, "ExecutablePath", MakeFileWithVersion("pensoft.exe", version));
            Assert.Equal(expected, checker.IsPensoftInstalled().ToString());
            Assert.Equal(version, checker.GetPensoftVersion());
        }

        [Fact]
        public void NoPenSoftwareAndPenMobileInstalledOrNot()
        {
            Assert.Equal(AppChecker.PensoftVer.Nothing, checker.IsPensoftInstalled());
            Assert.Equal("", checker.GetPensoftVersion());
            Assert.False(checker.IsPenmobileInstalled());

            string penmobile = Path.Combine(Folder, "penmobile.exe");
            File.WriteAllText(penmobile, "");
            SetMachineValue(@"Software\Pensoft\Penmobile", "ExecutablePath", penmobile);
            Assert.True(checker.IsPenmobileInstalled());
        }

        [Fact]
        public void AdobeReaderVersionIsTheHighestNumericSubkeyOrTheOnlyOne()
        {
            Assert.False(checker.IsAdobeReaderInstalled());

            Registry.LocalMachine.CreateSubKey(AdobeKey + @"\DC").Close();
            Assert.True(checker.IsAdobeReaderInstalled());
            // Mono's registry keeps key names in lower case.
            Assert.Equal("DC", checker.GetAdobeReaderVersion(), ignoreCase: true);

            // With 9.5, 10.1 and 11.0 beside DC, the result is 11.0, so subkeys compare as numbers
            // (as text, 9.5 would win) and the non-numeric DC is passed over.
            Registry.LocalMachine.CreateSubKey(AdobeKey + @"\9.5").Close();
            Registry.LocalMachine.CreateSubKey(AdobeKey + @"\11.0").Close();
            Registry.LocalMachine.CreateSubKey(AdobeKey + @"\10.1").Close();
            Assert.Equal("11.0", checker.GetAdobeReaderVersion());
        }

        [Fact]
        public void OfficeVersionComesFromTheLocalServerFileOfTheProgId()
        {
            Assert.False(checker.IsWordInstalled());

            // File versions 16, 14 and 9 map to Newer2013, Ver2010 and Older2003.
            RegisterOffice("Word.Application", MakeFileWithVersion("WINWORD.EXE", "16.0.4266.1001"));
            RegisterOffice("Excel.Application", MakeFileWithVersion("EXCEL.EXE", "14.0.0.0"));
            RegisterOffice("Powerpoint.Application", MakeFileWithVersion("POWERPNT.EXE", "9.0.0.0"));
            Assert.True(checker.IsWordInstalled());
            Assert.True(checker.IsExcelInstalled());
            Assert.True(checker.IsPptInstalled());
            Assert.Equal(AppChecker.OfficeVer.Newer2013, checker.GetWordVersion());
            Assert.Equal(AppChecker.OfficeVer.Ver2010, checker.GetExcelVersion());
            Assert.Equal(AppChecker.OfficeVer.Older2003, checker.GetPptVersion());

            // The registry entry remains but points at no file, so the version reads as Nothing.
            RegisterOffice("Word.Application", Path.Combine(Folder, "missing.exe"));
            Assert.Equal(AppChecker.OfficeVer.Nothing, checker.GetWordVersion());
        }
    }
}

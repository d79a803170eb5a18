// Stand-in for the pen software maker's LibPensoft library, which is not available here.
// Each install is found under HKLM by these keys, each holding the full path of the
// executable in its "ExecutablePath" string value:
//   pen software v2: Software\Pensoft\PensoftV2
//   pen software v3: Software\Pensoft\PensoftV3
//   pen mobile:      Software\Pensoft\Penmobile
// An install counts only when that executable exists.
using System.IO;
using Microsoft.Win32;

namespace LibPensoft
{
    public static class PensoftAPI
    {
        private const string PENSOFT_V2_KEY = @"Software\Pensoft\PensoftV2";
        private const string PENSOFT_V3_KEY = @"Software\Pensoft\PensoftV3";
        private const string PENMOBILE_KEY = @"Software\Pensoft\Penmobile";
        private const string EXECUTABLE_PATH_VALUE = "ExecutablePath";

        public static bool IsPensoftInstalled()
        {
            return File.Exists(GetPensoftExecutablePath());
        }

        public static string GetPensoftExecutablePath()
        {
            return GetExecutablePath(PENSOFT_V2_KEY);
        }

        public static bool IsPensoftV3Installed()
        {
            return File.Exists(GetPensoftV3ExecutablePath());
        }

        public static string GetPensoftV3ExecutablePath()
        {
            return GetExecutablePath(PENSOFT_V3_KEY);
        }

        public static bool IsPenmobileInstalled()
        {
            return File.Exists(GetExecutablePath(PENMOBILE_KEY));
        }

        /// <summary>
        /// Returns null when the key or the value is missing.
        /// </summary>
        private static string GetExecutablePath(string subkey)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subkey))
            {
                return key == null ? null : key.GetValue(EXECUTABLE_PATH_VALUE) as string;
            }
        }
    }
}

/*
 * Reports whether several companion programs are installed and, where possible, their version,
 * reading the registry under HKLM and the file version of each executable. Pensoft checks go
 * through PensoftAPI for the executable path. The HKLM_ADOBE_SUB_KEY check looks at version-named
 * subkeys. The three ProgID checks follow the ProgID's CLSID to its LocalServer32 command and map
 * that executable's major file version to OfficeVer. No state is kept between calls, and most
 * failures end in null, "" or Nothing rather than an exception.
 */
using System;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using LibPensoft;

namespace ShurikenSupportTool
{
    class AppChecker
    {
        private const string HKLM_ADOBE_SUB_KEY = @"Software\Adobe\Acrobat Reader";
        /// <summary>
        /// These build two HKLM paths: Software\Classes\&lt;ProgID&gt;\CLSID, whose default value
        /// is a class GUID, and Software\Classes\CLSID\&lt;GUID&gt;\LocalServer32, whose default
        /// value is the command that starts the executable.
        /// </summary>
        private const string HKLM_OFFICE_SUB_KEY = @"Software\Classes\";
        private const string HKLM_OFFICE_CLSID_KEY = "CLSID";
        private const string HKLM_OFFICE_PATH_KEY = @"\LocalServer32";
        /// <summary>
        /// Each public Is/Get trio below differs only in which of these ProgIDs it passes to the
        /// private helpers.
        /// </summary>
        private const string PROG_ID_WORD_KEY = "Word.Application";
        private const string PROG_ID_EXCEL_KEY = "Excel.Application";
        private const string PROG_ID_PPT_KEY = "Powerpoint.Application";

        /// <summary>
        /// Nothing covers both no install and an older install whose major version is below 2.
        /// </summary>
        public enum PensoftVer
        {
            Nothing,
            Ver2,
            Ver2_9,
            Ver3,
            Ver3_3
        }

        /// <summary>
        /// Each named value equals the file major part it stands for, and no value exists for major
        /// 13.
        /// </summary>
        public enum OfficeVer
        {
            Nothing,
            Ver2003 = 11,
            Ver2007 = 12,
            Ver2010 = 14,
            Ver2013 = 15,
            Newer2013 = 16,
            Older2003 = -1
        }

        public PensoftVer IsPensoftInstalled()
        {
            if (PensoftAPI.IsPensoftV3Installed())
            {
                // V3(X64)の場合
                string path = PensoftAPI.GetPensoftV3ExecutablePath();
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
                int major = info.FileMajorPart;     // メジャーバージョン番号の取得
                int minor = info.FileMinorPart;     // マイナーバージョン番号の取得
                int build = info.FileBuildPart;     // ビルドバージョン番号の取得
                int privatePart = info.FilePrivatePart;     // プライベートオーバージョン番号の取得

                if (major > 3 || (major == 3 && minor > 3) || (major == 3 && minor == 3 && build > 0) || (major == 3 && minor == 3 && build == 0 && privatePart >= 3))
                {
                    return PensoftVer.Ver3_3;
                }

                return PensoftVer.Ver3;

            }
            else if(PensoftAPI.IsPensoftInstalled())
            {
                string path = PensoftAPI.GetPensoftExecutablePath();
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
                int major = info.FileMajorPart;     // メジャーバージョン番号の取得
                int minor = info.FileMinorPart;     // マイナーバージョン番号の取得

                if (major >= 3)
                {
                    return PensoftVer.Ver3;
                }
                else if (major == 2)
                {
                    if (minor >= 9)
                    {
                        return PensoftVer.Ver2_9;
                    }
                    else if (minor < 9)
                    {
                        return PensoftVer.Ver2;
                    }
                }
            }

            return PensoftVer.Nothing;
        }

        /// <summary>
        /// Unlike IsPensoftInstalled, the older install is checked first here. With neither
        /// installed, the null path throws and the result is "".
        /// </summary>
        public string GetPensoftVersion()
        {
            string ret = "";

            try
            {
                string path = null;
                if(PensoftAPI.IsPensoftInstalled())
                {
                    path = PensoftAPI.GetPensoftExecutablePath();
                }
                else if (PensoftAPI.IsPensoftV3Installed())
                {
                    path = PensoftAPI.GetPensoftV3ExecutablePath();
                }

                FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
                ret = info.FileVersion;
            }
            catch { }

            return ret;
        }

        public bool IsPenmobileInstalled()
        {
            return PensoftAPI.IsPenmobileInstalled();
        }

        /// <summary>
        /// True whenever GetAdobeReaderVersion returns any key name, so a lone subkey that is not a
        /// number also counts as installed.
        /// </summary>
        public bool IsAdobeReaderInstalled()
        {
            bool ret = false;

            if (GetAdobeReaderVersion() != null)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Returns the name of a subkey, not a number. With one subkey its name is returned as is.
        /// With several, each name is parsed as a double and the largest value above 0 wins, so
        /// "10.0", "11.0" and "Setup" give "11.0", and equal values keep the first name seen. The
        /// result is null if no name parses above 0, if the key is missing, or if the read throws.
        /// </summary>
        public string GetAdobeReaderVersion()
        {
            string verKey = null;
            RegistryKey key = null;

            try
            {
                key = Registry.LocalMachine.OpenSubKey(HKLM_ADOBE_SUB_KEY, false);
                if (key != null)
                {
                    string[] subKeys = key.GetSubKeyNames();
                    if (subKeys.Length > 1)
                    {
                        string retVerKey = null;
                        double maxVerKey = 0;
                        foreach (string subKey in subKeys)
                        {
                            double val = -1;
                            if (double.TryParse(subKey, out val))
                            {
                                if (val > maxVerKey)
                                {
                                    retVerKey = subKey;
                                    maxVerKey = val;
                                }
                            }
                        }

                        verKey = retVerKey;
                    }
                    else if (subKeys.Length == 1)
                    {
                        verKey = subKeys[0];
                    }
                }
            }
            catch { }
            finally {
                if (key != null)
                {
                    key.Close();
                }
            }

            return verKey;
        }

        public bool IsWordInstalled()
        {
            return IsOfficeInstalled(PROG_ID_WORD_KEY);
        }

        public string GetWordApplicationPath()
        {
            return GetOfficeApplicationPath(PROG_ID_WORD_KEY);
        }

        /// <summary>
        /// A null path from the lookup becomes OfficeVer.Nothing in GetOfficeVersion; the Excel and
        /// Ppt versions are read the same way.
        /// </summary>
        public OfficeVer GetWordVersion()
        {
            return GetOfficeVersion(GetWordApplicationPath());
        }

        public bool IsExcelInstalled()
        {
            return IsOfficeInstalled(PROG_ID_EXCEL_KEY);
        }

        public string GetExcelApplicationPath()
        {
            return GetOfficeApplicationPath(PROG_ID_EXCEL_KEY);
        }

        public OfficeVer GetExcelVersion()
        {
            return GetOfficeVersion(GetExcelApplicationPath());
        }

        public bool IsPptInstalled()
        {
            return IsOfficeInstalled(PROG_ID_PPT_KEY);
        }

        public string GetPptApplicationPath()
        {
            return GetOfficeApplicationPath(PROG_ID_PPT_KEY);
        }

        public OfficeVer GetPptVersion()
        {
            return GetOfficeVersion(GetPptApplicationPath());
        }

        /// <summary>
        /// Only tests that Software\Classes\&lt;ProgID&gt; opens under HKLM. It looks at neither
        /// the CLSID nor the file, so it can be true while GetOfficeApplicationPath returns null.
        /// Access errors count as not installed.
        /// </summary>
        private bool IsOfficeInstalled(string progId)
        {
            bool ret = false;
            RegistryKey clsId = null;

            try
            {
                clsId = Registry.LocalMachine.OpenSubKey(HKLM_OFFICE_SUB_KEY + progId, false);
                if (clsId != null)
                {
                    ret = true;
                }
            }
            catch { }
            finally
            {
                if (clsId != null)
                {
                    clsId.Close();
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns null when the ProgID has no CLSID key or value, or when LocalServer32 holds an
        /// empty command.
        /// </summary>
        private string GetOfficeApplicationPath(string progId)
        {
            string appPath = null;

            RegistryKey clsId = null;
            RegistryKey localServer = null;
            try
            {
                clsId = Registry.LocalMachine.OpenSubKey(HKLM_OFFICE_SUB_KEY + progId + @"\" + HKLM_OFFICE_CLSID_KEY, false);
                if (clsId != null)
                {
                    string guid = (string)clsId.GetValue("", "");
                    if (guid.Length > 0)
                    {
                        // If this key does not exist, localServer is null and the next line
                        // throws; the catch then returns appPath as null.
                        localServer = Registry.LocalMachine.OpenSubKey(@"Software\Classes\CLSID\" + guid + HKLM_OFFICE_PATH_KEY);
                        appPath = (string)localServer.GetValue("", "");
                        if (appPath.Length > 0)
                        {
                            // The cut comes before quotes are removed, so "C:\Program
                            // Files\Dir\APP.EXE" /automation becomes C:\Program Files\Dir\APP.EXE
                            // even though the path contains spaces.
                            appPath = appPath.Substring(0, appPath.LastIndexOf(' '));
                            appPath = appPath.Replace("\"", "");
                        }
                        else
                        {
                            appPath = null;
                        }
                    }
                }
            }
            catch { }
            finally
            {
                if (clsId != null)
                {
                    clsId.Close();
                }
                if (localServer != null)
                {
                    localServer.Close();
                }
            }

            return appPath;
        }

        /// <summary>
        /// Majors 11, 12, 14 and 15 map to their named values, below 11 to Older2003 and above 15
        /// to Newer2013. A null path, a missing file, major 13 or a read failure all give Nothing.
        /// </summary>
        private OfficeVer GetOfficeVersion(string path)
        {
            try
            {
                if (path == null || !System.IO.File.Exists(path))
                {
                    return OfficeVer.Nothing;
                }

                FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
                int major = info.FileMajorPart;     // メジャーバージョン番号の取得
                if (major < 11)
                {
                    return OfficeVer.Older2003;
                }
                else if (major == 11)
                {
                    return OfficeVer.Ver2003;
                }
                else if (major == 12)
                {
                    return OfficeVer.Ver2007;
                }
                else if (major == 14)
                {
                    return OfficeVer.Ver2010;
                }
                else if (major == 15)
                {
                    return OfficeVer.Ver2013;
                }
                else if (major > 15)
                {
                    return OfficeVer.Newer2013;
                }
            }
            catch { }

            return OfficeVer.Nothing;
        }
    }
}

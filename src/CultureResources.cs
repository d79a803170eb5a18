/*
 * Holds the fixed list of supported UI cultures and switches the culture used by the generated
 * Properties.Resources class. ChangeCulture sets Resources.Culture and then refreshes the
 * ObjectDataProvider kept in the application resources under "ResourcesInstance", so bindings to
 * it re-read their strings. GetCultureName turns a short language code into one of the listed
 * culture names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;


namespace ShurikenSupportTool
{
    public class CultureResources
    {
        #region Members
        /// <summary>
        /// Filled once by the static constructor with 11 cultures; Cultures returns this same list,
        /// not a copy.
        /// </summary>
        private static readonly List<CultureInfo> cultures;
        /// <summary>
        /// Set by the first lookup that finds an Application; stays null until then.
        /// </summary>
        private static ObjectDataProvider provider;
        #endregion

        #region Ctor
        static CultureResources()
        {
            cultures = new List<CultureInfo>();
            cultures.Add(CultureInfo.GetCultureInfo("ja-JP"));
            cultures.Add(CultureInfo.GetCultureInfo("en-US"));
            cultures.Add(CultureInfo.GetCultureInfo("zh-CN"));
            cultures.Add(CultureInfo.GetCultureInfo("ru-RU"));
            cultures.Add(CultureInfo.GetCultureInfo("es-ES"));
            cultures.Add(CultureInfo.GetCultureInfo("fr-FR"));
            cultures.Add(CultureInfo.GetCultureInfo("de-DE"));
            cultures.Add(CultureInfo.GetCultureInfo("it-IT"));
            cultures.Add(CultureInfo.GetCultureInfo("nl-NL"));
            cultures.Add(CultureInfo.GetCultureInfo("pt-BR"));
            cultures.Add(CultureInfo.GetCultureInfo("zh-TW"));
        }
        #endregion

        #region Properties
        public static IList<CultureInfo> Cultures
        {
            get
            {
                return cultures;
            }
        }

        public Properties.Resources GetResourceInstance()
        {
            return new Properties.Resources();
        }

        public static ObjectDataProvider ResourceProvider
        {
            get
            {
                if (provider == null && System.Windows.Application.Current != null)
                {
                    provider = (ObjectDataProvider)System.Windows.Application.Current.FindResource("ResourcesInstance");
                }
                return provider;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Needs ResourceProvider to be non-null, that is, an Application whose loaded resources
        /// define ResourcesInstance. Culture is set before Refresh so the refreshed bindings read
        /// the new culture. The thread's CurrentCulture and CurrentUICulture are left as they are.
        /// </summary>
        public static void ChangeCulture(CultureInfo culture)
        {
            ShurikenSupportTool.Properties.Resources.Culture = culture;
            ResourceProvider.Refresh();
        }

        /// <summary>
        /// The code is lower-cased before matching, so "TW" gives zh-TW. Any code not listed, such
        /// as "ko", falls back to en-US. A null code throws from ToLower.
        /// </summary>
        public static string GetCultureName(string lang)
        {
            string name = "en-US";

            switch (lang.ToLower())
            {
                case "ja":
                    name = "ja-JP";
                    break;
                case "en":
                    name = "en-US";
                    break;
                case "zh":
                    name = "zh-CN";
                    break;
                case "ru":
                    name = "ru-RU";
                    break;
                case "es":
                    name = "es-ES";
                    break;
                case "fr":
                    name = "fr-FR";
                    break;
                case "de":
                    name = "de-DE";
                    break;
                case "it":
                    name = "it-IT";
                    break;
                case "nl":
                    name = "nl-NL";
                    break;
                case "pt":
                    name = "pt-BR";
                    break;
                case "tw":
                    name = "zh-TW";
                    break;
            }

            return name;
        }
        #endregion
    }
}

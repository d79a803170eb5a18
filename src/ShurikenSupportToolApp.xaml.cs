/*
 * Starts the WPF application: loads the application XAML, applies the UI language read through
 * TdlRegistry, then shows MainWindow.
 */
using ShurikenSupportTool.Properties;
using System;
using System.Globalization;
using System.Windows;

namespace ShurikenSupportTool
{
    /// <summary>
    /// ShurikenSupportToolApp.xaml の相互作用ロジック
    /// </summary>
    public class ShurikenSupportToolApp : Application
    {
        [STAThread]
        public static void Main(string[] args)
        {
            ShurikenSupportToolApp app = new ShurikenSupportToolApp();
            app.InitializeComponent();
            // Must come after InitializeComponent, because ChangeCulture refreshes the
            // ResourcesInstance provider defined in the loaded XAML resources.
            app.SetLanguage();
            app.Run(new MainWindow());
        }

        public void InitializeComponent()
        {
            System.Uri resourceLocater = new System.Uri("/TouchDisplayLinkSupportTool;component/ShurikenSupportToolApp.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        public void SetLanguage()
        {
            string lang = CultureResources.GetCultureName(TdlRegistry.GetTdlLanguage());
            // With useUserOverride set to false, the user's custom settings for this culture are
            // ignored.
            CultureInfo culture = new CultureInfo(lang, false);
            CultureResources.ChangeCulture(culture);
        }
    }
}

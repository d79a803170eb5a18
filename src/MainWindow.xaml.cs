/*
 * Runs every check once, in the constructor, through the three checker instances and the static
 * TdlRegistry helpers, and shows each result as text; nothing refreshes later. The log-settings
 * controls are loaded here and written back only by the save handler, which reads them again from
 * the controls. The other two handlers register firewall rules and save netstat and tasklist
 * output, each showing its bool outcome as True or False.
 */
using System;
using System.Windows;
using Microsoft.Win32;

namespace ShurikenSupportTool
{
    /// <summary>
    /// Shows the result of each check, the log settings for the user to change, and buttons that
    /// register the firewall rules, save the log settings and save netstat and tasklist output.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly AppChecker appChecker = new AppChecker();
        private readonly NetworkChecker networkChecker = new NetworkChecker();
        private readonly FirewallRegister firewallRegister = new FirewallRegister();

        public MainWindow()
        {
            // Must come first: it creates the named controls that every line below writes to.
            InitializeComponent();

            PenSoftwareResult.Text = appChecker.IsPensoftInstalled() + " " + appChecker.GetPensoftVersion();
            PenMobileResult.Text = appChecker.IsPenmobileInstalled().ToString();
            AdobeReaderResult.Text = appChecker.IsAdobeReaderInstalled() + " " + appChecker.GetAdobeReaderVersion();
            WordResult.Text = appChecker.IsWordInstalled() + " " + appChecker.GetWordVersion();
            ExcelResult.Text = appChecker.IsExcelInstalled() + " " + appChecker.GetExcelVersion();
            PowerPointResult.Text = appChecker.IsPptInstalled() + " " + appChecker.GetPptVersion();

            TdlNetworkResult.Text = networkChecker.IsTdlNetworkEnabled().ToString();
            H2hNetworkResult.Text = networkChecker.IsH2hNetworkEnabled().ToString();
            TdlPortResult.Text = networkChecker.IsTdlPortEnabled().ToString();
            TdlClientPortResult.Text = networkChecker.IsTdlClientPortEnabled().ToString();
            H2hPortResult.Text = networkChecker.IsH2hPortEnabled().ToString();
            CpcpPortResult.Text = networkChecker.IsCpcpPortEnabled().ToString();

            // Called on the type, since the service check is static, unlike the rule check on the
            // instance.
            FirewallServiceResult.Text = FirewallRegister.IsFirewallServiceStarted().ToString();
            FirewallRulesResult.Text = firewallRegister.IsAllRuleRegistered().ToString();

            // Items are set before SelectedItem below, as WPF ignores a selection that is not
            // among the items; both boxes share this one array.
            TdlLogLevel.ItemsSource = Enum.GetValues(typeof(TdlRegistry.TdlLogLevel));
            TdlClientLogLevel.ItemsSource = TdlLogLevel.ItemsSource;
            TdlLogFile.Text = TdlRegistry.GetTdlLogFilePath();
            TdlLogLevel.SelectedItem = TdlRegistry.GetTdlLogLevel();
            TdlClientLogFile.Text = TdlRegistry.GetTdlClientLogFilePath();
            TdlClientLogLevel.SelectedItem = TdlRegistry.GetTdlClientLogLevel();
            CpcpLogFile.Text = TdlRegistry.GetCpcpLogFilePath();
            CpcpLoggingEnabled.IsChecked = TdlRegistry.GetCpcpLoggingEnabled();
        }

        private void RegisterFirewallRules_Click(object sender, RoutedEventArgs e)
        {
            RegisterFirewallRulesResult.Text = firewallRegister.Register().ToString();
        }

        /// <summary>
        /// Shows the result of each write, in the order of the fields.
        /// </summary>
        private void SaveLogSettings_Click(object sender, RoutedEventArgs e)
        {
            // All six setters run, left to right, before the join, so a failed write does not stop
            // the later ones. Each bool prints as True or False, e.g. "True True False True True
            // True" when the third write fails. IsChecked == true maps an unset box to false.
            SaveLogSettingsResult.Text = string.Join(" ",
                TdlRegistry.SetTdlLogFilePath(TdlLogFile.Text),
                TdlRegistry.SetTdlLogLevel((TdlRegistry.TdlLogLevel)TdlLogLevel.SelectedItem),
                TdlRegistry.SetTdlClientLogFilePath(TdlClientLogFile.Text),
                TdlRegistry.SetTdlClientLogLevel((TdlRegistry.TdlLogLevel)TdlClientLogLevel.SelectedItem),
                TdlRegistry.SetCpcpLogFilePath(CpcpLogFile.Text),
                TdlRegistry.SetCpcpLoggingEnabled(CpcpLoggingEnabled.IsChecked == true));
        }

        private void SaveNetstatTaskList_Click(object sender, RoutedEventArgs e)
        {
            // One dialog serves both saves, with FileName reset before each ShowDialog; cancelling
            // leaves that result field unchanged and still offers the next dialog.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = "netstat.txt";
            if (dialog.ShowDialog(this) == true)
            {
                NetstatResult.Text = networkChecker.OutputNetstat(dialog.FileName).ToString();
            }
            dialog.FileName = "tasklist.txt";
            if (dialog.ShowDialog(this) == true)
            {
                TaskListResult.Text = networkChecker.OutputTaskList(dialog.FileName).ToString();
            }
        }
    }
}

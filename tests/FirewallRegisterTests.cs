using System.IO;
using Xunit;

namespace ShurikenSupportTool.Tests
{
    public class FirewallRegisterTests : RegistryTestBase
    {
        /// <summary>
        /// Here the service status and the firewall COM objects cannot be had; the code turns each
        /// failure into false. The files exist, so Register gets as far as adding a rule.
        /// </summary>
        [Fact]
        public void WithoutTheFirewallEveryCheckAndRegisterIsFalse()
        {
            SetMachineValue(TdlKey, "InstallLocation", Folder);
            File.WriteAllText(Path.Combine(Folder, "touchdisplaylink.exe"), "");
            File.WriteAllText(Path.Combine(Folder, "h2hsharer.exe"), "");

            FirewallRegister register = new FirewallRegister();
            Assert.False(FirewallRegister.IsFirewallServiceStarted());
            Assert.False(register.IsAllRuleRegistered());
            Assert.False(register.Register());
        }
    }
}

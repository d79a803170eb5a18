/*
 * Tests NetworkChecker against this machine's real adapters and real TCP listeners, with the
 * checker's settings written to HKCU. A port check is expected to pass while the port is free and
 * fail while this process listens on it. The static fields need an up adapter with a non-loopback
 * IPv4 address; without one, First throws and no test in the class can run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Xunit;

namespace ShurikenSupportTool.Tests
{
    public class NetworkCheckerTests : RegistryTestBase
    {
        private readonly NetworkChecker checker = new NetworkChecker();

        private static bool IsIpv4(UnicastIPAddressInformation info)
        {
            return info.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(info.Address);
        }

        /// <summary>
        /// An adapter of this machine that is up and has a non-loopback IPv4 address.
        /// </summary>
        private static readonly NetworkInterface Adapter = NetworkInterface.GetAllNetworkInterfaces().First(n =>
            n.OperationalStatus == OperationalStatus.Up && n.GetIPProperties().UnicastAddresses.Any(IsIpv4));

        /// <summary>
        /// This is the address the test listeners bind to, and the one the checks are expected to
        /// match.
        /// </summary>
        private static readonly IPAddress AdapterAddress = Adapter.GetIPProperties().UnicastAddresses.First(IsIpv4).Address;

        /// <summary>
        /// Port 0 lets the system pick a free port; the listener is stopped at once so the test can
        /// bind it again, though another process could take it in between.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Any, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The finally stops the listener even when the action's assertion throws, freeing the port
        /// for the next check.
        /// </summary>
        private static void WhileListening(IPAddress address, int port, Action action)
        {
            TcpListener listener = new TcpListener(address, port);
            listener.Start();
            try
            {
                action();
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// A listener of this test process holds the port, so the check finds the wrong owner;
        /// with the port free it passes.
        /// </summary>
        private static void AssertFailsOnlyWhileListening(Func<bool> check, IPAddress address, int port)
        {
            // The check is made once while the port is held, then again after the listener stops.
            WhileListening(address, port, () => Assert.False(check()));
            Assert.True(check());
        }

        /// <summary>
        /// IsAutoPortNumber 0 makes the check use the fixed PortNumber.
        /// </summary>
        private void UseTdlFixedPort(string ifName, int port)
        {
            SetUserValue(TdlKey, "NetworkIFName", ifName);
            SetUserValue(TdlKey, "IsAutoPortNumber", 0);
            SetUserValue(TdlKey, "PortNumber", port);
        }

        [Fact]
        public void OnlyAnUpAdapterWithIpv4IsEnabled()
        {
            SetUserValue(TdlKey, "NetworkIFName", Adapter.Name);
            // The test expects false for lo, a name that carries no non-loopback IPv4 address.
            SetUserValue(TdlKey, "H2HNetworkIFName", "lo");
            Assert.True(checker.IsTdlNetworkEnabled());
            Assert.False(checker.IsH2hNetworkEnabled());

            SetUserValue(TdlKey, "NetworkIFName", "no-such-adapter");
            Assert.False(checker.IsTdlNetworkEnabled());
        }

        [Fact]
        public void TdlPortOnTheAdapterAddress()
        {
            int port = FreePort();
            UseTdlFixedPort(Adapter.Name, port);
            AssertFailsOnlyWhileListening(checker.IsTdlPortEnabled, AdapterAddress, port);
        }

        [Fact]
        public void TdlPortWithoutAdapterMatchesTheAnyAddressListener()
        {
            int port = FreePort();
            UseTdlFixedPort("no-such-adapter", port);
            AssertFailsOnlyWhileListening(checker.IsTdlPortEnabled, IPAddress.Any, port);
        }

        [Fact]
        public void TdlAutoPortPasses()
        {
            int port = FreePort();
            UseTdlFixedPort(Adapter.Name, port);
            // With automatic ports on, the held port no longer matters and the check passes.
            SetUserValue(TdlKey, "IsAutoPortNumber", 1);
            WhileListening(AdapterAddress, port, () => Assert.True(checker.IsTdlPortEnabled()));
        }

        [Fact]
        public void TdlClientPortOnTheAdapterAddress()
        {
            int port = FreePort();
            // The client port is read from the client key, but its adapter comes from the main
            // key's NetworkIFName.
            SetUserValue(TdlKey, "NetworkIFName", Adapter.Name);
            SetUserValue(TdlClientKey, "IsAutoPortNumber", 0);
            SetUserValue(TdlClientKey, "PortNumber", port);
            AssertFailsOnlyWhileListening(checker.IsTdlClientPortEnabled, AdapterAddress, port);
        }

        [Fact]
        public void H2hPortOnTheAdapterAddressAndFailsWithoutAdapter()
        {
            int port = FreePort();
            SetUserValue(TdlKey, "H2HNetworkIFName", Adapter.Name);
            SetUserValue(TdlKey, "H2HPortNumber", port);
            AssertFailsOnlyWhileListening(checker.IsH2hPortEnabled, AdapterAddress, port);

            // Unlike the TDL port, an unknown H2H adapter gives false rather than falling back to
            // 0.0.0.0.
            SetUserValue(TdlKey, "H2HNetworkIFName", "no-such-adapter");
            Assert.False(checker.IsH2hPortEnabled());
        }

        [Fact]
        public void CpcpPortOnTheTdlAdapterAddress()
        {
            SetUserValue(TdlKey, "NetworkIFName", Adapter.Name);
            // 3702 is written to no setting: the check uses it as a fixed port on the TDL adapter.
            AssertFailsOnlyWhileListening(checker.IsCpcpPortEnabled, AdapterAddress, 3702);
        }

        [Fact]
        public void NetstatAndTaskListOutputIsSaved()
        {
            string netstat = Path.Combine(Folder, "netstat.txt");
            string tasklist = Path.Combine(Folder, "tasklist.txt");
            int port = FreePort();
            WhileListening(AdapterAddress, port, () => Assert.True(checker.OutputNetstat(netstat)));
            // The saved netstat text must list the listener as address:port.
            Assert.Contains(AdapterAddress + ":" + port, File.ReadAllText(netstat));

            Assert.True(checker.OutputTaskList(tasklist));
            string pid = Process.GetCurrentProcess().Id.ToString();
            // Some tasklist line must hold this process id as a whole space-separated field, not
            // just as a substring.
            Assert.Contains(File.ReadAllLines(tasklist), line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Contains(pid));

            // A folder that does not exist makes both saves return false.
            string missing = Path.Combine(Folder, "missing", "out.txt");
            Assert.False(checker.OutputNetstat(missing));
            Assert.False(checker.OutputTaskList(missing));
        }
    }
}

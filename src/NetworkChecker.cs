/*
 * Checks whether configured network interfaces have a usable IPv4 address and whether configured
 * TCP ports are held by the expected processes, and dumps netstat and tasklist output to files.
 * Each port check reads the interface name and port from TdlRegistry and resolves the interface to
 * its first IPv4 address with GetIpAddressByName. It then scans the IPv4 TCP table from
 * GetAllTcpConnections, which wraps Iphlpapi.GetExtendedTcpTable, and looks up the owning process
 * of the first row on that address and port. No state is kept between calls: every check reads the
 * settings, the interface list and the TCP table afresh.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Diagnostics;
using System.Runtime.InteropServices;

using ShurikenSupportTool.Win32;

namespace ShurikenSupportTool
{
    class NetworkChecker
    {
        /// <summary>
        /// These are compared with Process.ProcessName, which carries no file extension, so the
        /// constants carry none either.
        /// </summary>
        private const string TDL_PROCESS_NAME = "TouchDisplayLink";
        private const string TDL_CLIENT_PROCESS_NAME = "TouchDisplayLinkClient";
        private const string H2H_PROCESS_NAME = "H2HSharer";
        private const string CPCP_PROCESS_NAME = "CpcpServiceHost";
        private const int CPCP_PORT_NUMBER = 3702;
        /// <summary>
        /// Win32 error code that GetExtendedTcpTable returns when the buffer is smaller than the
        /// table; the loop in GetAllTcpConnections retries while it sees this code.
        /// </summary>
        private const uint ERROR_INSUFFICIENT_BUFFER = 122;

        public bool IsTdlNetworkEnabled()
        {
            return IsNetworkEnabled(TdlRegistry.GetTdlNetworkIfName());
        }

        public bool IsH2hNetworkEnabled()
        {
            return IsNetworkEnabled(TdlRegistry.GetH2hNetworkIfName());
        }

        /// <summary>
        /// True only when an interface whose name matches exactly and case-sensitively is Up and
        /// has at least one unicast address that is IPv4 and not loopback. An Up interface with
        /// only IPv6 or loopback addresses counts as not enabled. GetIpAddressByName applies the
        /// same tests, so the two must change together.
        /// </summary>
        private bool IsNetworkEnabled(string name)
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface target in interfaces)
            {
                if (target.Name.Equals(name))
                {
                    if (target.OperationalStatus == OperationalStatus.Up)
                    {
                        IPInterfaceProperties prop = target.GetIPProperties();
                        foreach (IPAddressInformation info in prop.UnicastAddresses)
                        {
                            IPAddress address = info.Address;
                            if (!IPAddress.IsLoopback(address) &&
                                address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first non-loopback IPv4 unicast address of the Up interface with exactly
        /// this name. It returns null when no interface matches, the interface is not Up, or it has
        /// no such address; each port check below treats null in its own way.
        /// </summary>
        private IPAddress GetIpAddressByName(string name)
        {

            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface target in interfaces)
            {
                if (target.Name.Equals(name))
                {
                    if (target.OperationalStatus == OperationalStatus.Up)
                    {
                        IPInterfaceProperties prop = target.GetIPProperties();
                        foreach (IPAddressInformation info in prop.UnicastAddresses)
                        {
                            IPAddress address = info.Address;
                            if (!IPAddress.IsLoopback(address) &&
                                address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                return address;
                            }
                        }
                    }
                }
            }
            return null;
        }
    
        /// <summary>
        /// Returns false only when a TCP row on the expected address and configured port is owned
        /// by a process not named TDL_PROCESS_NAME. Auto port, port 0 and no matching row all give
        /// true.
        /// </summary>
        public bool IsTdlPortEnabled()
        {
            int portNumber = TdlRegistry.GetTdlPortNumber();
            string ifName = TdlRegistry.GetTdlNetworkIfName();
            // Resolved before the auto-port test, so the interface lookup runs even when the check
            // is then skipped.
            IPAddress selectedIp = GetIpAddressByName(ifName);

            // Port 0 is DEFAULT_PORT_NUMBER, which TdlRegistry returns when no port is configured,
            // so there is no fixed port to look for.
            if (TdlRegistry.GetTdlIsAutoPortNumber() || portNumber == 0)
            {
                return true;
            }

            // GetAllTcpConnections returns null only when the table cannot be read for a reason
            // other than its size, and the foreach then throws NullReferenceException.
            Iphlpapi.MIB_TCPROW_OWNER_PID[] list = GetAllTcpConnections();
            // Rows include listeners and connections in any state, so the first row in table order
            // with this local address and port decides the result; later rows are never examined.
            foreach(Iphlpapi.MIB_TCPROW_OWNER_PID info in list)
            {
                if (selectedIp != null)
                {
                    if (info.LocalAddress.Equals(selectedIp) && info.LocalPort == portNumber)
                    {
                        // GetProcessById throws ArgumentException if the owning process has exited
                        // since the table was read, and that exception reaches the caller.
                        Process process = Process.GetProcessById((int)info.owningPid);
                        if (process.ProcessName.Equals(TDL_PROCESS_NAME))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if (info.localAddr == 0 && info.LocalPort == portNumber)
                    {
                        Process process = Process.GetProcessById((int)info.owningPid);
                        if (process.ProcessName.Equals(TDL_PROCESS_NAME))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            // ポート無効時受信待ちポートが開かれないので対象外
            return true;
        }

        /// <summary>
        /// Follows the same rules as IsTdlPortEnabled, but uses the client port settings and
        /// TDL_CLIENT_PROCESS_NAME, while the address still comes from GetTdlNetworkIfName. When
        /// the settings file exists, GetTdlClientPortNumber returns 0 and
        /// GetTdlClientIsAutoPortNumber returns true, so this returns true without reading the
        /// table.
        /// </summary>
        public bool IsTdlClientPortEnabled()
        {
            int portNumber = TdlRegistry.GetTdlClientPortNumber();
            string ifName = TdlRegistry.GetTdlNetworkIfName();
            IPAddress selectedIp = GetIpAddressByName(ifName);

            if (TdlRegistry.GetTdlClientIsAutoPortNumber() || portNumber == 0)
            {
                return true;
            }

            Iphlpapi.MIB_TCPROW_OWNER_PID[] list = GetAllTcpConnections();
            foreach (Iphlpapi.MIB_TCPROW_OWNER_PID info in list)
            {
                if (selectedIp != null)
                {
                    if (info.LocalAddress.Equals(selectedIp) && info.LocalPort == portNumber)
                    {
                        Process process = Process.GetProcessById((int)info.owningPid);
                        if (process.ProcessName.Equals(TDL_CLIENT_PROCESS_NAME))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if (info.localAddr == 0 && info.LocalPort == portNumber)
                    {
                        Process process = Process.GetProcessById((int)info.owningPid);
                        if (process.ProcessName.Equals(TDL_CLIENT_PROCESS_NAME))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            // ポート無効時受信待ちポートが開かれないので対象外
            return true;
        }

        /// <summary>
        /// Unlike the TDL checks, there is no auto-port or port-0 shortcut and no fallback to
        /// 0.0.0.0. A missing interface address gives false; otherwise the first row on that
        /// address and port decides, and true is returned when none matches.
        /// </summary>
        public bool IsH2hPortEnabled()
        {
            // When nothing is configured, TdlRegistry falls back to DEFAULT_H2H_PORT_NUMBER.
            int portNumber = TdlRegistry.GetH2hPortNumber();
            string ifName = TdlRegistry.GetH2hNetworkIfName();
            IPAddress selectedIp = GetIpAddressByName(ifName);
            if (selectedIp == null)
            {
                return false;
            }

            Iphlpapi.MIB_TCPROW_OWNER_PID[] list = GetAllTcpConnections();
            foreach (Iphlpapi.MIB_TCPROW_OWNER_PID info in list)
            {
                if (info.LocalAddress.Equals(selectedIp) && info.LocalPort == portNumber)
                {
                    Process process = Process.GetProcessById((int)info.owningPid);
                    if (process.ProcessName.Equals(H2H_PROCESS_NAME))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks the fixed CPCP_PORT_NUMBER on the TDL interface address. If that address is null,
        /// IPAddress.Equals(null) is false for every row, so nothing matches and the result is
        /// true.
        /// </summary>
        public bool IsCpcpPortEnabled()
        {
            string ifName = TdlRegistry.GetTdlNetworkIfName();
            IPAddress selectedIp = GetIpAddressByName(ifName);

            Iphlpapi.MIB_TCPROW_OWNER_PID[] list = GetAllTcpConnections();
            foreach (Iphlpapi.MIB_TCPROW_OWNER_PID info in list)
            {
                if (info.LocalAddress.Equals(selectedIp) && info.LocalPort == CPCP_PORT_NUMBER)
                {
                    Process process = Process.GetProcessById((int)info.owningPid);
                    if (process.ProcessName.Equals(CPCP_PROCESS_NAME))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs netstat -ano (all sockets, numeric addresses, owning PID) with no window and
        /// overwrites the file at path with its standard output. Any failure, such as netstat not
        /// starting or the path not being writable, is swallowed and gives false; true means the
        /// text was written.
        /// </summary>
        public bool OutputNetstat(string path)
        {
            bool result = false;
            try
            {
                var processInfo = new ProcessStartInfo();
                processInfo.FileName = "netstat";
                processInfo.Arguments = "-ano";
                processInfo.CreateNoWindow = true;
                processInfo.UseShellExecute = false;
                processInfo.RedirectStandardOutput = true;
                using (var process = Process.Start(processInfo))
                using (var writer = new System.IO.StreamWriter(path, false))
                {
                    // ReadToEnd blocks until netstat closes its output, so the file holds the
                    // complete listing.
                    writer.Write(process.StandardOutput.ReadToEnd());
                    writer.Flush();
                    writer.Close();
                }
                result = true;
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Same pattern as OutputNetstat, but runs tasklist with no arguments and writes its
        /// process listing to path; any exception gives false.
        /// </summary>
        public bool OutputTaskList(string path)
        {
            bool result = false;
            try
            {
                var processInfo = new ProcessStartInfo();
                processInfo.FileName = "tasklist";
                processInfo.CreateNoWindow = true;
                processInfo.UseShellExecute = false;
                processInfo.RedirectStandardOutput = true;
                using (var process = Process.Start(processInfo))
                using (var writer = new System.IO.StreamWriter(path, false))
                {
                    writer.Write(process.StandardOutput.ReadToEnd());
                    writer.Flush();
                    writer.Close();
                }
                result = true;
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Reads the IPv4 TCP table with the owning PID for each row, sorted, including listeners.
        /// Returns null if a read fails for a reason other than a too small buffer.
        /// </summary>
        private Iphlpapi.MIB_TCPROW_OWNER_PID[] GetAllTcpConnections()
        {
            Iphlpapi.MIB_TCPROW_OWNER_PID[] rows;
            // AF_INET passed as ipVersion, so only IPv4 rows come back, matching the
            // MIB_TCPROW_OWNER_PID layout.
            int af = (int)AddressFamily.InterNetwork;
            int buffSize = 0;

            // This call passes no buffer and only fills buffSize with the needed byte count; its
            // return code is overwritten by the loop below.
            uint ret = Iphlpapi.GetExtendedTcpTable(IntPtr.Zero, ref buffSize, true, af, 
                Iphlpapi.TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL);
            IntPtr buffTable = Marshal.AllocHGlobal(buffSize);

            try
            {
                // If connections are added between the two calls, the buffer can become too small;
                // the call then fails with ERROR_INSUFFICIENT_BUFFER and the new size in buffSize,
                // so the buffer grows and the table is read again.
                while ((ret = Iphlpapi.GetExtendedTcpTable(buffTable, ref buffSize, true, af,
                    Iphlpapi.TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL)) == ERROR_INSUFFICIENT_BUFFER)
                {
                    // ReAllocHGlobal may move the block, so buffTable is reassigned and the
                    // finally frees the current block.
                    buffTable = Marshal.ReAllocHGlobal(buffTable, (IntPtr)buffSize);
                }

                if (ret != 0)
                {
                    return null;
                }
                Iphlpapi.MIB_TCPTABLE_OWNER_PID tab = (Iphlpapi.MIB_TCPTABLE_OWNER_PID)Marshal.PtrToStructure(
                    buffTable, typeof(Iphlpapi.MIB_TCPTABLE_OWNER_PID));
                // Rows start right after the 4-byte dwNumEntries count, and each row is 24 bytes,
                // six 4-byte fields. For example, row 2 starts at offset 4 + 2*24 = 52.
                IntPtr rowPtr = (IntPtr)((long)buffTable + Marshal.SizeOf(tab.dwNumEntries));
                rows = new Iphlpapi.MIB_TCPROW_OWNER_PID[tab.dwNumEntries];
                for (int i = 0; i < tab.dwNumEntries; i++)
                {
                    Iphlpapi.MIB_TCPROW_OWNER_PID tcpRow = (Iphlpapi.MIB_TCPROW_OWNER_PID)Marshal.PtrToStructure(
                        rowPtr, typeof(Iphlpapi.MIB_TCPROW_OWNER_PID));
                    // Each row is copied into a managed struct, so the array stays valid after the
                    // native buffer is freed.
                    rows[i] = tcpRow;
                    rowPtr = (IntPtr)((long)rowPtr + Marshal.SizeOf(tcpRow));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffTable);
            }
            return rows;
        }

    }
}

/*
 * Declares the interop for reading the IPv4 TCP table, with owning process IDs, from iphlpapi.dll,
 * along with the row and table layouts it returns.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace ShurikenSupportTool.Win32
{
    internal class Iphlpapi
    {
        /// <summary>
        /// Member order gives the native numbers 0 to 8, so TCP_TABLE_OWNER_PID_ALL is 5;
        /// reordering members would request a different table.
        /// </summary>
        public enum TCP_TABLE_CLASS
        {
            TCP_TABLE_BASIC_LISTENER,
            TCP_TABLE_BASIC_CONNECTIONS,
            TCP_TABLE_BASIC_ALL,
            TCP_TABLE_OWNER_PID_LISTENER,
            TCP_TABLE_OWNER_PID_CONNECTIONS,
            TCP_TABLE_OWNER_PID_ALL,
            TCP_TABLE_OWNER_MODULE_LISTENER,
            TCP_TABLE_OWNER_MODULE_CONNECTIONS,
            TCP_TABLE_OWNER_MODULE_ALL
        }

        /// <summary>
        /// Returns 0 on success, or 122 when dwSize is too small, in which case dwSize receives the
        /// needed size.
        /// </summary>
        [DllImport("iphlpapi.dll", CharSet = CharSet.Auto)]
        public static extern uint GetExtendedTcpTable(
            IntPtr pTcpTable,
            ref int dwSize,
            bool sort,
            int ipVersion,
            TCP_TABLE_CLASS tblClass,
            uint reserved = 0);

        /// <summary>
        /// Field order and sizes mirror the 24-byte native row, which GetAllTcpConnections relies
        /// on when stepping from row to row.
        /// </summary>
        public struct MIB_TCPROW_OWNER_PID
        {
            public uint state;
            public uint localAddr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] localPort;
            public uint remoteAddr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] remotePort;
            public uint owningPid;

            public IPAddress LocalAddress
            {
                get
                {
                    return new IPAddress(localAddr);
                }
            }

            /// <summary>
            /// Swaps the two network-order bytes so that BitConverter on a little-endian machine
            /// yields the host value. For example, bytes 0x13 0x88 become 0x1388, which is 5000.
            /// </summary>
            public ushort LocalPort
            {
                get
                {
                    byte[] b = new byte[2];
                    b[0] = localPort[1];
                    b[1] = localPort[0];
                    return BitConverter.ToUInt16(b, 0);
                }
            }

            public IPAddress RemoteAddress
            {
                get
                {
                    return new IPAddress(remoteAddr);
                }
            }

            public ushort RemotePort
            {
                get
                {
                    byte[] b = new byte[2];
                    b[0] = remotePort[1];
                    b[1] = remotePort[0];
                    return BitConverter.ToUInt16(b, 0);
                }
            }
        }

        /// <summary>
        /// Only dwNumEntries is read from this struct; the rows that follow it in memory are read
        /// one at a time.
        /// </summary>
        public struct MIB_TCPTABLE_OWNER_PID
        {
            public uint dwNumEntries;
            MIB_TCPROW_OWNER_PID table;
        }
    }
}

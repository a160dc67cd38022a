/*
 * Static IPv4 and TCP port helpers that share no state: one checks that a string is a four-part
 * dotted IPv4 address, one lists this machine's distinct IPv4 unicast addresses, and one returns
 * the first port from a list that a TCP listener can bind on every interface.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace RALLAREN.Core.Widgets.Win32Helper
{
    /// <summary>
    /// IP地址、端口工具
    /// </summary>
    public static class IpAddressHelper
    {
        /// <summary>
        /// 是否为IPv4地址
        /// </summary>
        public static bool IsIp(string ip)
        {
            IPAddress address;
            // The four-part split rejects short forms that TryParse alone would accept: "10.1"
            // splits into two parts and gives false, though TryParse reads it as 10.0.0.1.
            return !string.IsNullOrEmpty(ip) && ip.Split('.').Length == 4
                && IPAddress.TryParse(ip, out address) && address.AddressFamily == AddressFamily.InterNetwork;
        }

        /// <summary>
        /// 本机IPv4地址列表
        /// </summary>
        public static List<string> GetIpAddressList()
        {
            List<string> list = new List<string>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                // An interface is skipped only when it is both not Up and not loopback, so a
                // loopback interface is kept whatever its status.
                if (ni.OperationalStatus != OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
                {
                    // Contains keeps an address once when several interfaces report it; the list
                    // follows the order in which interfaces are enumerated.
                    if (ua.Address.AddressFamily == AddressFamily.InterNetwork && !list.Contains(ua.Address.ToString()))
                    {
                        list.Add(ua.Address.ToString());
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 查找列表中第一个空闲端口
        /// </summary>
        public static bool FindFirstFreePort(string[] ports, out int port)
        {
            foreach (string p in ports)
            {
                // Each entry is trimmed before parsing, so " 8080 " is tried as 8080, while "abc"
                // is skipped.
                if (!int.TryParse(p.Trim(), out port))
                {
                    continue;
                }
                try
                {
                    TcpListener listener = new TcpListener(IPAddress.Any, port);
                    // Start binds the port on all interfaces and Stop releases it at once, so the
                    // port is only known to be free at that moment and is not held for the caller.
                    listener.Start();
                    listener.Stop();
                    return true;
                }
                catch (SocketException)
                {
                }
            }
            // An out parameter must be assigned on every path; 0 with false means no entry could
            // be bound, which includes an empty array.
            port = 0;
            return false;
        }
    }
}

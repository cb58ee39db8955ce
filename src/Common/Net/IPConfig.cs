/*
 * Resolves an IP address to a host name by reverse DNS lookup and falls back to the address text
 * when the lookup throws.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Net {
    [ComVisible(false)]
    public sealed class IPConfig {
        public static string GetMachineNameFromIP(IPAddress ip) {
            try {
                IPHostEntry entry = Dns.GetHostEntry(ip);
                return entry.HostName;
            } catch {
                // No name associated with this IP
                // return IP again..               
                return ip.ToString();
            }
        }
        /// <summary>
        /// IPAddress.Parse runs before the try block, so malformed text throws instead of being
        /// echoed back.
        /// </summary>
        public static string GetMachineNameFromIP(string ip) {
            return GetMachineNameFromIP(IPAddress.Parse(ip));
        }
    }
}

// Stand-in for the outside Utils library: UDP discovery of network sniffer adapters. It asks only the address in
// the environment setting ZNIFFER_DISCOVERY_ADDRESS ("IPv4" or "IPv4:port"); with no setting it asks nobody.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Utils
{
    public class UdpJLinkDiscoveryService
    {
        public const string AddressVariable = "ZNIFFER_DISCOVERY_ADDRESS";
        public const int DefaultPort = 19020;
        public const string Request = "Discover";
        private const int TimeoutMs = 1000;

        /// <summary>
        /// Sends one request datagram to the configured address and waits up to a second for the
        /// answer. The answering address is the device's; the reply's first text line is its serial number.
        /// </summary>
        public IEnumerable<UdpJLinkDevice> DiscoverTcpDevices()
        {
            var result = new List<UdpJLinkDevice>();
            var target = GetTarget(Environment.GetEnvironmentVariable(AddressVariable));
            if (target == null)
                return result;

            using (var client = new UdpClient(AddressFamily.InterNetwork))
            {
                var request = Encoding.ASCII.GetBytes(Request);
                client.Send(request, request.Length, target);
                var deadline = DateTime.UtcNow.AddMilliseconds(TimeoutMs);
                while (result.Count == 0)
                {
                    var left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0 || !client.Client.Poll(left * 1000, SelectMode.SelectRead))
                        break;
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] reply;
                    try
                    {
                        reply = client.Receive(ref from);
                    }
                    catch (SocketException)
                    {
                        // e.g. the port is closed (ICMP port unreachable): nobody answers.
                        break;
                    }
                    if (!from.Address.Equals(target.Address))
                        continue;
                    var text = Encoding.ASCII.GetString(reply).Trim('\0', ' ', '\r', '\n');
                    var serialNo = text.Split('\r', '\n')[0].Trim();
                    result.Add(new UdpJLinkDevice(from.Address, serialNo.Length > 0 ? serialNo : null));
                }
            }
            return result;
        }

        /// <summary>The end point of "IPv4" or "IPv4:port", or null when the setting is empty or not of that form.</summary>
        private static IPEndPoint GetTarget(string setting)
        {
            var parts = (setting ?? string.Empty).Trim().Split(':');
            IPAddress address;
            int port = DefaultPort;
            if (parts.Length > 2 || !Tools.TryParseIPv4(parts[0], out address)
                || (parts.Length == 2 && (!int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out port) || port < 1 || port > 65535)))
                return null;
            return new IPEndPoint(address, port);
        }
    }

    /// <summary>A device that answered the discovery request.</summary>
    public class UdpJLinkDevice
    {
        public UdpJLinkDevice(IPAddress address, string serialNo)
        {
            IPAddress = address;
            SerialNo = serialNo;
        }

        public IPAddress IPAddress { get; private set; }
        public string SerialNo { get; private set; }
    }
}

/*
 * Chooses where the discovery broadcast is sent. It takes the first interface that is up and
 * either wireless or Ethernet, reads that interface's first IPv4 unicast address and mask, and
 * computes the subnet's directed broadcast address. When no such interface or IPv4 address exists,
 * it falls back to the limited broadcast 255.255.255.255.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Anyoung
{
    internal static class IPAddressUtility
    {
        public static IPAddress GetLocalBroadcastAddress()
        {
            var networkInterface = GetLocalNetworkInterface(NetworkInterfaceType.Wireless80211);
            var ipInformation = networkInterface?.GetIPAddressInformation();

            // Null here covers both cases: no matching interface, or an interface without an IPv4
            // address.
            if (ipInformation == null)
                return IPAddress.Broadcast;

            return GetBroadcastAddress(ipInformation.Address, ipInformation.IPv4Mask);
        }

        /// <summary>
        /// The first interface that is up and either wireless or Ethernet is chosen, whatever
        /// type's order in the list.
        /// </summary>
        private static NetworkInterface GetLocalNetworkInterface(NetworkInterfaceType type = NetworkInterfaceType.Wireless80211)
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(item => (item.NetworkInterfaceType == type || item.NetworkInterfaceType == NetworkInterfaceType.Ethernet) &&
                                        item.OperationalStatus == OperationalStatus.Up);
        }

        private static UnicastIPAddressInformation GetIPAddressInformation(this NetworkInterface networkInterface)
        {
            // Only the first IPv4 entry is used, so an interface with several IPv4 addresses
            // broadcasts on the subnet of whichever is listed first.
            return networkInterface
                // Filter valid ipv4 address
                .GetIPProperties()
                .UnicastAddresses
                // get only networks
                .FirstOrDefault(x => x.Address.AddressFamily == AddressFamily.InterNetwork);
        }

        private static IPAddress GetBroadcastAddress(IPAddress address, IPAddress subnetMask)
        {
            var ipAddressBytes = address.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAddressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            var broadcastAddress = new byte[ipAddressBytes.Length];
            for (var i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAddressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }
            return new IPAddress(broadcastAddress);
        }
    }
}

using System;
using System.Net;

namespace Sellelor
{
    public static class IpAddressExtensions
    {
        /// <summary>
        ///     Gets the broadcast address of the given address and subnet mask.
        /// </summary>
        /// <param name="address">The <see cref="IPAddress">IP address</see>.</param>
        /// <param name="subnetMask">The subnet mask.</param>
        /// <returns>The broadcast <see cref="IPAddress">IP address</see>.</returns>
        public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
        {
            var ipAdressBytes = address.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            var broadcastAddress = new byte[ipAdressBytes.Length];
            for (var i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte) (ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }

            return new IPAddress(broadcastAddress);
        }

        /// <summary>
        ///     Gets the network address of the given address and subnet mask.
        /// </summary>
        /// <param name="address">The <see cref="IPAddress">IP address</see>.</param>
        /// <param name="subnetMask">The subnet mask.</param>
        /// <returns>The <see cref="IPAddress">IP address</see> of the network.</returns>
        public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask)
        {
            var ipAdressBytes = address.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            var networkAddress = new byte[ipAdressBytes.Length];
            for (var i = 0; i < networkAddress.Length; i++)
            {
                networkAddress[i] = (byte) (ipAdressBytes[i] & (subnetMaskBytes[i]));
            }

            return new IPAddress(networkAddress);
        }

        /// <summary>
        ///     Returns true if the given <see cref="IPAddress">IP address</see> is in the same subnet, otherwise false.
        /// </summary>
        /// <param name="address2">The <see cref="IPAddress">IP address</see> to check.</param>
        /// <param name="address">The first IP <see cref="IPAddress">IP address</see>.</param>
        /// <param name="subnetMask">The subnet mask.</param>
        /// <returns>
        ///     <c>true</c> if the given <see cref="IPAddress">IP address</see> is in the same subnet, otherwise
        ///     <c>false</c>.
        /// </returns>
        public static bool IsInSameSubnet(this IPAddress address2, IPAddress address, IPAddress subnetMask)
        {
            var network1 = GetNetworkAddress(address, subnetMask);
            var network2 = GetNetworkAddress(address2, subnetMask);

            return network1.Equals(network2);
        }
    }
}

/*
 * Finds network adapters by name and reads or sets their IPv4 settings. GetIdFromNetworkName turns
 * an adapter name into its interface id. SetStaticIp matches that id against WMI adapter
 * configurations and calls the WMI EnableStatic method through the private helper. Reads use the
 * .NET NetworkInformation classes, while the write needs an elevated process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Management;
using Sellelor.Interfaces;
using System.Net.Sockets;
using System.Security.Principal;

namespace Sellelor
{
    public class NetworkConfigurator : INetworkConfigurator
    {
        /// <summary>
        /// Evaluated on every access against the current Windows identity; SetStaticIp throws
        /// before touching WMI when it is false.
        /// </summary>
        private static bool IsAdministrator => (new WindowsPrincipal(WindowsIdentity.GetCurrent())).IsInRole(WindowsBuiltInRole.Administrator);
        
        public string GetIdFromNetworkName(string networkName)
        {
           // The name comparison is exact and case-sensitive, and the first matching adapter wins;
           // no match gives a null id and so the exception.
           var id = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(s => s.Name == networkName)?.Id;
            if (id == null)
            {
                throw new Exception("Network Adapter does not exist with this name: " + networkName);
            }
            return id;
        }

        public void SetStaticIp(string id, string ipAddress, string subnetMask)
        {
            if (!IsAdministrator) {
                throw new Exception("Network Configuration can only be performed as Administrator!");
            }
            // The first configuration whose SettingID equals id is used, and if none matches,
            // First throws InvalidOperationException. Both the class and the instance collection
            // are disposed after the call.
            using (var wmiManager = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            using (var wmiCollection = wmiManager.GetInstances())
                EnableStatic(
                    ipAddress,
                    subnetMask,
                    wmiCollection.Cast<ManagementObject>().First(s => s["SettingID"].Equals(id)));
        }

        public List<string> GetEthernetNetworkAdapterNames()
        {
            // Only adapters reported as Ethernet are listed, so wireless and loopback adapters are
            // left out.
            return NetworkInterface.GetAllNetworkInterfaces().Where(s => s.NetworkInterfaceType == NetworkInterfaceType.Ethernet).Select(s => s.Name).ToList();
        }

        public IpInfo GetAdapterInfo(string name)
        {
            foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (netInterface.Name != name) continue;
                foreach (var ipAddress in netInterface.GetIPProperties().UnicastAddresses)
                {
                    // IPv6 entries are skipped, so the first IPv4 address of the first adapter
                    // with that name is returned.
                    if (ipAddress.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                    return new IpInfo 
                    {
                        address = ipAddress.Address.ToString(),
                        subnet = ipAddress.IPv4Mask.ToString()
                    };
                }
            }
            // With no adapter of that name, or no IPv4 address on it, the default struct comes
            // back with both strings null.
            return new IpInfo();
        }

        private static void EnableStatic(string ipAddress, string subnetMask, ManagementObject adapter)
        {
            using (var newIp = adapter.GetMethodParameters("EnableStatic"))
            {
                // WMI EnableStatic takes arrays of addresses and masks, so each value is wrapped
                // in a one-element array.
                newIp["IPAddress"] = new[]
                {
                    ipAddress
                };
                newIp["SubnetMask"] = new[]
                {
                    subnetMask
                };
                adapter.InvokeMethod("EnableStatic", newIp,null);
            }
        }
    }
}

/*
 * Rewrites DHCP settings in a fixed ini file. SetupDhcp loads every line into the lines field that
 * ChangeSetting works on, replaces six keys, then writes the file back. DNS, Gateway and the local
 * IP all get the interface address.
 */
using System.IO;
using Sellelor.Interfaces;

namespace Sellelor
{
    public class TftpdConfigurator : IDhcpConfigurator
    {
        private const string IniPath = @"C:\E7770\Platform\Services\tftpd32.ini";

        private string[] lines;

        public void SetupDhcp(string interfaceAddress, string subnetMask, string startingPoolAddress, int reservationPoolSize)
        {
            lines = File.ReadAllLines(IniPath);

            ChangeSetting("IP_Pool", startingPoolAddress);
            ChangeSetting("PoolSize", reservationPoolSize);
            ChangeSetting("DNS", interfaceAddress);
            ChangeSetting("Mask", subnetMask);
            ChangeSetting("Gateway", interfaceAddress);
            ChangeSetting("DHCP LocalIP", interfaceAddress);
            
            File.WriteAllLines(IniPath, lines);
        }

        private void ChangeSetting(string settingName, object settingValue)
        {
            // Replaces the first line containing "name=". If none matches, FindIndex returns -1
            // and the assignment throws IndexOutOfRangeException.
            var lineIndex = System.Array.FindIndex(lines, s => s.Contains(settingName + "="));
            lines[lineIndex] = string.Format("{0}={1}", settingName, settingValue);
        }
    }
}

using System.Collections.Generic;

namespace Sellelor.Interfaces
{
    /// <summary>
    /// Finds Ethernet adapters, maps names to IDs and sets static addresses.
    /// </summary>
    public interface INetworkConfigurator
    {
        string GetIdFromNetworkName(string networkName);
        void SetStaticIp(string id, string ipAddress, string subnetMask);
        List<string> GetEthernetNetworkAdapterNames();
        IpInfo GetAdapterInfo(string name);
    }
}

/*
 * Holds an adapter's IPv4 address and subnet mask as strings; Deconstruct yields the address
 * first, then the mask.
 */
using System.Collections.Generic;

namespace Sellelor.Interfaces
{
    public struct IpInfo
    {
        public string subnet { get; set; }
        
        public string address { get; set; }

        public void Deconstruct(out string adapterip, out string subnetMask)
        {
            adapterip = address;
            subnetMask = subnet;
        }
    }
}

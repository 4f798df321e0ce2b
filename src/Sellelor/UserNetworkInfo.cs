/*
 * Settable strings for addresses, subnet and adapter name, with no logic or validation.
 */
namespace Sellelor
{
    public class UserNetworkInfo
    {
        public string StartingCiuAddress { get; set; }
        public string NetworkAdapterAddress { get; set; }
        public string NetworkAdapterSubnet { get; set; }
        public string NetworkName { get; set; }
    }
}

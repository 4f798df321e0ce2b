namespace Sellelor.Interfaces
{
    public interface IFirewallConfigurator
    {
        /// <summary>
        /// Sets up firewall rules for the given IP address.
        /// </summary>
        void Config(string ciuIpAddress);
    }
}

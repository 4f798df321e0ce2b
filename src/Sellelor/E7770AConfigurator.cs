/*
 * Configures the one system type that manages its own network. It holds the helpers built by
 * ConfiguratorFactory, runs them in a fixed sequence, and records the model in the registry at the
 * end. GetNetworkAdapterNames and GetAdapterInfo pass straight through to the network helper, so a
 * caller can list and inspect adapters before calling Configure.
 */
using System.Collections.Generic;
using Sellelor.Discovery;
using Sellelor.Interfaces;

namespace Sellelor
{
    public class E7770AConfigurator : BaseSystemConfigurator
    {
        private readonly List<Module> modules;

        private readonly INetworkConfigurator net;

        private readonly ISwitchConfigurator switches;

        private readonly HeadConfigurator.E7770HeadConfigurator heads;

        private readonly IDhcpConfigurator dhcp;

        private readonly IFirewallConfigurator firewall;

        private readonly IXappsConfigurator xapps;

        private readonly AppConfigTweaker serviceManager;

        private readonly AppConfigTweaker ciuService;

        /// <summary>
        /// Passed to SetupDhcp as the pool size, together with the starting CIU address.
        /// </summary>
        private const int dhcpReservationPoolSize = 1;

        public E7770AConfigurator(
            List<Module> modules,
            INetworkConfigurator net,
            ISwitchConfigurator switches,
            HeadConfigurator.E7770HeadConfigurator heads,
            IDhcpConfigurator dhcp,
            IFirewallConfigurator firewall,
            IXappsConfigurator xapps,
            AppConfigTweaker serviceManager,
            AppConfigTweaker ciuService)
        {
            this.modules = modules;
            this.net = net;
            this.switches = switches;
            this.heads = heads;
            this.dhcp = dhcp;
            this.firewall = firewall;
            this.xapps = xapps;
            this.serviceManager = serviceManager;
            this.ciuService = ciuService;
        }

        /// <summary>
        /// The steps run strictly in order with no rollback. If one throws, the changes made before
        /// it stay in place and the registry model is not written, because that write comes last.
        /// </summary>
        public void Configure(UserNetworkInfo networkInfo, UserHardwareInfo hardwareInfo)
        {
            net.SetStaticIp(net.GetIdFromNetworkName(networkInfo.NetworkName), networkInfo.NetworkAdapterAddress, networkInfo.NetworkAdapterSubnet);

            dhcp.SetupDhcp(
                networkInfo.NetworkAdapterAddress,
                networkInfo.NetworkAdapterSubnet,
                networkInfo.StartingCiuAddress,
                dhcpReservationPoolSize);

            heads.Config(hardwareInfo.NumHeads, hardwareInfo.NumDutIfs, hardwareInfo.NumDevicesPerChannelCard);

            switches.Config(modules, hardwareInfo);

            firewall.Config(networkInfo.StartingCiuAddress);

            xapps.Config();

            serviceManager.Config();

            ciuService.Config();

            Configure();
        }

        public List<string> GetNetworkAdapterNames()
        {
            return net.GetEthernetNetworkAdapterNames();
        }

        public IpInfo GetAdapterInfo(string name)
        {
            return net.GetAdapterInfo(name);
        }
    }
}

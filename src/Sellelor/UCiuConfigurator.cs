/*
 * Configures the uCIU-based system types in this order: the optional switch files, the head
 * controller list built from the modules, the xapps file, each service config tweak in array
 * order, and finally the registry model write.
 */
using System.Collections.Generic;
using Sellelor.Discovery;
using Sellelor.Interfaces;

namespace Sellelor
{
    public class UCiuConfigurator : BaseSystemConfigurator
    {
        private readonly List<Module> modules;

        private readonly HeadConfigurator.UCiuHeadConfigurator uciuConfig;

        private readonly UCiuListGenerator list;

        private readonly BaseSwitchConfigurator sw;

        private readonly XappsConfigurator xapps;

        private readonly AppConfigTweaker[] services;

        public UCiuConfigurator(
            List<Module> moduleList,
            HeadConfigurator.UCiuHeadConfigurator uCiuConfig,
            UCiuListGenerator listGenerator,
            BaseSwitchConfigurator switchConfig,
            XappsConfigurator xappsConfig,
            AppConfigTweaker[] servicesConfig)
        {
            modules = moduleList;
            uciuConfig = uCiuConfig;
            list = listGenerator;
            sw = switchConfig;
            xapps = xappsConfig;
            services = servicesConfig;
        }

        public void Configure(UserHardwareInfo hardwareInfo)
        {
            // The switch step is skipped when no switch configurator was given, as in the E6681A
            // case.
            sw?.Config(modules, hardwareInfo);

            uciuConfig.Config(list.GenerateHeadControllerList(modules));

            xapps.Config();

            // services must not be null, because a foreach over a null array throws; an empty
            // array simply skips this step.
            foreach (var svc in services)
            {
                svc.Config();
            }

            Configure();
        }
    }
}

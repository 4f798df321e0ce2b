/*
 * Runs one system configuration pass through configurators that are all supplied to the
 * constructor. Configure calls them in a fixed order: the switch first with the module list and
 * hardware info, then head controllers built from the same module list, then xapps, serviceManager
 * and ciuService, each with no arguments. The module list is kept as given and passed on
 * unchanged.
 */
using System.Collections.Generic;

namespace Sellelor
{
    public class M9353XConfigurator : Interfaces.IConfigurator
    {
        private readonly List<Discovery.Module> modules;
        private readonly HeadConfigurator.UCiuHeadConfigurator uciuConfig;
        private readonly M9353XListGenerator list;
        private readonly SwitchConfigurator sw;
        private readonly XappsConfigurator xapps;
        private readonly AppConfigTweaker ciuService;
        private readonly AppConfigTweaker serviceManager;

        public string SystemModel { get; set; }

        public M9353XConfigurator(List<Discovery.Module> modules, HeadConfigurator.UCiuHeadConfigurator uciuConfig, M9353XListGenerator list, SwitchConfigurator sw, XappsConfigurator xapps, AppConfigTweaker serviceManager, AppConfigTweaker ciuService)
        {
            this.modules = modules;
            this.uciuConfig = uciuConfig;
            this.list = list;
            this.sw = sw;
            this.xapps = xapps;
            this.ciuService = ciuService;
            this.serviceManager = serviceManager;
        }

        public void Configure(UserHardwareInfo hardwareInfo)
        {
            sw.Config(modules, hardwareInfo);
            // GenerateHeadControllerList is an iterator, so its layout checks and their exceptions
            // happen only when uciuConfig.Config enumerates the sequence. By then sw.Config has
            // already run.
            uciuConfig.Config(list.GenerateHeadControllerList(modules));
            xapps.Config();
            serviceManager.Config();
            ciuService.Config();
        }
    }
}

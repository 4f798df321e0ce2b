using Sellelor.Discovery;
using System.Collections.Generic;

namespace Sellelor.Interfaces
{
    public interface ISwitchConfigurator
    {
        /// <summary>
        /// Sets up the switch from the discovered modules and user hardware.
        /// </summary>
        void Config(List<Module> modules, UserHardwareInfo hardwareInfo);
    }
}

/*
 * Base for system configurators: it holds the chosen system model string, and subclasses record it
 * under the local machine registry as their last configuration step.
 */
using Sellelor.Interfaces;
using Microsoft.Win32;

namespace Sellelor
{
    public abstract class BaseSystemConfigurator : IConfigurator
    {
        public string SystemModel { get; set; }

        /// <summary>
        /// Writes the S91xx model to the registry.
        /// </summary>
        protected void Configure()
        {
            // OpenSubKey returns null for a missing key, so each level is created when absent. If
            // a key still comes back null, the ?. chain skips the write without an error.
            using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE", true))
            using (var keysightKey = key?.OpenSubKey("Keysight", true) ?? key?.CreateSubKey("Keysight"))
            using (var modelKey = keysightKey?.OpenSubKey("S910x", true) ?? keysightKey?.CreateSubKey("S910x"))
            {
                modelKey?.SetValue("Model", SystemModel, RegistryValueKind.String);
            }
        }
    }
}

/*
 * Overwrites one appSettings entry in a .NET configuration file: the constructor stores the file
 * path, key and new value, and Config opens that exact file as a mapped exe configuration, sets
 * the value and saves it back.
 */
using System.Configuration;
using NLog;

namespace Sellelor
{
    public class AppConfigTweaker
    {
        private readonly string path;

        private readonly string setting;

        private readonly string value;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public AppConfigTweaker(string path, string setting, string value)
        {
            this.path = path;
            this.setting = setting;
            this.value = value;
        }

        public void Config()
        {
            Logger.Info($"Changing setting '{setting}' to value '{value}' in config file at path {path}");

            var configFileMap = new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            };

            var config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap,
                ConfigurationUserLevel.None);

            // The key must already be present under appSettings, because the indexer returns null
            // for a missing key, so this line throws instead of adding the key.
            config.AppSettings.Settings[setting].Value = value;

            config.Save();
        }
    }
}

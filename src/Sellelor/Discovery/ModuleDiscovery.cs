using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using NLog;

namespace Sellelor.Discovery
{
    /// <summary>
    /// Returns the module list, either from the cached XML file or from a fresh VISA search that
    /// then rewrites the cache.
    /// </summary>
    public class ModuleDiscovery
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared by every user on the machine under CommonApplicationData.
        /// </summary>
        private readonly string serializePath =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
            + "\\Keysight\\S9100A\\DeviceDiscovery.xml";

        /// <summary>
        /// Maps "VID:PID" upper-case hex keys to model names; the key format must match what
        /// DeviceFinder builds.
        /// </summary>
        private readonly Dictionary<string, string> map = new Dictionary<string, string>
        {
            { "15BC:133B", "M9410A" },
            { "15BC:133C", "M9411A" },
            { "15BC:123F", "M9155C" },
            { "15BC:1239", "M9300A" },
            { "15BC:124C", "M9120A" },
            { "15BC:1266", "M9182A" },
            { "15BC:1255", "M9187A" },
            { "15BC:1246", "M9147A" },
            { "15BC:1240", "M9156C" },
            { "15BC:1241", "M9157C" },
            { "15BC:1315", "M9347A" },
            { "15BC:135A", "M9353A" },
            { "15BC:1361", "M9353B" },
            { "15BC:135E", "M9355A" }
        };

        /// <summary>
        /// Without force, any existing cache file is used as is, even if the hardware has changed.
        /// </summary>
        public List<Module> Refresh(bool forceDeviceDiscovery)
        {
            if (!forceDeviceDiscovery && File.Exists(serializePath))
            {
                Logger.Info("Using existing module information. Use the Refresh Modules menu item to force device discovery.");
                return Deserialize();
            }
            Logger.Info("Refreshing modules.");
            // A failed search yields null: an empty list is returned and the cache is left as it
            // was.
            List<Module> result = GetBaseModules();
            if (result == null)
            {
                return new List<Module>();
            }
            Serialize(result);
            return result;
        }

        private void Serialize(List<Module> result)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(serializePath));
            using (StreamWriter serializeWriter = new StreamWriter(serializePath))
            {
                XmlSerializer serializer =
                    new XmlSerializer(typeof(List<Module>));
                serializer.Serialize(serializeWriter, result);
                serializeWriter.Flush();
            }
        }

        private List<Module> Deserialize()
        {
            Logger.Info("Attempting to deserialize module data.");
            using (FileStream reader = File.OpenRead(serializePath))
            using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                XmlSerializer serializer =
                    new XmlSerializer(typeof(List<Module>));
                // Yields null if the root does not deserialize as List<Module>.
                return serializer.Deserialize(xmlReader) as List<Module>;

            }
        }

        private List<Module> GetBaseModules()
        {
            Logger.Info("Performing PXI device discovery.");
            List<Module> result;
            // Fixed to the 64-bit VISA library.
            DeviceFinder deviceFinder = new DeviceFinder(map, "visa64.dll");
            try
            {
                // An empty list accepts every model found.
                result = deviceFinder.Find(new List<string>());
                Logger.Info("Device discovery completed.");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
            foreach (var module in result)
            {
                Logger.Debug("Module Found. Slot: {0}, Model: {1}, Resource Name: {2}", module.SlotNo, module.Model, module.ResourceName);
            }
            return result;
        }


    }
}

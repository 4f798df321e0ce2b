/*
 * Shared base for switch configurators. It keeps the output folder and file name, and gives
 * subclasses SerializeDocument, which replaces a switching XML file with a serialized
 * S9100A_Switching document, or only removes the file when there is nothing to write.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Sellelor.Discovery;
using Sellelor.Interfaces;
using NLog;

namespace Sellelor
{
    public abstract class BaseSwitchConfigurator : ISwitchConfigurator
    {
        /// <summary>
        /// Written as the urn of the assembly reference in the documents that
        /// Fr1Fr2SwitchConfigurator builds.
        /// </summary>
        protected const string urn = "Keysight.IINA.Switch.SwitchDriver,Keysight.IINA.mmWave.PxiSwitch";

        protected BaseSwitchConfigurator(string basePath, string fileName)
        {
            FileBasePath = basePath;
            FileName = fileName;
        }

        public string FileBasePath { get; }

        public string FileName { get; }

        protected static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public abstract void Config(List<Module> modules, UserHardwareInfo hardwareInfo);

        /// <summary>
        /// The steps run in a fixed order: delete the old file, create its folder, then write. A
        /// null config stops after the delete, so the file ends up absent rather than stale.
        /// </summary>
        protected static void SerializeDocument(S9100A_Switching config, string path)
        {
            try
            {
                // Only a missing folder is swallowed; a locked file throws here.
                File.Delete(path);
            }
            catch (DirectoryNotFoundException)
            {
                // no-op (don't care that the file was deleted).
            }

            try
            {
                // CreateDirectory does nothing when the folder already exists. Any other failure
                // is ignored here and shows up when the StreamWriter opens the path.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
                // no-op (don't care that the files existed).
            }

            if (config == null)
            {
                return;
            }

            using (var writer = new StreamWriter(path, false))
            {
                var x = new XmlSerializer(typeof(S9100A_Switching));
                x.Serialize(writer, config);
            }
        }

        protected enum SwitchedDeviceType
        {
            DutIf,

            Head
        }

        protected class SwitchedDevice
        {
            public SwitchedDeviceType Type { get; set; }

            public string Address { get; set; }

            public string Model { get; set; }
        }
        
    }
}

/*
 * Chooses a system configuration from the discovered modules and assembles the matching
 * configurator. Create first calls ValidateModules, which reads the VXT slot numbers, rejects an
 * empty or unsupported slot layout with an exception, and sorts the module set into one
 * ConfigType; AreInSupportedSlots and GetSectionFromSlot perform the slot check. Create then
 * builds new head, switch, xapps and service-config helpers with fixed file paths, plus network,
 * DHCP and firewall helpers for one type. It hands them to an E7770AConfigurator or a
 * UCiuConfigurator with SystemModel set. Nothing is kept between calls, and the exception types at
 * the end carry the validation failures.
 */
using System.Collections.Generic;
using System.IO;
using Sellelor.Discovery;
using Sellelor.Interfaces;
using System;
using System.Linq;
using NLog;

namespace Sellelor
{
    public static class ConfiguratorFactory
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// These are the four system types that ValidateModules can return, and Create has one case
        /// for each.
        /// </summary>
        public enum ConfigType
        {
            S9100A,

            S9101A,

            S9108A,

            E6681A
        }

        /// <summary>
        /// Validation exceptions propagate before any helper is constructed, so a rejected module
        /// list produces no configurator at all.
        /// </summary>
        public static IConfigurator Create(List<Module> modules)
        {
            var configType = ValidateModules(modules);

            Logger.Info($"Configuration type determined as {configType}.");

            switch (configType)
            {
                case ConfigType.S9100A:
                    var net = new NetworkConfigurator();
                    // Path.GetPathRoot(Environment.SystemDirectory) gives the root of the system
                    // drive, for example C:\ when the system folder is C:\Windows. This file
                    // therefore sits in ProgramData on that drive.
                    var heads = new
                        HeadConfigurator.E7770HeadConfigurator(
                            Path.Combine(
                                Path.GetPathRoot(Environment.SystemDirectory),
                                "ProgramData",
                                "Keysight",
                                "S9100A",
                                "Configuration.xml"));
                    var dhcp = new TftpdConfigurator();
                    // The base folder and the file name are passed separately, which lets a switch
                    // configurator place the file in subfolders of the base, as
                    // Fr1Fr2SwitchConfigurator does.
                    var switches =
                        new SwitchConfigurator(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                "Keysight",
                                "S9100A"),
                            "SwitchConfiguration.xml");
                    var firewall = new WindowsFirewallConfigurator();
                    var xapps =
                        new XappsConfigurator(
                            Path.Combine(
                                Path.GetPathRoot(Environment.SystemDirectory),
                                "ProgramData",
                                "Keysight",
                                "X-Series Instrument",
                                "M941xAModules.config"));
                    // The service manager config sits under the system drive root rather than
                    // Program Files. Here its CiuType is set to E7770, while the three uCIU cases
                    // set the same key to uCIU.
                    var mgrCfg =
                        new AppConfigTweaker(
                            Path.Combine(
                                Path.GetPathRoot(Environment.SystemDirectory),
                                "Keysight",
                                "S9100A",
                                "ServiceManager",
                                "Keysight.IINA.ServiceManager.exe.config"),
                            "CiuType",
                            "E7770");
                    // The CIU service config gets a different Pluggable type name here than in the
                    // three uCIU cases, which all share one value.
                    var svcCfg =
                        new AppConfigTweaker(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                                "Keysight",
                                "S9100A",
                                "Server",
                                "Keysight.IINA.CiuService.exe.config"),
                            "Pluggable",
                            "Keysight.IINA.mmWave.CiuHeadWrapper,Keysight.IINA.CiuHeadPimWrapper");
                    // Only this type configures a static IP, DHCP and the firewall. SystemModel is
                    // stored for the registry write at the end of Configure.
                    return new E7770AConfigurator(
                        modules,
                        net,
                        switches,
                        heads,
                        dhcp,
                        firewall,
                        xapps,
                        mgrCfg,
                        svcCfg)
                    {
                        SystemModel = "S9100A",
                    };

                // This type uses the uCIU head config file and a plain SwitchConfigurator that
                // writes to the same switch folder as the first case.
                case ConfigType.S9101A:
                    var uciuHeads =
                        new HeadConfigurator.UCiuHeadConfigurator(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                "Keysight",
                                "S9100A",
                                "Ciu-Configuration.xml"));
                    var uciuSwitches =
                        new SwitchConfigurator(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                "Keysight",
                                "S9100A"),
                            "SwitchConfiguration.xml");
                    var uciuXapps =
                        new XappsConfigurator(
                            Path.Combine(
                                Path.GetPathRoot(Environment.SystemDirectory),
                                "ProgramData",
                                "Keysight",
                                "X-Series Instrument",
                                "M941xAModules.config"));
                    var uciuList = new UCiuListGenerator(1);
                    var uciuMgrCfg =
                        new AppConfigTweaker(
                            Path.Combine(
                                Path.GetPathRoot(Environment.SystemDirectory),
                                "Keysight",
                                "S9100A",
                                "ServiceManager",
                                "Keysight.IINA.ServiceManager.exe.config"),
                            "CiuType",
                            "uCIU");
                    var uciuSvcCfg =
                        new AppConfigTweaker(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                                "Keysight",
                                "S9100A",
                                "Server",
                                "Keysight.IINA.CiuService.exe.config"),
                            "Pluggable",
                            "Keysight.IINA.mmWave.MicroCiuHeadWrapper,Keysight.IINA.mmWave.uCIUController");

                    // UCiuConfigurator.Configure applies the two AppConfigTweakers in array order,
                    // service manager first.
                    return new UCiuConfigurator(modules,
                        uciuHeads,
                        uciuList,
                        uciuSwitches,
                        uciuXapps,
                        new[]
                        {
                            uciuMgrCfg,
                            uciuSvcCfg
                        })
                    {
                        SystemModel = "S9101A",
                    };

                // This type passes null as the switch configurator below. ValidateModules picks it
                // only when no switch modules are present, and UCiuConfigurator skips a null
                // switch step.
                case ConfigType.E6681A:
                    var uciuHeadsE6681A =
                        new HeadConfigurator.UCiuHeadConfigurator(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                "Keysight",
                                "S9100A",
                                "Ciu-Configuration.xml"));
                    var uciuXappsE6681A =
                        new XappsConfigurator(
                            Path.Combine(
                                Path.GetPathRoot(Environment.SystemDirectory),
                                "ProgramData",
                                "Keysight",
                                "X-Series Instrument",
                                "M941xAModules.config"));
                    var uciuListE6681A = new UCiuListGenerator(1);
                    var uciuMgrCfgE6681A =
                        new AppConfigTweaker(
                            Path.Combine(
                                Path.GetPathRoot(Environment.SystemDirectory),
                                "Keysight",
                                "S9100A",
                                "ServiceManager",
                                "Keysight.IINA.ServiceManager.exe.config"),
                            "CiuType",
                            "uCIU");
                    var uciuSvcCfgE6681A =
                        new AppConfigTweaker(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                                "Keysight",
                                "S9100A",
                                "Server",
                                "Keysight.IINA.CiuService.exe.config"),
                            "Pluggable",
                            "Keysight.IINA.mmWave.MicroCiuHeadWrapper,Keysight.IINA.mmWave.uCIUController");
                    return new UCiuConfigurator(modules,
                        uciuHeadsE6681A,
                        uciuListE6681A,
                        null,
                        uciuXappsE6681A,
                        new[]
                        {
                            uciuMgrCfgE6681A,
                            uciuSvcCfgE6681A
                        })
                    {
                        SystemModel = "E6681A",
                    };

                case ConfigType.S9108A:
                    var uciuHeadsS9108A =
                        new HeadConfigurator.UCiuHeadConfigurator(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                "Keysight",
                                "S9100A",
                                "Ciu-Configuration.xml"));
                    // This type uses Fr1Fr2SwitchConfigurator, which writes its two documents into
                    // TRX1 and TRX1Aux subfolders of this base path.
                    var uciuSwitchesS9108A =
                        new Fr1Fr2SwitchConfigurator(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                "Keysight",
                                "S9100A"),
                            "SwitchConfiguration.xml");
                    var uciuXappsS9108A =
                        new XappsConfigurator(
                            Path.Combine(
                                Path.GetPathRoot(Environment.SystemDirectory),
                                "ProgramData",
                                "Keysight",
                                "X-Series Instrument",
                                "M941xAModules.config"));
                    var uciuListS9108A = new UCiuListGenerator(1);
                    var uciuMgrCfgS9108A =
                        new AppConfigTweaker(
                            Path.Combine(
                                Path.GetPathRoot(Environment.SystemDirectory),
                                "Keysight",
                                "S9100A",
                                "ServiceManager",
                                "Keysight.IINA.ServiceManager.exe.config"),
                            "CiuType",
                            "uCIU");
                    var uciuSvcCfgS9108A =
                        new AppConfigTweaker(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                                "Keysight",
                                "S9100A",
                                "Server",
                                "Keysight.IINA.CiuService.exe.config"),
                            "Pluggable",
                            "Keysight.IINA.mmWave.MicroCiuHeadWrapper,Keysight.IINA.mmWave.uCIUController");


                    return new UCiuConfigurator(modules, uciuHeadsS9108A, uciuListS9108A, uciuSwitchesS9108A,
                        uciuXappsS9108A, new[]
                        {
                            uciuMgrCfgS9108A,
                            uciuSvcCfgS9108A
                        })
                    {
                        SystemModel = "S9108A",
                    };

                // ValidateModules returns only the four values handled above, so this line is
                // reached only if ConfigType gains a value without a matching case.
                default:
                    throw new ArgumentException("Unsupported configuration type.", nameof(configType));
            }
        }

        /// <summary>
        /// Classifies the modules after the VXT slot check, and the order of the tests decides
        /// ties. S9108A is tested first, then E6681A, and last the uCIU test separates S9100A from
        /// S9101A. For example, two IsVxt25 modules, no switches and one uCIU module give E6681A,
        /// not S9101A, because the earlier test wins.
        /// </summary>
        private static ConfigType ValidateModules(List<Module> modules)
        {
            var vxtMods = modules.Where(x => x.IsVxt());

            var slots = new List<int>();
            foreach (var vxtMod in vxtMods)
            {
                // A VXT whose SlotNo is not an integer is logged and left out of the slot check.
                // It still counts as a VXT in the type tests further down.
                if (int.TryParse(vxtMod.SlotNo, out int i))
                {
                    slots.Add(i);
                }
                else
                {
                    Logger.Error("Could not parse VXT slot number from Device Discovery information.");
                }
            }

            // Only parsed slots count here, so this throws when every VXT slot failed to parse,
            // even though VXT modules were found.
            if (slots.Count == 0)
            {
                throw new VxtNotFoundException("Generated list of VXT slot numbers is empty.");
            }

            Logger.Debug($"VXTs detected in the following slots: {string.Join(", ", slots)}");

            // The slot rules run before classification, so a bad layout fails whichever type the
            // modules would otherwise match.
            if (!AreInSupportedSlots(slots))
            {
                throw new VxtSlotConfigurationException();
            }

            // Assumes only one switch type (6 port for S9108A).
            if (modules.Count(x => x.IsVxt()) == 2 && modules.Count(x => x.IsSwitch()) == 4 &&
                modules.Count(x => x.IsSixPortSwitch()) == 1)
            {
                return ConfigType.S9108A;
            }

            // E6681A needs more than one IsVxt25 module and no switch of any model. Because it is
            // tested before the uCIU check, uCIU modules do not change the result.
            if (modules.Count(x => x.IsVxt25()) > 1 && modules.Count(x => x.IsSwitch()) == 0)
            {
                return ConfigType.E6681A;
            }

            // Only S9100A and S9101A remain at this point, and a single uCIU module is enough to
            // select S9101A.
            if (!modules.Any(x => x.IsUciu()))
            {
                return ConfigType.S9100A;
            }

            return ConfigType.S9101A;
        }

        /// <summary>
        /// Returns true when every slot falls in one of the fixed sections and no two slots share a
        /// section. For example, slots 3 and 6 map to (3,5) and (6,9), giving true; slots 4 and 5
        /// both map to (3,5), giving false; slot 10 lies in no section, giving false. An empty
        /// sequence gives true.
        /// </summary>
        public static bool AreInSupportedSlots(IEnumerable<int> slots)
        {
            // Supported slot sections
            var sections = new[]
            {
                (3, 5),
                (6, 9),
                (11, 14),
                (15, 18),
            };

            var coveredSections = new HashSet<(int lo, int hi)>();

            foreach (var slot in slots)
            {
                try
                {
                    var section = GetSectionFromSlot(sections, slot);

                    if (coveredSections.Contains(section))
                    {
                        return false;
                    }

                    coveredSections.Add(section);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // A slot outside every section arrives as an exception from GetSectionFromSlot
                    // and is turned into a plain false here.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Searches the sections in order and returns the first one whose inclusive range holds the
        /// slot; for example, slot 9 returns (6,9). If nothing matches, it throws
        /// ArgumentOutOfRangeException carrying the slot value, which AreInSupportedSlots catches.
        /// </summary>
        private static (int lo, int hi) GetSectionFromSlot((int lo, int hi)[] sections, int slot)
        {
            foreach (var s in sections)
            {
                if (slot >= s.lo && slot <= s.hi)
                {
                    return s;
                }
            }

            throw new ArgumentOutOfRangeException(nameof(slot), slot, "VXT slot not valid");
        }
    }

    /// <summary>
    /// Thrown by ValidateModules, with no message, when a VXT slot lies outside the supported
    /// sections or when two VXTs share a section.
    /// </summary>
    [Serializable]
    public class VxtSlotConfigurationException : Exception
    {
        public VxtSlotConfigurationException()
        {
        }

        public VxtSlotConfigurationException(string message) : base(message)
        {
        }

        public VxtSlotConfigurationException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// This constructor follows the serialization pattern of [Serializable] exceptions, so an
        /// instance can be rebuilt from SerializationInfo.
        /// </summary>
        protected VxtSlotConfigurationException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown by ValidateModules when no VXT has a slot number that parses as an integer.
    /// </summary>
    [Serializable]
    public class VxtNotFoundException : Exception
    {
        public VxtNotFoundException()
        {
        }

        public VxtNotFoundException(string message) : base(message)
        {
        }

        public VxtNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        protected VxtNotFoundException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown by Fr1Fr2SwitchConfigurator when fewer or more than 4 switches follow the first VXT
    /// in the module list.
    /// </summary>
    [Serializable]
    public class ModuleConfigurationException : Exception
    {
        public ModuleConfigurationException()
        {
        }

        public ModuleConfigurationException(string message) : base(message)
        {
        }

        public ModuleConfigurationException(string message, Exception inner) : base(message, inner)
        {
        }

        protected ModuleConfigurationException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}

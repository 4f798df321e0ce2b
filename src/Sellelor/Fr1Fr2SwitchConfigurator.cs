/*
 * Writes the two switching documents for the S9108A layout. Config trims the module list so it
 * starts at the first VXT and stores it in mModules. It then serializes an RF/mmWave document for
 * the first switch into TRX1, and an FR1 bypass document for the remaining switches into TRX1Aux,
 * both under FileBasePath with the same file name. HandleFr1Switches reads mModules, so Config
 * must set it first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sellelor.Discovery;

namespace Sellelor
{
    public sealed class Fr1Fr2SwitchConfigurator : BaseSwitchConfigurator
    {
        private List<Module> mModules;

        public Fr1Fr2SwitchConfigurator(string basePath, string fileName) : base(basePath, fileName)
        {
        }

        public override void Config(List<Module> modules, UserHardwareInfo hardwareInfo)
        {
            // SkipWhile drops every module before the first VXT, so the order of the list matters.
            // With no VXT the list is empty, and First below throws InvalidOperationException.
            mModules = modules.SkipWhile(x => !x.IsVxt()).ToList();
            Logger.Debug("S9108A Switch Configuration Started.");
            // This first switch is also fr1Switches[0] in HandleFr1Switches, which leaves it out
            // of the FR1 document.
            var switchModule = mModules.First(x => x.IsSwitch());

            SerializeDocument(HandleRfMmWaveSwitch(switchModule), Path.Combine(FileBasePath, "TRX1", FileName));

            // This runs after the TRX1 file has been written, so a wrong switch count throws while
            // TRX1 already holds the new document.
            SerializeDocument(HandleFr1Switches(), Path.Combine(FileBasePath, "TRX1Aux", FileName));
        }

        /// <summary>
        /// Builds a fixed port map for the given switch. Client port 9 goes into TxPorts and client
        /// port 8 into RxPorts, each on channel 2 of its own switch; client ports 0 and 1 go to the
        /// MW IO head paths on channel 1 in both lists.
        /// </summary>
        private S9100A_Switching HandleRfMmWaveSwitch(Module switchModule)
        {
            var tx = new Port
            {
                ClientPort = PortClientPort.Item9,
                SwitchIn = "COM2",
                SwitchOut = "C1-SW2-CH2",
            };

            var rx = new Port
            {
                ClientPort = PortClientPort.Item8,
                SwitchIn = "COM1",
                SwitchOut = "C1-SW1-CH2",
            };

            var txPorts = new List<Port> { tx };

            var rxPorts = new List<Port> { rx };

            var ports = new[]
            {
                PortClientPort.Item0,
                PortClientPort.Item1,
                PortClientPort.Item2,
                PortClientPort.Item3
            };

            // The bound of 1 gives a single pass with i = 0: ports[0] and ports[1] get head paths
            // MW IO 1 and MW IO 2 and both use CH1. The loop therefore adds two tx ports and two
            // rx ports.
            for (var i = 0; i < 1; i++)
            {
                txPorts.AddRange(new List<Port>
                {
                    new Port { ClientPort = ports[2 * i], HeadPath = $"MW IO {2 * (i) + 1}", SwitchIn = "COM2", SwitchOut = $"C1-SW2-CH{i + 1}"},
                    new Port { ClientPort = ports[(2 * i) + 1], HeadPath = $"MW IO {2 * (i) + 2}", SwitchIn = "COM2", SwitchOut = $"C1-SW2-CH{i + 1}",},
                });

                rxPorts.AddRange(new List<Port>
                {
                    new Port { ClientPort = ports[2 * i], HeadPath = $"MW IO {2 * (i) + 1}", SwitchIn = "COM1", SwitchOut = $"C1-SW1-CH{i + 1}"},
                    new Port { ClientPort = ports[(2 * i) + 1], HeadPath = $"MW IO {2 * (i) + 2}", SwitchIn = "COM1", SwitchOut = $"C1-SW1-CH{i + 1}",},
                });
            }

            return new S9100A_Switching
            {
                AssemblyRef = new S9100A_SwitchingAssemblyRef
                {
                    resource = switchModule.ResourceName,
                    urn = urn
                },
                TxPorts = txPorts.ToArray(),
                RxPorts = rxPorts.ToArray()
            };
        }

        /// <summary>
        /// Requires exactly 4 switches after the first VXT and throws ModuleConfigurationException
        /// otherwise. Each client port from 14 to 21 is listed twice, once with NORMAL and once
        /// with BYPASS input to the same output, giving 16 tx ports and no rx ports.
        /// </summary>
        private S9100A_Switching HandleFr1Switches()
        {
            var fr1Switches = mModules.Where(x => x.IsSwitch()).ToArray();
            if (fr1Switches.Length != 4)
            {
                throw new ModuleConfigurationException("The S9108A configuration requires 4 switches.");
            }

            var txPorts = new List<Port>
            {
                new Port { ClientPort = PortClientPort.Item14, SwitchIn = "NORMAL", SwitchOut = "C2-SW1-CH1" },
                new Port { ClientPort = PortClientPort.Item15, SwitchIn = "NORMAL", SwitchOut = "C2-SW1-CH2" },
                new Port { ClientPort = PortClientPort.Item16, SwitchIn = "NORMAL", SwitchOut = "C2-SW1-CH3" },
                new Port { ClientPort = PortClientPort.Item17, SwitchIn = "NORMAL", SwitchOut = "C2-SW1-CH4" },
                new Port { ClientPort = PortClientPort.Item18, SwitchIn = "NORMAL", SwitchOut = "C2-SW1-CH5" },
                new Port { ClientPort = PortClientPort.Item19, SwitchIn = "NORMAL", SwitchOut = "C2-SW1-CH6" },
                new Port { ClientPort = PortClientPort.Item20, SwitchIn = "NORMAL", SwitchOut = "C1-SW2-CH2" },
                new Port { ClientPort = PortClientPort.Item21, SwitchIn = "NORMAL", SwitchOut = "C1-SW2-CH4" },

                new Port { ClientPort = PortClientPort.Item14, SwitchIn = "BYPASS", SwitchOut = "C2-SW1-CH1" },
                new Port { ClientPort = PortClientPort.Item15, SwitchIn = "BYPASS", SwitchOut = "C2-SW1-CH2" },
                new Port { ClientPort = PortClientPort.Item16, SwitchIn = "BYPASS", SwitchOut = "C2-SW1-CH3" },
                new Port { ClientPort = PortClientPort.Item17, SwitchIn = "BYPASS", SwitchOut = "C2-SW1-CH4" },
                new Port { ClientPort = PortClientPort.Item18, SwitchIn = "BYPASS", SwitchOut = "C2-SW1-CH5" },
                new Port { ClientPort = PortClientPort.Item19, SwitchIn = "BYPASS", SwitchOut = "C2-SW1-CH6" },
                new Port { ClientPort = PortClientPort.Item20, SwitchIn = "BYPASS", SwitchOut = "C1-SW2-CH2" },
                new Port { ClientPort = PortClientPort.Item21, SwitchIn = "BYPASS", SwitchOut = "C1-SW2-CH4" },
            };

            // The resource list takes the switches in positions 2, 3 and then 1 of module order,
            // since position 0 was already written to TRX1. For example, switches named A, B, C
            // and D give C,D,B.
            var addresses = fr1Switches[2].ResourceName + "," +
                            fr1Switches[3].ResourceName + "," +
                            fr1Switches[1].ResourceName;

            return new S9100A_Switching
            {
                AssemblyRef = new S9100A_SwitchingAssemblyRef
                {
                    resource = addresses,
                    urn = urn,
                    systemtype = "FR1EightPortBypass"
                },
                TxPorts = txPorts.ToArray()
            };
        }
    }
}

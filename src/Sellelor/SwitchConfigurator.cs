/*
 * Builds one switching configuration per group of modules and writes each to its own numbered
 * folder. Config rejects unsupported mixes, drops modules before the first IsVxt module, splits
 * the rest into groups and passes every group to HandleChunk in order. HandleChunk validates the
 * group and gives its switches a DUT IF or head role, using up the counts in the shared
 * UserHardwareInfo. GenerateSwitchConfig then turns those roles into tx and rx port lists and a
 * resource string. Because the counts carry over from one group to the next, earlier groups claim
 * roles first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Sellelor.Discovery;

namespace Sellelor
{
    public sealed class SwitchConfigurator : BaseSwitchConfigurator
    {
        public SwitchConfigurator(string configFileBasePath, string configFileName) : base(configFileBasePath, configFileName)
        { }

        /// <summary>
        /// The special-cased model string is rejected when more than one IsVxt module exists
        /// anywhere in the list, and this check runs before any module is dropped.
        /// </summary>
        public override void Config(List<Module> modules, UserHardwareInfo hardware)
        {
            Logger.Debug("Switch Configuration Started.");
            
            if (modules.Any(x => x.Model == "M9156C"))
            {
                if (modules.Count(x => x.IsVxt()) > 1)
                {
                    throw new ModuleConfigurationException("M9156C not supported in multiple VXT configurations");
                }
            }
            
            // Switch is only supported on a VXT2 system.So discard all modules before the first VXT2.
            modules = modules.SkipWhile(x => !x.IsVxt()).ToList();

            // Each VXT slot is the same module. So get a section of modules starting with a VXT and ending with a non-VXT.
            List<List<Module>> chunks = modules.SplitIntoSections(x => x.IsVxt()).ToList();
            
            Logger.Debug($"Found {chunks.Count} 'chunks' to process.");
            // This is the same object as hardware, not a copy, since UserHardwareInfo is a class;
            // HandleChunk decrements its counts, so the caller's object changes and later chunks
            // see only what earlier chunks left. Example: NumDutIfs 1, NumHeads 3 and two chunks
            // with two switches each give DUT IF plus head, then head plus head.
            var updatedHardware = hardware;

            for (var index = 0; index < chunks.Count; index++)
            {
                Logger.Debug($"Processing chunk #{index + 1}");
                (S9100A_Switching config, UserHardwareInfo newHardware) = HandleChunk(chunks[index], updatedHardware);
                updatedHardware = newHardware;
                // Chunk n is written to folder TRXn under FileBasePath, so the third chunk goes to
                // TRX3; chunks without switches pass a null config.
                SerializeDocument(config, Path.Combine(FileBasePath, $"TRX{index + 1}", FileName));
            }
        }

        /// <summary>
        /// With two devices per channel card a chunk may hold at most one switch, otherwise at most
        /// two. The special-cased model may not appear while any DUT IF count remains, and that
        /// count is what is left after earlier chunks.
        /// </summary>
        private static void ValidateChunk(List<Module> chunk, int numDutIfs, int numDevicesPerChannelCard)
        {
            var numSwitches = chunk.Count(x => x.IsSwitch());
            if (numDevicesPerChannelCard == 2 && numSwitches > 1)
            {
                Logger.Debug($"Found 2 switches associated with 1 VXT module in MIMO configuration. {GetSwitchDebugString(chunk)}");
                throw new ModuleConfigurationException("2 Switches cannot be associated with a single TRX module in a MIMO configuration");
            }
            if (numSwitches > 2)
            {
                var switchDebugString = GetSwitchDebugString(chunk);
                Logger.Debug($"Found more than 2 switches associated with 1 VXT module. {switchDebugString}");
                throw new ModuleConfigurationException("Each VXT2 only supports up to 2 switches");
            }

            if (chunk.Any(x => x.Model == "M9156C") && numDutIfs>0)
            {
                throw new ModuleConfigurationException("M9156C not supported for DUT IF configurations");
            }
        }

        /// <summary>
        /// Lists the model and slot of every switch in the chunk, for the debug log only.
        /// </summary>
        private static StringBuilder GetSwitchDebugString(List<Module> chunk)
        {
            var switchDebugString = new StringBuilder();
            foreach (var switchModule in chunk.Where(x => x.IsSwitch()))
            {
                switchDebugString.Append("Model: " + switchModule.Model + ", Slot: " + switchModule.SlotNo + ". ");
            }
            return switchDebugString;
        }
        
        /// <summary>
        /// Returns this chunk's config together with the same hardware object after its counts were
        /// used. A chunk without switches returns null and leaves the counts unchanged.
        /// </summary>
        private (S9100A_Switching, UserHardwareInfo) HandleChunk(List<Module> chunk, UserHardwareInfo hardware)
        {
            ValidateChunk(chunk, hardware.NumDutIfs, hardware.NumDevicesPerChannelCard);
            if (!chunk.Any(x => x.IsSwitch()))
            {
                return (null, hardware);
            }

            var switchedDevices = new List<SwitchedDevice>();
            var switches = chunk.Where(x => x.IsSwitch()).ToArray();
            // A DUT IF always takes switches[0], so it is at index 0 of the device list, which
            // GenerateSwitchConfig relies on when it shifts head indices.
            if (hardware.NumDutIfs > 0) // Only use DUT IF for the first switch
            {
                switchedDevices.Add(new SwitchedDevice
                {
                    Model = switches[0].Model,
                    Address = switches[0].ResourceName,
                    Type = SwitchedDeviceType.DutIf
                });
                hardware.NumDutIfs--;
                // The second switch becomes a head only if the chunk has two switches and a head
                // count remains; otherwise it is left out of the device list.
                if (switches.Length == 2 && hardware.NumHeads > 0)
                {
                    switchedDevices.Add(new SwitchedDevice
                    {
                        Model = switches[1].Model,
                        Address = switches[1].ResourceName,
                        Type = SwitchedDeviceType.Head
                    });
                    hardware.NumHeads--;
                }
            }
            else if (hardware.NumHeads > 0) // Only using heads
            {
                // Without DUT IFs the first switch is a head, and the second one is a head too if
                // more heads remain.
                switchedDevices.Add(new SwitchedDevice
                {
                    Model = switches[0].Model,
                    Address = switches[0].ResourceName,
                    Type = SwitchedDeviceType.Head
                });
                hardware.NumHeads--;
                if (switches.Length == 2 && hardware.NumHeads > 0)
                {
                    switchedDevices.Add(new SwitchedDevice
                    {
                        Model = switches[1].Model,
                        Address = switches[1].ResourceName,
                        Type = SwitchedDeviceType.Head
                    });
                    hardware.NumHeads--;
                }
            }
            return (GenerateSwitchConfig(switchedDevices), hardware);
        }

        /// <summary>
        /// Builds the tx and rx port lists from the device roles, starting from one fixed tx port
        /// and one fixed rx port on card 1, and joins at most two device addresses into the
        /// resource string.
        /// </summary>
        private S9100A_Switching GenerateSwitchConfig(List<SwitchedDevice> devices)
        {
            // First add the VXT read and write ports
            var txPort = new Port { ClientPort = PortClientPort.Item9, SwitchIn = "COM2", SwitchOut = "C1-SW2-CH2" };
            var rxPort = new Port { ClientPort = PortClientPort.Item8, SwitchIn = "COM1", SwitchOut = "C1-SW1-CH2" };
            var txPorts = new List<Port> { txPort };
            var rxPorts = new List<Port> { rxPort };
            
            // A DUT IF at index 0 takes no head channel, so head indices shift down by one when
            // one is present.
            var hasDutIf = devices.Any( x => x.Type == SwitchedDeviceType.DutIf);
            
            for(var i = 0; i < devices.Count; i++)
            {
                var device = devices[i];
                // For the special-cased model as a head, only a device at index 0 adds ports: two
                // head paths per direction, both on channel 4 of card 1. At any other index
                // nothing is added.
                if (device.Model == "M9156C" && device.Type == SwitchedDeviceType.Head)
                {
                    if (i == 0)
                    {
                        txPorts[0].SwitchIn = "COM2";
                        rxPorts[0].SwitchIn = "COM1";
                        txPorts.AddRange(new List<Port>
                        {
                            new Port
                            {
                                ClientPort = PortClientPort.Item0, HeadPath = "MW IO 1", SwitchIn = "COM2",
                                SwitchOut = "C1-SW2-CH4"
                            },
                            new Port
                            {
                                ClientPort = PortClientPort.Item1, HeadPath = "MW IO 2", SwitchIn = "COM2",
                                SwitchOut = "C1-SW2-CH4"
                            }
                        });
                        
                        rxPorts.AddRange(new List<Port>
                        {
                            new Port
                            {
                                ClientPort = PortClientPort.Item0, HeadPath = "MW IO 1", SwitchIn = "COM1",
                                SwitchOut = "C1-SW1-CH4"
                            },
                            new Port
                            {
                                ClientPort = PortClientPort.Item1, HeadPath = "MW IO 2", SwitchIn = "COM1",
                                SwitchOut = "C1-SW1-CH4"
                            }
                        });
                    }
                }
                else
                {
                    // Four client ports, two per head, so portIndex may only be 0 or 1, which
                    // matches HandleChunk's limit of two devices.
                    var txPortClientPortMapping = new[]
                    {
                        PortClientPort.Item0, PortClientPort.Item1, PortClientPort.Item2,
                        PortClientPort.Item3
                    };
                    if (device.Type == SwitchedDeviceType.Head)
                    {
                        // Example: devices [DUT IF, head] give the head portIndex 0, while [head,
                        // head] give 0 and 1. Index 1 maps to client ports Item2 and Item3, head
                        // paths MW IO 3 and 4, and channel 2.
                        var portIndex = hasDutIf ? i - 1 : i;
                        txPorts.AddRange(new List<Port>
                        {
                            new Port
                            {
                                // The card number in SwitchOut is the device count, e.g. C2 with
                                // two devices. Each head's two paths share one channel per
                                // direction.
                                ClientPort = txPortClientPortMapping[2 * portIndex],
                                HeadPath = $"MW IO {2 * portIndex + 1}", SwitchIn = "COM2",
                                SwitchOut = $"C{devices.Count}-SW2-CH{portIndex + 1}"
                            },
                            new Port
                            {
                                ClientPort = txPortClientPortMapping[2 * portIndex + 1],
                                HeadPath = $"MW IO {2 * portIndex + 2}", SwitchIn = "COM2",
                                SwitchOut = $"C{devices.Count}-SW2-CH{portIndex + 1}"
                            }
                        });

                        rxPorts.AddRange(new List<Port>
                        {
                            new Port
                            {
                                // Rx ports reuse the tx client-port mapping, so a head gets the
                                // same client ports in both directions and only the switch side
                                // differs.
                                ClientPort = txPortClientPortMapping[2 * portIndex],
                                HeadPath = $"MW IO {2 * portIndex + 1}", SwitchIn = "COM1",
                                SwitchOut = $"C{devices.Count}-SW1-CH{portIndex + 1}"
                            },
                            new Port
                            {
                                ClientPort = txPortClientPortMapping[2 * portIndex + 1],
                                HeadPath = $"MW IO {2 * portIndex + 2}", SwitchIn = "COM1",
                                SwitchOut = $"C{devices.Count}-SW1-CH{portIndex + 1}"
                            }
                        });
                    }
                    else
                    {
                        // A DUT IF adds one port per direction on channel 2 of the card numbered
                        // by the device count, using client port Item12 for tx and Item10 for rx.
                        txPorts.Add(new Port
                        {
                            ClientPort = PortClientPort.Item12, HeadPath = "DUT IF OUT 1", SwitchIn = "COM2",
                            SwitchOut = $"C{devices.Count}-SW2-CH2"
                        });
                        rxPorts.Add(new Port
                        {
                            ClientPort = PortClientPort.Item10, HeadPath = "DUT IF IN 1", SwitchIn = "COM1",
                            SwitchOut = $"C{devices.Count}-SW1-CH2"
                        });
                    }
                }
            }

            // One device gives its address alone; two give both addresses joined by a comma, first
            // device first.
            var resource = devices.Count == 1
                ? devices[0].Address
                : devices[0].Address + "," + devices[1].Address;

            return new S9100A_Switching
            {
                AssemblyRef = new S9100A_SwitchingAssemblyRef
                {
                    resource = resource,
                    urn = urn
                },
                TxPorts = txPorts.ToArray(),
                RxPorts = rxPorts.ToArray()
            };
        }
    }
}

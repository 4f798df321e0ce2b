using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using HeadConfigurator;
using Sellelor.Interfaces;
using Xunit;
using static Sellelor.Tests.TestSupport;

namespace Sellelor.Tests
{
    /// <summary>
    /// The E7770 model wired as ConfiguratorFactory wires it, with its paths in a temporary folder
    /// but for the DHCP server's ini, whose fixed path MONO_IOMAP turns into a C: folder below the
    /// working directory.
    /// </summary>
    public class E7770ConfiguratorTests
    {
        private readonly string folder = NewFolder();

        private readonly string ini = Path.Combine("C:", "E7770", "Platform", "Services", "tftpd32.ini");

        private readonly string xappsFile;

        public E7770ConfiguratorTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ini));
            // Placeholder values, with a second Mask line; the expected file after Configure shows
            // that only the first Mask is rewritten.
            File.WriteAllLines(ini, new[]
            {
                "[DHCP]", "IP_Pool=0.0.0.0", "PoolSize=0", "BootFile=boot.cfg", "DNS=0.0.0.0",
                "Mask=0.0.0.0", "Gateway=0.0.0.0", "DHCP LocalIP=0.0.0.0", "Mask=0.0.0.1"
            });
            xappsFile = WriteXapps(folder);
            ClearRegistryModel();
        }

        private E7770AConfigurator Wire()
        {
            // The two AppConfigTweakers each change one setting in an app config of their own.
            return new E7770AConfigurator(
                Modules("M9018B", "M9410A", "M9155C"),
                new NetworkConfigurator(),
                new SwitchConfigurator(folder, "SwitchConfiguration.xml"),
                new E7770HeadConfigurator(Path.Combine(folder, "Configuration.xml")),
                new TftpdConfigurator(),
                new WindowsFirewallConfigurator(),
                new XappsConfigurator(xappsFile),
                new AppConfigTweaker(WriteAppConfig(folder, "CiuType"), "CiuType", "E7770"),
                new AppConfigTweaker(WriteAppConfig(folder, "Pluggable"), "Pluggable", "Keysight.IINA.mmWave.CiuHeadWrapper,Keysight.IINA.CiuHeadPimWrapper"))
            {
                SystemModel = "S9100A"
            };
        }

        [Fact]
        public void ConfigureRunsTheStepsUpToTheFirewallWhichNeedsWindows()
        {
            var adapter = NetworkInterface.GetAllNetworkInterfaces().First();
            var network = new UserNetworkInfo
            {
                NetworkName = adapter.Name,
                NetworkAdapterAddress = "192.0.2.1",
                NetworkAdapterSubnet = "255.255.255.0",
                StartingCiuAddress = "192.0.2.2"
            };
            var console = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(console);
            try
            {
                // NumDutIfs is left unset, so it is 0, and it is written as "0" in the head XML.
                Assert.Throws<NotImplementedException>(() => Wire().Configure(network, new UserHardwareInfo { NumHeads = 1, NumDevicesPerChannelCard = 1 }));
            }
            finally
            {
                Console.SetOut(stdout);
            }

            Assert.Contains($"EnableStatic {adapter.Id}: IPAddress 192.0.2.1, SubnetMask 255.255.255.0", console.ToString());
            // IP_Pool takes the starting CIU address; DNS, Gateway and DHCP LocalIP take the
            // adapter address; the first Mask takes the subnet; and PoolSize becomes 1. BootFile
            // and the second Mask keep their values.
            Assert.Equal(new[]
            {
                "[DHCP]", "IP_Pool=192.0.2.2", "PoolSize=1", "BootFile=boot.cfg", "DNS=192.0.2.1",
                "Mask=255.255.255.0", "Gateway=192.0.2.1", "DHCP LocalIP=192.0.2.1", "Mask=0.0.0.1"
            }, File.ReadAllLines(ini));
            var heads = XDocument.Load(Path.Combine(folder, "Configuration.xml")).Root;
            Assert.Equal(new[] { "1", "0", "1" }, new[] { "NumHeads", "NumDutIfs", "NumDevicesPerChannelCard" }.Select(x => heads.Element(x).Value));
            // SwitchConfigurator writes into a TRX1 folder below the folder it was given.
            Assert.True(File.Exists(Path.Combine(folder, "TRX1", "SwitchConfiguration.xml")));
            Assert.Equal(0, FrequencyConversions(xappsFile));
            Assert.Null(RegistryModel());
        }

        [Fact]
        public void TheAdapterListAndInfoComeFromThisMachinesInterfaces()
        {
            var configurator = Wire();
            // First throws if the machine has no loopback interface.
            var loopback = NetworkInterface.GetAllNetworkInterfaces().First(x => x.NetworkInterfaceType == NetworkInterfaceType.Loopback).Name;

            // The name list leaves out the loopback adapter, yet GetAdapterInfo still answers for
            // it by name.
            Assert.DoesNotContain(loopback, configurator.GetNetworkAdapterNames());
            var (address, subnet) = configurator.GetAdapterInfo(loopback);
            Assert.Equal(("127.0.0.1", "255.0.0.0"), (address, subnet));
            // An unknown name gives an empty IpInfo instead of an exception.
            Assert.Equal(new IpInfo(), configurator.GetAdapterInfo("no-such-adapter"));
        }
    }
}

/*
 * Tests that SwitchConfigurator and Fr1Fr2SwitchConfigurator write the right switch routing XML
 * under numbered TRX subfolders, given a slot-ordered module list and a UserHardwareInfo. Each
 * test gets its own temporary folder, runs Config once and reads the results back through Trx.
 * Ports and Resource flatten each document into strings so that whole port lists compare in one
 * assertion. The tests also pin down the edge cases: the counts Config consumes, stale files it
 * removes, layouts it rejects and how much it writes before throwing.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static Sellelor.Tests.TestSupport;

namespace Sellelor.Tests
{
    public class SwitchConfiguratorTests
    {
        private const string FileName = "SwitchConfiguration.xml";

        /// <summary>
        /// Each xUnit test runs on a new instance, so every test writes into a folder no other test
        /// has touched.
        /// </summary>
        private readonly string folder = NewFolder();

        private XDocument Trx(string trx)
        {
            // XDocument.Load throws when the file is absent, so any test that reads a TRX the
            // configurator failed to write fails right here.
            return XDocument.Load(Path.Combine(folder, trx, FileName));
        }

        [Fact]
        public void ConfigWritesTheVxtDutIfAndHeadPortsOfAGroup()
        {
            // The VXT sits in slot 2 and is followed by two switches, so the group gets both
            // switches and its resource is both names joined by a comma.
            var modules = Modules("M9018B", "M9410A", "M9155C", "M9155C");

            new SwitchConfigurator(folder, FileName).Config(modules, new UserHardwareInfo { NumDutIfs = 1, NumHeads = 1, NumDevicesPerChannelCard = 1 });

            var doc = Trx("TRX1");
            // The MW IO ports share the second card's CH1 and DUT IF OUT 1 uses CH2. Empty
            // HeadPath fields come from ports that have no HeadPath element.
            Assert.Equal(
                new[] { "9||COM2|C1-SW2-CH2", "12|DUT IF OUT 1|COM2|C2-SW2-CH2", "0|MW IO 1|COM2|C2-SW2-CH1", "1|MW IO 2|COM2|C2-SW2-CH1" },
                Ports(doc, "TxPorts"));
            Assert.Equal(
                new[] { "8||COM1|C1-SW1-CH2", "10|DUT IF IN 1|COM1|C2-SW1-CH2", "0|MW IO 1|COM1|C2-SW1-CH1", "1|MW IO 2|COM1|C2-SW1-CH1" },
                Ports(doc, "RxPorts"));
            Assert.Equal(modules[2].ResourceName + "," + modules[3].ResourceName, Resource(doc));
            Assert.Equal("Keysight.IINA.Switch.SwitchDriver,Keysight.IINA.mmWave.PxiSwitch", (string) doc.Root.Element("AssemblyRef").Element("urn"));
        }

        [Fact]
        public void GroupsShareTheCountsAndASwitchlessGroupKeepsItsNumber()
        {
            // The switch before the first VXT is ignored; the second VXT has no switch.
            var modules = Modules("M9155C", "M9410A", "M9155C", "M9410A", "M9410A", "M9155C");
            // Config is expected to change this object in place: the asserts below expect
            // NumDutIfs to fall from 1 to 0 and NumHeads from 3 to 2.
            var hardware = new UserHardwareInfo { NumDutIfs = 1, NumHeads = 3, NumDevicesPerChannelCard = 1 };
            Directory.CreateDirectory(Path.Combine(folder, "TRX2"));
            // TRX2 belongs to the switchless second VXT, so its old file must be deleted rather
            // than left stale. The third group still writes TRX3.
            File.WriteAllText(Path.Combine(folder, "TRX2", FileName), "stale");

            new SwitchConfigurator(folder, FileName).Config(modules, hardware);

            Assert.Equal(modules[2].ResourceName, Resource(Trx("TRX1")));
            Assert.Contains("12|DUT IF OUT 1|COM2|C1-SW2-CH2", Ports(Trx("TRX1"), "TxPorts"));
            Assert.False(File.Exists(Path.Combine(folder, "TRX2", FileName)));
            Assert.Equal(modules[5].ResourceName, Resource(Trx("TRX3")));
            Assert.Contains("0|MW IO 1|COM2|C1-SW2-CH1", Ports(Trx("TRX3"), "TxPorts"));
            Assert.Equal(0, hardware.NumDutIfs);
            Assert.Equal(2, hardware.NumHeads);
        }

        [Fact]
        public void ConfigRefusesLayoutsTheSwitchesCannotServe()
        {
            var configurator = new SwitchConfigurator(folder, FileName);

            // Both layouts ask more of the switches than they give: two heads with two devices per
            // card on two switches, and three heads with three switches.
            Assert.Throws<ModuleConfigurationException>(() => configurator.Config(
                Modules("M9410A", "M9155C", "M9155C"), new UserHardwareInfo { NumHeads = 2, NumDevicesPerChannelCard = 2 }));
            Assert.Throws<ModuleConfigurationException>(() => configurator.Config(
                Modules("M9410A", "M9155C", "M9155C", "M9155C"), new UserHardwareInfo { NumHeads = 3, NumDevicesPerChannelCard = 1 }));

            // A separate folder, so the check below sees only what this rejected call left behind.
            var m9156c = new SwitchConfigurator(NewFolder(), FileName);
            Assert.Throws<ModuleConfigurationException>(() => m9156c.Config(
                Modules("M9410A", "M9155C", "M9410A", "M9156C"), new UserHardwareInfo { NumHeads = 2, NumDevicesPerChannelCard = 1 }));
            // The rejection must come before anything is created under the base path.
            Assert.Empty(Directory.GetFileSystemEntries(m9156c.FileBasePath));
        }

        [Fact]
        public void Fr1Fr2ConfigWritesTheMmWaveAndTheFr1Documents()
        {
            // The first switch comes before any VXT. The first group has the VXT, one switch and
            // the head modules, and the second VXT is followed by three switches.
            var modules = Modules("M9155C", "M9410A", "M9155C", "M9353A", "M9347A", "M9300A", "M9410A", "M9155C", "M9155C", "M9157C");

            new Fr1Fr2SwitchConfigurator(folder, FileName).Config(modules, new UserHardwareInfo());

            var trx1 = Trx("TRX1");
            Assert.Equal(modules[2].ResourceName, Resource(trx1));
            Assert.Equal(new[] { "9||COM2|C1-SW2-CH2", "0|MW IO 1|COM2|C1-SW2-CH1", "1|MW IO 2|COM2|C1-SW2-CH1" }, Ports(trx1, "TxPorts"));
            var aux = Trx("TRX1Aux");
            // The aux resource lists the last two switches first and then the first switch after
            // the second VXT, not slot order.
            Assert.Equal(string.Join(",", modules[8].ResourceName, modules[9].ResourceName, modules[7].ResourceName), Resource(aux));
            Assert.Equal("FR1EightPortBypass", (string) aux.Root.Element("AssemblyRef").Element("systemtype"));
            var tx = Ports(aux, "TxPorts");
            Assert.Equal(16, tx.Count);
            Assert.Equal("14||NORMAL|C2-SW1-CH1", tx[0]);
            Assert.Equal("21||BYPASS|C1-SW2-CH4", tx[15]);
            Assert.Empty(Ports(aux, "RxPorts"));
        }

        [Fact]
        public void Fr1Fr2ConfigNeedsFourSwitchesAndThrowsAfterTrx1()
        {
            // Only one switch follows the second VXT, too few for the aux document.
            var modules = Modules("M9410A", "M9155C", "M9353A", "M9347A", "M9410A", "M9157C");

            Assert.Throws<ModuleConfigurationException>(() => new Fr1Fr2SwitchConfigurator(folder, FileName).Config(modules, new UserHardwareInfo()));
            // TRX1 is written before the failure and is not removed, so callers can find a partial
            // result after the exception.
            Assert.True(File.Exists(Path.Combine(folder, "TRX1", FileName)));
            Assert.False(File.Exists(Path.Combine(folder, "TRX1Aux", FileName)));
        }
    }
}

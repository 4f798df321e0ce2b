/*
 * Runs the whole configure sequence of UCiuConfigurator and M9353XConfigurator against temporary
 * files. The sequence covers switch routing, the head controller file, the xapps module list, two
 * app.config settings and the model value in the registry. Each test starts from fresh fixture
 * files and a cleared registry model, so the results do not depend on test order. One test checks
 * that a rejected layout leaves neither the head file nor the model behind.
 */
using System.Collections.Generic;
using System.IO;
using HeadConfigurator;
using Sellelor.Discovery;
using Xunit;
using static Sellelor.Tests.TestSupport;

namespace Sellelor.Tests
{
    /// <summary>
    /// The uCIU models wired as ConfiguratorFactory wires them, with their paths in a temporary
    /// folder.
    /// </summary>
    public class UCiuConfiguratorTests
    {
        /// <summary>
        /// The value the service config's Pluggable setting must hold after configuring; it
        /// replaces the "old" value written by WriteAppConfig.
        /// </summary>
        private const string MicroCiuPluggable = "Keysight.IINA.mmWave.MicroCiuHeadWrapper,Keysight.IINA.mmWave.uCIUController";

        private readonly string folder = NewFolder();

        private readonly string headFile;

        private readonly string xappsFile;

        private readonly string managerConfig;

        private readonly string serviceConfig;

        /// <summary>
        /// The registry model is cleared for each test because Mono's registry folder is set once
        /// per process and persists across tests.
        /// </summary>
        public UCiuConfiguratorTests()
        {
            headFile = Path.Combine(folder, "Ciu-Configuration.xml");
            xappsFile = WriteXapps(folder);
            managerConfig = WriteAppConfig(folder, "CiuType");
            serviceConfig = WriteAppConfig(folder, "Pluggable");
            ClearRegistryModel();
        }

        /// <summary>
        /// switches may be null, as in the E6681A test, where the switch step is expected to be
        /// skipped.
        /// </summary>
        private UCiuConfigurator Wire(List<Module> modules, BaseSwitchConfigurator switches, string model)
        {
            return new UCiuConfigurator(modules,
                new UCiuHeadConfigurator(headFile),
                new UCiuListGenerator(1),
                switches,
                new XappsConfigurator(xappsFile),
                new[]
                {
                    new AppConfigTweaker(managerConfig, "CiuType", "uCIU"),
                    new AppConfigTweaker(serviceConfig, "Pluggable", MicroCiuPluggable)
                })
            {
                // After a successful Configure this value is expected in the registry; after a
                // failure the registry holds no model.
                SystemModel = model
            };
        }

        private void AssertHeadsXappsAndServices(params string[] pairs)
        {
            Assert.Equal(pairs, HeadFile(headFile));
            // Exactly one FrequencyConversion is expected, added to a fixture that started with
            // none.
            Assert.Equal(1, FrequencyConversions(xappsFile));
            Assert.Equal("uCIU", AppSetting(managerConfig, "CiuType"));
            Assert.Equal(MicroCiuPluggable, AppSetting(serviceConfig, "Pluggable"));
            Assert.Equal("kept", AppSetting(serviceConfig, "Other"));
        }

        [Fact]
        public void S9101AConfigureWritesEveryStepThenTheModel()
        {
            // The expected head pair takes the resource of slot index 3 (M9353A) and pairs it with
            // index 4 (M9347A) as its LO.
            var modules = Modules("M9018B", "M9410A", "M9155C", "M9353A", "M9347A", "M9300A");

            Wire(modules, new SwitchConfigurator(folder, "SwitchConfiguration.xml"), "S9101A")
                .Configure(new UserHardwareInfo { NumHeads = 1, NumDevicesPerChannelCard = 1 });

            Assert.True(File.Exists(Path.Combine(folder, "TRX1", "SwitchConfiguration.xml")));
            AssertHeadsXappsAndServices(modules[3].ResourceName + " > " + modules[4].ResourceName);
            Assert.Equal("S9101A", RegistryModel());
        }

        [Fact]
        public void E6681AConfigureSkipsTheSwitchStep()
        {
            // Two M9353 modules, at indexes 3 and 6, share the single M9347A at index 4 as their
            // LO.
            var modules = Modules("M9018B", "M9411A", "M9411A", "M9353A", "M9347A", "M9300A", "M9353B");

            Wire(modules, null, "E6681A").Configure(new UserHardwareInfo());

            // No TRX folders may appear when no switch configurator is given.
            Assert.Empty(Directory.GetDirectories(folder));
            AssertHeadsXappsAndServices(
                modules[3].ResourceName + " > " + modules[4].ResourceName,
                modules[6].ResourceName + " > " + modules[4].ResourceName);
            Assert.Equal("E6681A", RegistryModel());
        }

        [Fact]
        public void S9108AConfigureWritesTheFr1Fr2SwitchFiles()
        {
            var modules = Modules("M9018B", "M9410A", "M9155C", "M9353A", "M9347A", "M9300A", "M9410A", "M9155C", "M9155C", "M9157C");

            Wire(modules, new Fr1Fr2SwitchConfigurator(folder, "SwitchConfiguration.xml"), "S9108A").Configure(new UserHardwareInfo());

            Assert.True(File.Exists(Path.Combine(folder, "TRX1", "SwitchConfiguration.xml")));
            Assert.True(File.Exists(Path.Combine(folder, "TRX1Aux", "SwitchConfiguration.xml")));
            AssertHeadsXappsAndServices(modules[3].ResourceName + " > " + modules[4].ResourceName);
            Assert.Equal("S9108A", RegistryModel());
        }

        [Fact]
        public void ABrokenLayoutWritesNeitherTheHeadFileNorTheModel()
        {
            // The LO and the reference have changed places.
            var modules = Modules("M9018B", "M9410A", "M9155C", "M9353A", "M9300A", "M9347A");

            var error = Assert.Throws<ModuleConfigurationException>(() =>
                Wire(modules, new SwitchConfigurator(folder, "SwitchConfiguration.xml"), "S9101A")
                    .Configure(new UserHardwareInfo { NumHeads = 1, NumDevicesPerChannelCard = 1 }));

            // "Position 4" is the zero-based list index: 0 M9018B, 1 M9410A, 2 M9155C, 3 M9353A, 4
            // M9300A.
            Assert.Equal("Expected LO, found M9300A at Position 4", error.Message);
            // The layout check must fail before the head file or the registry model is written.
            Assert.False(File.Exists(headFile));
            Assert.Null(RegistryModel());
        }

        [Fact]
        public void M9353XConfigureWritesSwitchesHeadsXappsAndServices()
        {
            var modules = Modules("M9018B", "M9410A", "M9155C", "M9353A", "M9347A", "M9300A");

            // Unlike UCiuConfigurator, this constructor takes the two app.config tweakers as
            // separate arguments rather than an array, and no model is set.
            new M9353XConfigurator(modules,
                    new UCiuHeadConfigurator(headFile),
                    new M9353XListGenerator(),
                    new SwitchConfigurator(folder, "SwitchConfiguration.xml"),
                    new XappsConfigurator(xappsFile),
                    new AppConfigTweaker(managerConfig, "CiuType", "uCIU"),
                    new AppConfigTweaker(serviceConfig, "Pluggable", MicroCiuPluggable))
                .Configure(new UserHardwareInfo { NumHeads = 1, NumDevicesPerChannelCard = 1 });

            Assert.True(File.Exists(Path.Combine(folder, "TRX1", "SwitchConfiguration.xml")));
            AssertHeadsXappsAndServices(modules[3].ResourceName + " > " + modules[4].ResourceName);
        }
    }
}

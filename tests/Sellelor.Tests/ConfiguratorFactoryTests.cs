/*
 * Runs ConfiguratorFactory.Create on four module lists and reads the chosen system model back from
 * NLog messages held in memory. It also checks the exceptions for a missing or badly placed VXT,
 * and the slot rule on plain slot numbers.
 */
using System;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;
using Sellelor.Discovery;
using Xunit;
using static Sellelor.Tests.TestSupport;

namespace Sellelor.Tests
{
    public class ConfiguratorFactoryTests
    {
        [Fact]
        public void CreateChoosesTheModelFromTheModules()
        {
            var log = new MemoryTarget { Layout = "${message}" };
            // Sends Info and higher to the memory target, and the ${message} layout leaves just
            // the text for comparison.
            SimpleConfigurator.ConfigureForTargetLogging(log, LogLevel.Info);
            var systems = new[]
            {
                Modules("M9018B", "M9155C", "M9410A"),
                Modules("M9018B", "M9155C", "M9410A", "M9353A"),
                Modules("M9018B", "M9155C", "M9410A", "M9155C", "M9155C", "M9410A", "M9157C", "M9353A"),
                Modules("M9018B", "M9353A", "M9411A", "M9347A", "M9300A", "M9411A")
            };

            foreach (var modules in systems)
            {
                // The model is logged before the ArgumentException, so the log still gets one line
                // for each list.
                try
                {
                    ConfiguratorFactory.Create(modules);
                }
                catch (ArgumentException)
                {
                    // Under Mono the factory cannot form its Windows paths, after the choice.
                }
            }
            // Detaches the memory target so that later tests do not log into it.
            LogManager.Configuration = null;

            // The lists give, in order, S9100A, S9101A, S9108A and E6681A; for example, adding one
            // M9353A to the first list turns S9100A into S9101A.
            Assert.Equal(
                new[] { "S9100A", "S9101A", "S9108A", "E6681A" }.Select(x => $"Configuration type determined as {x}."),
                log.Logs.Where(x => x.StartsWith("Configuration type")));
        }

        [Fact]
        public void CreateNeedsAVxtWithASlotInASectionOfItsOwn()
        {
            Assert.Throws<VxtNotFoundException>(() => ConfiguratorFactory.Create(Modules("M9018B", "M9155C")));
            // An M9410A with no slot number counts as no VXT, while the same model in slot 10
            // gives the slot error.
            Assert.Throws<VxtNotFoundException>(() => ConfiguratorFactory.Create(new[] { new Module { Model = "M9410A" } }.ToList()));
            Assert.Throws<VxtSlotConfigurationException>(() => ConfiguratorFactory.Create(Modules("M9018B", "M9155C", "M9410A", "M9155C", "M9410A")));
            Assert.Throws<VxtSlotConfigurationException>(() => ConfiguratorFactory.Create(new[] { new Module { Model = "M9410A", SlotNo = "10" } }.ToList()));
        }

        [Fact]
        public void SupportedSlotsAreOneASection()
        {
            Assert.True(ConfiguratorFactory.AreInSupportedSlots(new[] { 3, 6, 11, 18 }));
            Assert.True(ConfiguratorFactory.AreInSupportedSlots(new int[0]));
            // Two slots in one section, such as 3 and 5, are refused, while one slot in each
            // section, as in 3, 6, 11 and 18, passes, and so does an empty set.
            Assert.False(ConfiguratorFactory.AreInSupportedSlots(new[] { 3, 5 }));
            Assert.False(ConfiguratorFactory.AreInSupportedSlots(new[] { 10 }));
            // Slots 10, 2 and 19 are each refused on their own.
            Assert.False(ConfiguratorFactory.AreInSupportedSlots(new[] { 2 }));
            Assert.False(ConfiguratorFactory.AreInSupportedSlots(new[] { 19 }));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sellelor.Discovery;
using Xunit;
using static Sellelor.Tests.TestSupport;

namespace Sellelor.Tests
{
    /// <summary>
    /// Discovery through the VISA stand-in of stubs/visa, found through LD_LIBRARY_PATH; each test
    /// starts without the cache folder.
    /// </summary>
    public class DiscoveryTests : IDisposable
    {
        private readonly string resources = Path.Combine(NewFolder(), "resources.txt");

        /// <summary>
        /// The same file that Refresh(true) writes, as the first test asserts; Dispose deletes its
        /// whole folder.
        /// </summary>
        private readonly string cache = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Keysight", "S9100A", "DeviceDiscovery.xml");

        public DiscoveryTests()
        {
            // Called here as well because xUnit calls Dispose only after a test, so a cache left
            // by an earlier run would otherwise be read.
            Dispose();
            Environment.SetEnvironmentVariable("VISA_STUB_RESOURCES", resources);
        }

        public void Dispose()
        {
            if (Directory.Exists(Path.GetDirectoryName(cache)))
            {
                Directory.Delete(Path.GetDirectoryName(cache), true);
            }
        }

        private static List<string> Describe(IEnumerable<Module> modules)
        {
            // Trim removes the trailing space when AliasString is empty, so "1/10 M9155C" has no
            // trailing space and a module with nothing set prints as "/".
            return modules.Select(x => $"{x.ChassisNo}/{x.SlotNo} {x.Model} {x.AliasString}".Trim()).ToList();
        }

        [Fact]
        public void RefreshFindsNamesSortsAndCachesTheModules()
        {
            File.WriteAllLines(resources, new[]
            {
                "PXI0::CHASSIS2::SLOT3::FUNC0::INSTR 15BC 133B 3 2 M9410A VXT3",
                "PXI0::CHASSIS1::SLOT10::FUNC0::INSTR 15BC 123F 10 1 M9155C",
                "PXI0::CHASSIS1::SLOT9::FUNC0::INSTR 1234 ABCD 9 1 X9",
                "PXI0::CHASSIS1::SLOT2::FUNC0::INSTR 15BC 133B 2 1 M9410A VXT1"
            });

            var modules = new ModuleDiscovery().Refresh(true);

            // Modules sort by chassis and then by slot as numbers, so 1/9 comes before 1/10 and
            // both come before 2/3. The ids 1234 and ABCD, which are not in the model map, show as
            // "1234:ABCD" where a model would be.
            Assert.Equal(new[] { "1/2 M9410A VXT1", "1/9 1234:ABCD", "1/10 M9155C", "2/3 M9410A VXT3" }, Describe(modules));
            Assert.Equal("PXI0::CHASSIS1::SLOT2::FUNC0::INSTR", modules[0].ResourceName);
            Assert.True(File.Exists(cache));
        }

        [Fact]
        public void RefreshWithoutForceReturnsTheCachedListWithoutAScan()
        {
            File.WriteAllLines(resources, new[] { "PXI0::CHASSIS1::SLOT2::FUNC0::INSTR 15BC 133B 2 1 M9410A" });
            var discovery = new ModuleDiscovery();
            discovery.Refresh(true);
            // This changed file is not read by Refresh(false), which returns the list cached by
            // the first scan.
            File.WriteAllLines(resources, new[] { "PXI0::CHASSIS1::SLOT5::FUNC0::INSTR 15BC 123F 5 1 M9155C" });

            Assert.Equal(new[] { "1/2 M9410A" }, Describe(discovery.Refresh(false)));
            Assert.Equal(new[] { "1/5 M9155C" }, Describe(discovery.Refresh(true)));
        }

        [Fact]
        public void ALibraryThatCannotBeLoadedGivesAnEmptyListThatIsNotCachedAndAFindError()
        {
            File.WriteAllLines(resources, new[] { "PXI0::CHASSIS1::SLOT2::FUNC0::INSTR 15BC 133B 2 1 M9410A" });
            var library = (Environment.GetEnvironmentVariable("LD_LIBRARY_PATH") ?? "").Split(':')
                .Select(x => Path.Combine(x, "visa64.dll")).First(File.Exists);
            File.Move(library, library + ".hidden");
            try
            {
                Assert.Empty(new ModuleDiscovery().Refresh(true));
            }
            finally
            {
                File.Move(library + ".hidden", library);
            }
            // The empty scan wrote no cache, so this Refresh(false) has to scan, now that the
            // library is back, and finds the M9410A.
            Assert.Equal(new[] { "1/2 M9410A" }, Describe(new ModuleDiscovery().Refresh(false)));

            // Unlike ModuleDiscovery, DeviceFinder reports a library that will not load by
            // throwing a plain Exception that names the library.
            var error = Assert.Throws<Exception>(() => new DeviceFinder(new Dictionary<string, string>(), "no-such-visa.dll").Find(new List<string>()));
            Assert.Equal("Unable to open AbsIO library with visa: no-such-visa.dll", error.Message);
        }

        [Fact]
        public void FindKeepsSupportedModelsAndModulesWithoutAModel()
        {
            File.WriteAllLines(resources, new[]
            {
                "PXI0::CHASSIS1::SLOT2::FUNC0::INSTR 15BC 133B 2 1 M9410A",
                "PXI0::CHASSIS1::SLOT5::FUNC0::INSTR 15BC 123F 5 1 M9155C",
                "USB0::0x2A8D::0x0101::MY001::0::INSTR 2A8D 0101 0 0 34465A",
                "USB0::0x2A8D::0x0102::MY002::0::INSTR 2A8D 0102 0 0"
            });
            // The keys are the vendor and product ids joined by a colon, as they appear in the
            // resource lines.
            var map = new Dictionary<string, string> { { "15BC:133B", "M9410A" }, { "15BC:123F", "M9155C" } };

            // ?*INSTR is the VISA pattern that matches every resource name ending in INSTR; the
            // list names the models to keep.
            var modules = new DeviceFinder("?*INSTR", map, "visa64.dll").Find(new List<string> { "M9155C" });

            // The M9410A and the 34465A are dropped because they are not in the keep list, while
            // the USB device that has no model is kept and comes first.
            Assert.Equal(new[] { "USB0::0x2A8D::0x0102::MY002::0::INSTR", "PXI0::CHASSIS1::SLOT5::FUNC0::INSTR" }, modules.Select(x => x.ResourceName));
            Assert.Equal(new[] { "/", "1/5 M9155C" }, Describe(modules));
        }

        [Fact]
        public void ModulesOrderByChassisThenSlotNumbersAsNumbersAndTextIgnoringCase()
        {
            var modules = new[] { ("B", "1"), ("10", "1"), ("2", "10"), ("a", "2"), ("2", "9") }
                .Select(x => new Module { ChassisNo = x.Item1, SlotNo = x.Item2 }).ToList();

            // Sorts with Module's own comparison: numbers compare as numbers and come before text,
            // and text ignores case, which gives 2/9 < 2/10 < 10/1 < a/2 < B/1.
            modules.Sort();

            Assert.Equal(new[] { "2/9", "2/10", "10/1", "a/2", "B/1" }, Describe(modules));
        }
    }
}

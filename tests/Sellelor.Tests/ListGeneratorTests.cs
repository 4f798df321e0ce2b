/*
 * Feeds module lists, built by position, to the head controller generators. The tests check which
 * uCIU is paired with which LO in the fixed 14-module layout, the errors for a wrong model or a
 * wrong count, and the VXT grouping fallback used for other lists. Each expected error is raised
 * inside a ToList, so it comes out even when the generator defers its work.
 */
using System.Linq;
using Xunit;
using static Sellelor.Tests.TestSupport;

namespace Sellelor.Tests
{
    public class ListGeneratorTests
    {
        /// <summary>
        /// By position: the uCIUs are at 3, 5, 9 and 11, the modules they share are at 4 and 10,
        /// and the reference is at 7.
        /// </summary>
        private static readonly string[] FourByFour =
        {
            "M9018B", "M9410A", "M9155C", "M9353A", "M9347A", "M9353A", "M9410A",
            "M9300A", "M9410A", "M9353B", "M9355A", "M9353B", "M9410A", "M9155C"
        };

        [Fact]
        public void AFixedLayoutPairsEachUciuWithTheLoItShares()
        {
            var modules = Modules(FourByFour);

            var pairs = Pairs(new UCiuListGenerator().GenerateHeadControllerList(modules));

            // i < 6 picks the module at 4 for the uCIUs at 3 and 5, and the one at 10 for those at
            // 9 and 11; for example, modules[9] pairs with modules[10].
            Assert.Equal(new[] { 3, 5, 9, 11 }.Select(i => modules[i].ResourceName + " > " + modules[i < 6 ? 4 : 10].ResourceName), pairs);
        }

        [Fact]
        public void AFixedLayoutRefusesAWrongModuleOrCount()
        {
            var wrongModule = Modules(FourByFour);
            // Position 7 has to hold the reference, an M9300A, and the message names the model
            // found there and its index counted from 0.
            wrongModule[7].Model = "M9347A";
            // Dropping the last module leaves 13, one short of the 14 the layout needs.
            var wrongCount = Modules(FourByFour.Take(13).ToArray());
            var generator = new UCiuListGenerator();

            var error = Assert.Throws<ModuleConfigurationException>(() => generator.GenerateHeadControllerList(wrongModule).ToList());
            Assert.Equal("Expected Reference, found M9347A at Position 7", error.Message);
            error = Assert.Throws<ModuleConfigurationException>(() => generator.GenerateHeadControllerList(wrongCount).ToList());
            Assert.Equal("Expected 14 modules in system", error.Message);
        }

        [Fact]
        public void TheFallbackGroupsByVxtAndPairsWithTheFirstLoOfTheGroup()
        {
            var generator = new UCiuListGenerator();
            // Both uCIUs, at 1 and 3, pair with the M9347A at 2, the first LO in the group of the
            // VXT at 0.
            var shared = Modules("M9410A", "M9353A", "M9347A", "M9353B", "M9410A", "M9155C", "M9410A");
            // The uCIUs follow the second M9410A, so they fall in a later group, which the
            // fallback refuses.
            var laterGroup = Modules("M9410A", "M9155C", "M9410A", "M9353A", "M9347A", "M9353A", "M9410A");
            // The M9347A at 3 comes after the M9410A at 2, so it is in the next group and the
            // M9353A at 1 has no LO in its own group.
            var noLo = Modules("M9410A", "M9353A", "M9410A", "M9347A", "M9410A");

            Assert.Equal(
                new[] { shared[1].ResourceName + " > " + shared[2].ResourceName, shared[3].ResourceName + " > " + shared[2].ResourceName },
                Pairs(generator.GenerateHeadControllerList(shared)));
            var error = Assert.Throws<ModuleConfigurationException>(() => generator.GenerateHeadControllerList(laterGroup).ToList());
            Assert.Equal("Multiple heads only supported on TRX1", error.Message);
            error = Assert.Throws<ModuleConfigurationException>(() => generator.GenerateHeadControllerList(noLo).ToList());
            Assert.Equal($"No LO module found for M9353A at {noLo[1].ResourceName}", error.Message);
        }

        [Fact]
        public void M9353XLayoutErrorsOfFourAndThreeHeadsAreM9353AErrors()
        {
            // This generator raises the M9353A exception type: an M9300A at position 4 fails the
            // LO check, and the three-head list has 12 modules where 13 are expected.
            var generator = new M9353XListGenerator();
            var fourHeads = Modules(FourByFour);
            fourHeads[4].Model = "M9300A";
            var threeHeads = Modules("M9018B", "M9410A", "M9155C", "M9410A", "M9155C", "M9353A", "M9347A", "M9300A", "M9353A", "M9410A", "M9155C", "M9353A");

            var error = Assert.Throws<M9353AModuleConfigurationException>(() => generator.GenerateHeadControllerList(fourHeads).ToList());
            Assert.Equal("Expected LO, found M9300A at Position 4", error.Message);
            error = Assert.Throws<M9353AModuleConfigurationException>(() => generator.GenerateHeadControllerList(threeHeads).ToList());
            Assert.Equal("Expected 13 modules in system", error.Message);
        }
    }
}

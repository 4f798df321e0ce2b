/*
 * Turns a discovered list of chassis modules into head controller descriptions, each pairing a
 * uCIU's model and resource name with those of an LO. GenerateHeadControllerList counts analyzers,
 * uCIUs and switches, then tries a fixed set of known slot layouts in order. The first layout
 * whose guard matches checks the list length and each slot's module kind, then passes fixed uCIU
 * and LO positions to GenHeadController. When no guard matches, the method splits the list into
 * sections around analyzers and pairs each uCIU with an LO from its own section. The method is an
 * iterator, so none of this runs until the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Sellelor.Discovery;
using HeadConfigurator;
using NLog;


namespace Sellelor
{
    /// <summary>
    /// Keeps no fields, so one instance can serve any number of calls, and each result depends only
    /// on the module list it is given.
    /// </summary>
    public class UCiuListGenerator
    {
        public UCiuListGenerator(int numPortsPerCiu = 1)
        {
        }

        /// <summary>
        /// Builds one head controller from two list positions. The uCIU's Model and ResourceName
        /// become the controller's Model and VisaAddress, and the LO's become the nested Lo.
        /// Positions are not range-checked here. Each caller first checks the list length against
        /// its layout, so an index such as 11 in the fourteen-slot layout is in range.
        /// </summary>
        private static HeadController GenHeadController(IReadOnlyList<Module> modules, int uCiuPosition, int loPosition) =>
            new HeadController
            {
                Model = modules[uCiuPosition].Model,
                VisaAddress = modules[uCiuPosition].ResourceName,
                Lo = new Lo
                {
                    Model = modules[loPosition].Model,
                    VisaAddress = modules[loPosition].ResourceName
                }
            };

        /// <summary>
        /// Runs lazily: nothing is counted or checked until the first MoveNext, so a bad layout
        /// throws ModuleConfigurationException during enumeration, not at the call. Cases are tried
        /// top to bottom and the first guard that holds wins. If that layout's slot check then
        /// fails, the method throws; it does not try a later case or the section-based pairing.
        /// </summary>
        public IEnumerable<HeadController> GenerateHeadControllerList(List<Module> modules)
        {
            // Each count is a separate pass over the list. All analyzers (IsVxt) and the VXT2.5
            // ones alone (IsVxt25) are counted apart, because the layouts tell them apart.
            int numVxts         = modules.Count(x => x.IsVxt());
            int numVxt25s       = modules.Count(x => x.IsVxt25());
            // numUcius picks the switch case; the other three counts are read only in the case
            // guards.
            int numUcius        = modules.Count(x => x.IsUciu());
            int numSwitches     = modules.Count(x => x.IsSwitch());
            // A uCIU count with no matching guard, including zero or more than four, yields
            // nothing here and goes on to the section-based pairing after the switch.
            switch (numUcius)
            {
                // Four uCIUs and four analyzers: two mirrored halves, each with
                // two uCIUs either side of one LO.
                case 4 when numVxts == 4:
                {
                    // Fourteen slots: the second half, from the Ref at 7 onward, repeats the first
                    // half's analyzer, uCIU, LO, uCIU, analyzer run, and a switch closes the list.
                    List<string> arch = new List<string>
                    {"Chassis",
                     "VXT2",
                     "Switch",
                     "uCIU",
                     "LO",
                     "uCIU",
                     "VXT2",
                     "Ref",
                     "VXT2",
                     "uCIU",
                     "LO",
                     "uCIU",
                     "VXT2",
                     "Switch"
                    };
                    // The length check comes first so arch[i] below never runs past the layout. A
                    // fifteen-module list whose first fourteen slots fit still fails here.
                    if (modules.Count != arch.Count)
                        throw new ModuleConfigurationException($"Expected {arch.Count} modules in system");
                    // Checks every slot before the first yield, so a caller never receives
                    // controllers from a layout that later proves wrong.
                    for (int i = 0; i < modules.Count; i++)
                    {
                        // Each label maps to one predicate. A label with no case, such as
                        // "Chassis" at slot 0, is skipped, so that slot accepts any module.
                        switch (arch[i])
                        {
                            case "VXT2":
                                if (!modules[i].IsVxt())
                                    throw new ModuleConfigurationException($"Expected VXT, found {modules[i].Model} at Position {i}");
                                break;
                            case "Switch":
                                if (!modules[i].IsSwitch())
                                    throw new ModuleConfigurationException($"Expected Switch, found {modules[i].Model} at Position {i}");
                                break;
                            case "uCIU":
                                if (!modules[i].IsUciu())
                                    throw new ModuleConfigurationException($"Expected uCIU, found {modules[i].Model} at Position {i}");
                                break;
                            case "LO":
                                if (!modules[i].IsLo())
                                    throw new ModuleConfigurationException($"Expected LO, found {modules[i].Model} at Position {i}");
                                break;
                            case "Ref":
                                if (!modules[i].IsReference())
                                    throw new ModuleConfigurationException($"Expected Reference, found {modules[i].Model} at Position {i}");
                                break;
                        }
                    }
                    // The uCIUs at 3 and 5 both use the LO at 4, and those at 9 and 11 use the LO
                    // at 10. This gives four controllers in that order.
                    yield return GenHeadController(modules, 3, 4);
                    yield return GenHeadController(modules, 5, 4);
                    yield return GenHeadController(modules, 9, 10);
                    yield return GenHeadController(modules, 11, 10);
                    yield break;
                }
                // Unlike the two- and one-uCIU cases, this guard does not look at numVxt25s or
                // numSwitches, so only the slot check limits those.
                case 3 when numVxts == 3:
                {
                    // Thirteen slots: two analyzer-and-switch pairs, then two uCIUs sharing an LO,
                    // then a third analyzer with its switch, and last a uCIU followed by its own
                    // LO.
                    List<string> arch = new List<string>
                    {"Chassis",
                     "VXT2",
                     "Switch",
                     "VXT2",
                     "Switch",
                     "uCIU",
                     "LO",
                     "Ref",
                     "uCIU",
                     "VXT2",
                     "Switch",
                     "uCIU",
                     "LO"
                    };
                    // A layout of thirteen is required even though three uCIUs and three analyzers
                    // could appear in other arrangements. Any other length throws.
                    if (modules.Count != arch.Count)
                        throw new ModuleConfigurationException($"Expected {arch.Count} modules in system");
                    for (int i = 0; i < modules.Count; i++)
                    {
                        switch (arch[i])
                        {
                            case "VXT2":
                                if (!modules[i].IsVxt())
                                    throw new ModuleConfigurationException($"Expected VXT, found {modules[i].Model} at Position {i}");
                                break;
                            case "Switch":
                                if (!modules[i].IsSwitch())
                                    throw new ModuleConfigurationException($"Expected Switch, found {modules[i].Model} at Position {i}");
                                break;
                            case "uCIU":
                                if (!modules[i].IsUciu())
                                    throw new ModuleConfigurationException($"Expected uCIU, found {modules[i].Model} at Position {i}");
                                break;
                            case "LO":
                                if (!modules[i].IsLo())
                                    throw new ModuleConfigurationException($"Expected LO, found {modules[i].Model} at Position {i}");
                                break;
                            case "Ref":
                                if (!modules[i].IsReference())
                                    throw new ModuleConfigurationException($"Expected Reference, found {modules[i].Model} at Position {i}");
                                break;
                        }
                    }
                    // The uCIUs at 5 and 8 share the LO at 6, which comes before the Ref at 7. The
                    // uCIU at 11 takes the LO right after it, at 12, so three controllers come
                    // out.
                    yield return GenHeadController(modules, 5, 6);
                    yield return GenHeadController(modules, 8, 6);
                    yield return GenHeadController(modules, 11, 12);
                    yield break;
                }
                // The guard also requires no VXT2.5 analyzers, so a chassis that holds any falls
                // past this case.
                case 2 when numVxts == 2 && numVxt25s == 0:
                {
                    // Nine slots, identical to the first nine of the three-uCIU layout and ending
                    // at the second uCIU.
                    List<string> arch = new List<string>
                    {"Chassis",
                     "VXT2",
                     "Switch",
                     "VXT2",
                     "Switch",
                     "uCIU",
                     "LO",
                     "Ref",
                     "uCIU"
                    };
                    // Reached only when no IsVxt25 module was counted, so a nine-module list that
                    // fits these slots but holds a VXT2.5 analyzer never gets here.
                    if (modules.Count != arch.Count)
                        throw new ModuleConfigurationException($"Expected {arch.Count} modules in system");
                    for (int i = 0; i < modules.Count; i++)
                    {
                        switch (arch[i])
                        {
                            case "VXT2":
                                if (!modules[i].IsVxt())
                                    throw new ModuleConfigurationException($"Expected VXT, found {modules[i].Model} at Position {i}");
                                break;
                            case "Switch":
                                if (!modules[i].IsSwitch())
                                    throw new ModuleConfigurationException($"Expected Switch, found {modules[i].Model} at Position {i}");
                                break;
                            case "uCIU":
                                if (!modules[i].IsUciu())
                                    throw new ModuleConfigurationException($"Expected uCIU, found {modules[i].Model} at Position {i}");
                                break;
                            case "LO":
                                if (!modules[i].IsLo())
                                    throw new ModuleConfigurationException($"Expected LO, found {modules[i].Model} at Position {i}");
                                break;
                            case "Ref":
                                if (!modules[i].IsReference())
                                    throw new ModuleConfigurationException($"Expected Reference, found {modules[i].Model} at Position {i}");
                                break;
                        }
                    }
                    // Two controllers, both on the LO at 6. The uCIU at 8 lies past the Ref, yet
                    // it still reads back to that LO.
                    yield return GenHeadController(modules, 5, 6);
                    yield return GenHeadController(modules, 8, 6);
                    yield break;
                }
                // Same first nine slots as the two-analyzer layout, plus two more analyzers at
                // the end. The pairing is the same as the case above.
                case 2 when numVxts == 4:
                {
                    List<string> arch = new List<string>
                    {"Chassis",
                     "VXT2",
                     "Switch",
                     "VXT2",
                     "Switch",
                     "uCIU",
                     "LO",
                     "Ref",
                     "uCIU",
                     "VXT2",
                     "VXT2"
                    };
                    // Eleven modules are required. The trailing analyzers at 9 and 10 are checked,
                    // but no controller is made for them.
                    if (modules.Count != arch.Count)
                        throw new ModuleConfigurationException($"Expected {arch.Count} modules in system");
                    for (int i = 0; i < modules.Count; i++)
                    {
                        switch (arch[i])
                        {
                            case "VXT2":
                                if (!modules[i].IsVxt())
                                    throw new ModuleConfigurationException($"Expected VXT, found {modules[i].Model} at Position {i}");
                                break;
                            case "Switch":
                                if (!modules[i].IsSwitch())
                                    throw new ModuleConfigurationException($"Expected Switch, found {modules[i].Model} at Position {i}");
                                break;
                            case "uCIU":
                                if (!modules[i].IsUciu())
                                    throw new ModuleConfigurationException($"Expected uCIU, found {modules[i].Model} at Position {i}");
                                break;
                            case "LO":
                                if (!modules[i].IsLo())
                                    throw new ModuleConfigurationException($"Expected LO, found {modules[i].Model} at Position {i}");
                                break;
                            case "Ref":
                                if (!modules[i].IsReference())
                                    throw new ModuleConfigurationException($"Expected Reference, found {modules[i].Model} at Position {i}");
                                break;
                        }
                    }
                    yield return GenHeadController(modules, 5, 6);
                    yield return GenHeadController(modules, 8, 6);
                    yield break;
                }
                // VXT2.5 layout with no switches. Its "VXT" label is checked with IsVxt25, so other
                // analyzers fail here.
                case 2 when numVxt25s == 2 && numSwitches == 0:
                {
                    // Seven slots with no Switch label; the guard has already required zero
                    // switches. "Chassis" at slot 0 is again left unchecked.
                    List<string> arch = new List<string>
                    {
                        "Chassis",
                        "VXT",
                        "VXT",
                        "uCIU",
                        "LO",
                        "Ref",
                        "uCIU"
                    };
                    // The two VXT2.5 analyzers must sit at 1 and 2, right after the chassis slot.
                    if (modules.Count != arch.Count)
                        throw new ModuleConfigurationException($"Expected {arch.Count} modules in system");
                    for (int i = 0; i < modules.Count; i++)
                    {
                        switch (arch[i])
                        {
                            case "VXT":
                                if (!modules[i].IsVxt25())
                                    throw new ModuleConfigurationException($"Expected VXT2.5, found {modules[i].Model} at Position {i}");
                                break;
                            case "uCIU":
                                if (!modules[i].IsUciu())
                                    throw new ModuleConfigurationException($"Expected uCIU, found {modules[i].Model} at Position {i}");
                                break;
                            case "LO":
                                if (!modules[i].IsLo())
                                    throw new ModuleConfigurationException($"Expected LO, found {modules[i].Model} at Position {i}");
                                break;
                            case "Ref":
                                if (!modules[i].IsReference())
                                    throw new ModuleConfigurationException($"Expected Reference, found {modules[i].Model} at Position {i}");
                                break;
                        }
                    }
                    // The uCIUs at 3 and 6 share the LO at 4, with the Ref at 5 between them.
                    yield return GenHeadController(modules, 3, 4);
                    yield return GenHeadController(modules, 6, 4);
                    yield break;
                }
                // Single-head layouts begin here. The uCIU is always at 3 and its LO at 4, except
                // in the VXT2.5 layout.
                case 1 when numVxts == 1 && numVxt25s == 0:
                {
                    // Six slots for one analyzer, one switch and one head. The guard's numVxt25s
                    // of 0 keeps any IsVxt25 module out of this layout.
                    List<string> arch = new List<string>
                    {"Chassis",
                     "VXT2",
                     "Switch",
                     "uCIU",
                     "LO",
                     "Ref"
                    };
                    // Six modules exactly, so a one-head chassis with any extra module, such as a
                    // second switch, fails here rather than trying the next case.
                    if (modules.Count != arch.Count)
                        throw new ModuleConfigurationException($"Expected {arch.Count} modules in system");
                    for (int i = 0; i < modules.Count; i++)
                    {
                        switch (arch[i])
                        {
                            case "VXT2":
                                if (!modules[i].IsVxt())
                                    throw new ModuleConfigurationException($"Expected VXT, found {modules[i].Model} at Position {i}");
                                break;
                            case "Switch":
                                if (!modules[i].IsSwitch())
                                    throw new ModuleConfigurationException($"Expected Switch, found {modules[i].Model} at Position {i}");
                                break;
                            case "uCIU":
                                if (!modules[i].IsUciu())
                                    throw new ModuleConfigurationException($"Expected uCIU, found {modules[i].Model} at Position {i}");
                                break;
                            case "LO":
                                if (!modules[i].IsLo())
                                    throw new ModuleConfigurationException($"Expected LO, found {modules[i].Model} at Position {i}");
                                break;
                            case "Ref":
                                if (!modules[i].IsReference())
                                    throw new ModuleConfigurationException($"Expected Reference, found {modules[i].Model} at Position {i}");
                                break;
                        }
                    }
                    yield return GenHeadController(modules, 3, 4);
                    yield break;
                }
                // This must stay ahead of the next case. Both match one uCIU with two
                // analyzers, and only the switch count of four picks this
                // ten-slot layout. Moving it later would route such a chassis to the seven-slot
                // check, which then fails on length.
                case 1 when numVxts == 2 && numSwitches == 4:
                {
                    // Ten slots: the single head at 3 and 4, then a second analyzer followed by
                    // three switches. With the switch at 2, that makes the four switches the guard
                    // asks for.
                    List<string> arch = new List<string>
                    {"Chassis",
                     "VXT2",
                     "Switch",
                     "uCIU",
                     "LO",
                     "Ref",
                     "VXT2",
                     "Switch",
                     "Switch",
                     "Switch"
                    };
                    if (modules.Count != arch.Count)
                        throw new ModuleConfigurationException($"Expected {arch.Count} modules in system");
                    for (int i = 0; i < modules.Count; i++)
                    {
                        switch (arch[i])
                        {
                            case "VXT2":
                                if (!modules[i].IsVxt())
                                    throw new ModuleConfigurationException($"Expected VXT, found {modules[i].Model} at Position {i}");
                                break;
                            case "Switch":
                                if (!modules[i].IsSwitch())
                                    throw new ModuleConfigurationException($"Expected Switch, found {modules[i].Model} at Position {i}");
                                break;
                            case "uCIU":
                                if (!modules[i].IsUciu())
                                    throw new ModuleConfigurationException($"Expected uCIU, found {modules[i].Model} at Position {i}");
                                break;
                            case "LO":
                                if (!modules[i].IsLo())
                                    throw new ModuleConfigurationException($"Expected LO, found {modules[i].Model} at Position {i}");
                                break;
                            case "Ref":
                                if (!modules[i].IsReference())
                                    throw new ModuleConfigurationException($"Expected Reference, found {modules[i].Model} at Position {i}");
                                break;
                        }
                    }
                    // Only the one uCIU gets a controller. The second analyzer and the extra
                    // switches are checked but not paired with anything.
                    yield return GenHeadController(modules, 3, 4);
                    yield break;
                }
                // Reached for two analyzers when the switch count is not four.
                case 1 when numVxts == 2 && numVxt25s == 0:
                {
                    // Seven slots: the six-slot layout plus one trailing analyzer. The guard does
                    // not fix the switch count, but the slot check still requires a switch at 2.
                    List<string> arch = new List<string>
                    {"Chassis",
                     "VXT2",
                     "Switch",
                     "uCIU",
                     "LO",
                     "Ref",
                     "VXT2"
                    };
                    // Any switch count other than four lands here, and only a list of exactly
                    // seven passes.
                    if (modules.Count != arch.Count)
                        throw new ModuleConfigurationException($"Expected {arch.Count} modules in system");
                    for (int i = 0; i < modules.Count; i++)
                    {
                        switch (arch[i])
                        {
                            case "VXT2":
                                if (!modules[i].IsVxt())
                                    throw new ModuleConfigurationException($"Expected VXT, found {modules[i].Model} at Position {i}");
                                break;
                            case "Switch":
                                if (!modules[i].IsSwitch())
                                    throw new ModuleConfigurationException($"Expected Switch, found {modules[i].Model} at Position {i}");
                                break;
                            case "uCIU":
                                if (!modules[i].IsUciu())
                                    throw new ModuleConfigurationException($"Expected uCIU, found {modules[i].Model} at Position {i}");
                                break;
                            case "LO":
                                if (!modules[i].IsLo())
                                    throw new ModuleConfigurationException($"Expected LO, found {modules[i].Model} at Position {i}");
                                break;
                            case "Ref":
                                if (!modules[i].IsReference())
                                    throw new ModuleConfigurationException($"Expected Reference, found {modules[i].Model} at Position {i}");
                                break;
                        }
                    }
                    yield return GenHeadController(modules, 3, 4);
                    yield break;
                }
                // Five slots, the smallest layout. It has no Switch label, matching the guard's
                // switch count of 0.
                case 1 when numVxt25s == 1 && numSwitches == 0:
                {
                    List<string> arch = new List<string>
                    {"Chassis",
                     "VXT",
                     "uCIU",
                     "LO",
                     "Ref"
                    };
                    if (modules.Count != arch.Count)
                        throw new ModuleConfigurationException($"Expected {arch.Count} modules in system");
                    for (int i = 0; i < modules.Count; i++)
                    {
                        switch (arch[i])
                        {
                            case "VXT":
                                if (!modules[i].IsVxt25())
                                    throw new ModuleConfigurationException($"Expected VXT2.5, found {modules[i].Model} at Position {i}");
                                break;
                            case "uCIU":
                                if (!modules[i].IsUciu())
                                    throw new ModuleConfigurationException($"Expected uCIU, found {modules[i].Model} at Position {i}");
                                break;
                            case "LO":
                                if (!modules[i].IsLo())
                                    throw new ModuleConfigurationException($"Expected LO, found {modules[i].Model} at Position {i}");
                                break;
                            case "Ref":
                                if (!modules[i].IsReference())
                                    throw new ModuleConfigurationException($"Expected Reference, found {modules[i].Model} at Position {i}");
                                break;
                        }
                    }
                    // The one controller pairs the uCIU at 2 with the LO at 3.
                    yield return GenHeadController(modules, 2, 3);
                    yield break;
                }
            }

            // Runs only when no layout guard matched. Sections come from SplitIntoSections with
            // IsVxt as its test. ToList stores them so the count and index below work and the
            // splitting runs once.
            var chunks = modules.SplitIntoSections(x => x.IsVxt()).ToList();
            for (int i = 0; i < chunks.Count;i++)
            {
                var chunk  = chunks[i];
                var ucius = chunk.Where(x => x.IsUciu()).ToList();
                // Only the first section may hold more than one uCIU. Two or more in any later
                // section throws, possibly after earlier controllers have already been yielded.
                if (ucius.Count > 1 && i > 0) throw new ModuleConfigurationException("Multiple heads only supported on TRX1");
                // index is where the LO search starts for the next uCIU in this section. It resets
                // to 0 for each new section.
                int index = 0;
                foreach (var ciu in ucius)
                {
                    var headController = new HeadController
                    {
                        Model = ciu.Model,
                        VisaAddress = ciu.ResourceName
                    };
                    // Placeholder only. It is read only when loFound is true, and by then it has
                    // been replaced by a real LO.
                    var lo = new Module();
                    bool loFound = false;
                    // Scans forward from index for the first LO in the section. index is set to
                    // the LO's own position, not past it, so the next uCIU's scan stops on the
                    // same LO. As a result, every uCIU in a section is paired with that section's
                    // first LO, whether it sits before or after the uCIU.
                    for (int j = index; j < chunk.Count; j++)
                    {
                        if (chunk[j].IsLo())
                        {
                            lo = chunk[j];
                            loFound = true;
                            index = j;
                            break;
                        }
                    }
                    // A section that holds a uCIU but no LO ends enumeration with an exception
                    // naming that uCIU's model and resource name.
                    if (loFound)
                    {
                        headController.Lo = new Lo
                        {
                            Model = lo.Model,
                            VisaAddress = lo.ResourceName
                        };
                    }
                    else
                        throw new ModuleConfigurationException($"No LO module found for {ciu.Model} at {ciu.ResourceName}");

                    // Yielded one at a time, unlike the fixed layouts, so a caller may already
                    // hold earlier controllers when a later section throws.
                    yield return headController;
                }
                // Once a section with several uCIUs has been handled, which the check above allows
                // only for the first section, the loop stops and later sections are never read. A
                // first section with one uCIU or none lets the loop go on.
                if (ucius.Count > 1) break;
            }
        }
        
    }
}

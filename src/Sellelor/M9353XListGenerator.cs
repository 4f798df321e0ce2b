/*
 * Turns an ordered list of discovered modules into HeadController records, each pairing a uCIU
 * module's model and VISA address with those of an LO module. GenerateHeadControllerList first
 * counts VXT and uCIU modules. Six known count pairs each select a fixed slot template, which is
 * checked position by position before heads are built from hard-coded indices through
 * GenHeadController. Any other combination goes to a generic pass that splits the list into
 * sections by IsVxt and pairs each uCIU with an LO from its own section. The method uses yield, so
 * none of this work runs until a caller enumerates the result.
 */
using System.Collections.Generic;
using System.Linq;
using HeadConfigurator;

namespace Sellelor
{
    /// <summary>
    /// Has no fields, so each call to GenerateHeadControllerList depends only on the list passed
    /// in.
    /// </summary>
    public class M9353XListGenerator
    {
        public M9353XListGenerator(int numPortsPerCiu = 1)
        {
        }


        /// <summary>
        /// Builds one head from two slot indices: its model and address come from
        /// modules[uCiuPosition], and the LO's come from modules[loPosition]. The indices are not
        /// checked here, so callers pass only slots already confirmed by a template check, which
        /// also guarantees the list is long enough.
        /// </summary>
        private static HeadController GenHeadController(IReadOnlyList<Discovery.Module> modules, int uCiuPosition, int loPosition)
        {
            return new HeadController
            {
                Model = modules[uCiuPosition].Model,
                VisaAddress = modules[uCiuPosition].ResourceName,
                Lo = new Lo
                {
                    Model = modules[loPosition].Model,
                    VisaAddress = modules[loPosition].ResourceName
                }
            };
        }

        /// <summary>
        /// Validation errors surface on the first MoveNext, not at the call. In a fixed layout
        /// every slot is checked before the first head is yielded, while the generic pass can yield
        /// some heads and then throw.
        /// </summary>
        public IEnumerable<HeadController> GenerateHeadControllerList(List<Discovery.Module> modules)
        {
            // Both counts cover every entry, including the slots that templates label Chassis or
            // Ref.
            var vxtCount = modules.Count(x => x.IsVxt());
            var uciuCount = modules.Count(x => x.IsUciu());

            // The uCIU count is the switch value and the VXT count is the guard. For example, 2
            // uCIU with 4 VXT takes the two-by-two template, while 2 uCIU with 3 VXT matches no
            // case and reaches the generic pass below.
            switch (uciuCount)
            {
                case 4 when vxtCount == 4:
                    // Template for four uCIU and four VXT: fourteen slots, with uCIUs at 3, 5, 9
                    // and 11, LOs at 4 and 10, and the reference at 7. "Chassis" matches no case
                    // in the check below, so slot 0 may hold any module.
                    List<string> expectedModules4x4 = new List<string>{
                        "Chassis",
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
                    // The exact-length check comes first, so the positional loop and the
                    // hard-coded indices below never read past the end of either list.
                    if (modules.Count != expectedModules4x4.Count)
                    {
                        throw new M9353AModuleConfigurationException($"Expected {expectedModules4x4.Count} modules in system");
                    }
                    for (int i = 0; i < modules.Count; i++)
                    {
                        // Each template label maps to one Is predicate, and the check stops at the
                        // first bad slot. For example, a switch at slot 3 here reports "Expected
                        // uCIU, found" with its model and "at Position 3", using zero-based
                        // positions.
                        switch (expectedModules4x4[i])
                        {
                            case "VXT2":
                                if (!modules[i].IsVxt())
                                {
                                    throw new M9353AModuleConfigurationException($"Expected VXT, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "Switch":
                                if (!modules[i].IsSwitch())
                                {
                                    throw new M9353AModuleConfigurationException($"Expected Switch, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "uCIU":
                                if (!modules[i].IsUciu())
                                {
                                    throw new M9353AModuleConfigurationException($"Expected uCIU, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "LO":
                                if (!modules[i].IsLo())
                                {
                                    throw new M9353AModuleConfigurationException($"Expected LO, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "Ref":
                                if (!modules[i].IsReference())
                                {
                                    throw new M9353AModuleConfigurationException($"Expected Reference, found {modules[i].Model} at Position {i}");
                                }
                                break;
                        }
                    }
                    // Each LO serves two heads: the uCIUs at 3 and 5 use the LO at 4, and the
                    // uCIUs at 9 and 11 use the LO at 10, giving four heads in that order.
                    yield return GenHeadController(modules, 3, 4);
                    yield return GenHeadController(modules, 5, 4);
                    yield return GenHeadController(modules, 9, 10);
                    yield return GenHeadController(modules, 11, 10);                   
                    // Each fixed layout ends with yield break, so it never falls through to the
                    // generic pass after the switch.
                    yield break;
                case 3 when vxtCount == 3:
                    // Thirteen slots for three uCIU and three VXT: uCIUs at 5, 8 and 11, LOs at 6
                    // and 12, and the reference at 7.
                    var expectedModules3x2 = new List<string>{
                        "Chassis",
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
                    if (modules.Count != expectedModules3x2.Count)
                    {
                        throw new M9353AModuleConfigurationException($"Expected {expectedModules3x2.Count} modules in system");
                    }
                    for (int i = 0; i < modules.Count; i++)
                    {
                        switch (expectedModules3x2[i])
                        {
                            case "VXT2":
                                if (!modules[i].IsVxt())
                                {
                                    throw new M9353AModuleConfigurationException($"Expected VXT, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "Switch":
                                if (!modules[i].IsSwitch())
                                {
                                    throw new M9353AModuleConfigurationException($"Expected Switch, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "uCIU":
                                if (!modules[i].IsUciu())
                                {
                                    throw new M9353AModuleConfigurationException($"Expected uCIU, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "LO":
                                if (!modules[i].IsLo())
                                {
                                    throw new M9353AModuleConfigurationException($"Expected LO, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "Ref":
                                if (!modules[i].IsReference())
                                {
                                    throw new M9353AModuleConfigurationException($"Expected Reference, found {modules[i].Model} at Position {i}");
                                }
                                break;
                        }
                    }
                    // Yields three heads: the uCIUs at 5 and 8 share the LO at 6, and the uCIU at
                    // 11 uses the LO at 12.
                    yield return GenHeadController(modules, 5, 6);
                    yield return GenHeadController(modules, 8, 6);
                    yield return GenHeadController(modules, 11, 12);
                    yield break;
                case 2 when vxtCount == 2:
                    // Nine slots for two uCIU and two VXT: uCIUs at 5 and 8, the LO at 6 between
                    // them, and the reference at 7.
                    var expectedModules2x1 = new List<string>{
                        "Chassis",
                        "VXT2",
                        "Switch",
                        "VXT2",
                        "Switch",
                        "uCIU",
                        "LO",
                        "Ref",
                        "uCIU"
                    };
                    if (modules.Count != expectedModules2x1.Count)
                    {
                        // From this layout down, mismatches raise ModuleConfigurationException
                        // rather than M9353AModuleConfigurationException, so a handler has to
                        // catch that type to see them.
                        throw new ModuleConfigurationException($"Expected {expectedModules2x1.Count} modules in system");
                    }
                    for (int i = 0; i < modules.Count; i++)
                    {
                        switch (expectedModules2x1[i])
                        {
                            case "VXT2":
                                if (!modules[i].IsVxt())
                                {
                                    throw new ModuleConfigurationException($"Expected VXT, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "Switch":
                                if (!modules[i].IsSwitch())
                                {
                                    throw new ModuleConfigurationException($"Expected Switch, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "uCIU":
                                if (!modules[i].IsUciu())
                                {
                                    throw new ModuleConfigurationException($"Expected uCIU, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "LO":
                                if (!modules[i].IsLo())
                                {
                                    throw new ModuleConfigurationException($"Expected LO, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "Ref":
                                if (!modules[i].IsReference())
                                {
                                    throw new ModuleConfigurationException($"Expected Reference, found {modules[i].Model} at Position {i}");
                                }
                                break;
                        }
                    }
                    // Two heads, both using the LO at slot 6.
                    yield return GenHeadController(modules, 5, 6);
                    yield return GenHeadController(modules, 8, 6);                    
                    yield break;
                case 2 when vxtCount == 4:
                    // The same first nine slots as the two-by-one template, plus VXT modules at 9
                    // and 10. The heads produced are identical, and the extra VXTs only lengthen
                    // the template.
                    var expectedModules2x2 = new List<string>
                    {
                        "Chassis",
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
                    if (modules.Count != expectedModules2x2.Count)
                    {
                        throw new ModuleConfigurationException($"Expected {expectedModules2x2.Count} modules in system");
                    }
                    for (int i = 0; i < modules.Count; i++)
                    {
                        switch (expectedModules2x2[i])
                        {
                            case "VXT2":
                                if (!modules[i].IsVxt())
                                {
                                    throw new ModuleConfigurationException($"Expected VXT, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "Switch":
                                if (!modules[i].IsSwitch())
                                {
                                    throw new ModuleConfigurationException($"Expected Switch, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "uCIU":
                                if (!modules[i].IsUciu())
                                {
                                    throw new ModuleConfigurationException($"Expected uCIU, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "LO":
                                if (!modules[i].IsLo())
                                {
                                    throw new ModuleConfigurationException($"Expected LO, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "Ref":
                                if (!modules[i].IsReference())
                                {
                                    throw new ModuleConfigurationException($"Expected Reference, found {modules[i].Model} at Position {i}");
                                }
                                break;
                        }
                    }
                    yield return GenHeadController(modules, 5, 6);
                    yield return GenHeadController(modules, 8, 6);
                    yield break;
                case 1 when vxtCount == 1:
                    // Six slots for one uCIU and one VXT: uCIU at 3, LO at 4 and the reference at
                    // 5.
                    var expectedModules1x1 = new List<string>
                    {
                        "Chassis",
                        "VXT2",
                        "Switch",
                        "uCIU",
                        "LO",
                        "Ref"
                    };
                    if (modules.Count != expectedModules1x1.Count)
                    {
                        throw new ModuleConfigurationException($"Expected {expectedModules1x1.Count} modules in system");
                    }
                    for (int i = 0; i < modules.Count; i++)
                    {
                        switch (expectedModules1x1[i])
                        {
                            case "VXT2":
                                if (!modules[i].IsVxt())
                                {
                                    throw new ModuleConfigurationException($"Expected VXT, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "Switch":
                                if (!modules[i].IsSwitch())
                                {
                                    throw new ModuleConfigurationException($"Expected Switch, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "uCIU":
                                if (!modules[i].IsUciu())
                                {
                                    throw new ModuleConfigurationException($"Expected uCIU, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "LO":
                                if (!modules[i].IsLo())
                                {
                                    throw new ModuleConfigurationException($"Expected LO, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "Ref":
                                if (!modules[i].IsReference())
                                {
                                    throw new ModuleConfigurationException($"Expected Reference, found {modules[i].Model} at Position {i}");
                                }
                                break;
                        }
                    }
                    // A single head built from the uCIU at 3 and the LO at 4.
                    yield return GenHeadController(modules, 3, 4);
                    yield break;
                case 1 when vxtCount == 2:
                    // The one-by-one template plus one more VXT at slot 6; it yields the same
                    // single head from slots 3 and 4.
                    var expectedModules1x2 = new List<string>
                    {
                        "Chassis",
                        "VXT2",
                        "Switch",
                        "uCIU",
                        "LO",
                        "Ref",
                        "VXT2"
                    };
                    if (modules.Count != expectedModules1x2.Count)
                    {
                        throw new ModuleConfigurationException($"Expected {expectedModules1x2.Count} modules in system");
                    }
                    for (int i = 0; i < modules.Count; i++)
                    {
                        switch (expectedModules1x2[i])
                        {
                            case "VXT2":
                                if (!modules[i].IsVxt())
                                {
                                    throw new ModuleConfigurationException($"Expected VXT, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "Switch":
                                if (!modules[i].IsSwitch())
                                {
                                    throw new ModuleConfigurationException($"Expected Switch, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "uCIU":
                                if (!modules[i].IsUciu())
                                {
                                    throw new ModuleConfigurationException($"Expected uCIU, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "LO":
                                if (!modules[i].IsLo())
                                {
                                    throw new ModuleConfigurationException($"Expected LO, found {modules[i].Model} at Position {i}");
                                }
                                break;
                            case "Ref":
                                if (!modules[i].IsReference())
                                {
                                    throw new ModuleConfigurationException($"Expected Reference, found {modules[i].Model} at Position {i}");
                                }
                                break;
                        }
                    }
                    yield return GenHeadController(modules, 3, 4);
                    yield break;
            }

            // Generic pass for every count pair not matched above. Sections come from
            // SplitIntoSections with IsVxt as the predicate and are handled in order. Each uCIU
            // found in a section becomes one head, and a section with no uCIU yields nothing.
            var chunks = modules.SplitIntoSections(x=> x.IsVxt()).ToList();
            for (var i = 0; i < chunks.Count; i++)
            {
                var chunk = chunks[i];
                // A uCIU is paired only with an LO from the same section, never with one from a
                // neighbouring section.
                var ucius = chunk.Where(x => x.IsUciu()).ToList();

                // Only the first section may carry more than one uCIU. For example, two uCIUs in
                // the second section throw, after any heads from the first section have already
                // been yielded.
                if (ucius.Count > 1 && i > 0)
                {
                    throw new M9353AModuleConfigurationException("Multiple heads only supported on TRX1");
                }
                // Start position of the LO scan inside the section; it carries over from one uCIU
                // to the next in the same section.
                var index = 0;
                foreach (var uciu in ucius)
                {
                    var head = new HeadController
                    {
                        Model = uciu.Model,
                        VisaAddress = uciu.ResourceName
                    };
                    var lo = new Discovery.Module();
                    var assigned = false;
                    // Scans forward from index for the first LO in the section, whatever position
                    // the uCIU itself holds.
                    for (var j = index; j < chunk.Count; j++)
                    {
                        if (!chunk[j].IsLo())
                        {
                            continue;
                        }
                        lo = chunk[j];
                        assigned = true;
                        // index becomes the LO's own position and the next scan starts there
                        // inclusively, so every later uCIU in this section finds the same LO. For
                        // example, a section laid out as VXT, uCIU, LO, uCIU pairs both uCIUs with
                        // the LO at position 2.
                        index = j;
                        break;
                    }


                    if (assigned)
                    {
                        head.Lo = new Lo
                        {
                            Model = lo.Model,
                            VisaAddress = lo.ResourceName
                        };
                    }
                    else
                    {
                        // A uCIU with no LO from index onward ends enumeration with this
                        // exception, and heads already yielded from earlier sections stay with the
                        // caller.
                        throw new M9353AModuleConfigurationException($"No LO module found for {uciu.Model} at {uciu.ResourceName}");
                    }
                    // Each head is yielded as soon as its LO is bound, so a caller may act on it
                    // before a later uCIU or section fails.
                    yield return head;
                }

                // After a section with several uCIUs, enumeration stops, so later sections are
                // never examined, not even by the single-uCIU rule above. Since only the first
                // section may hold several, this ends the pass after that section.
                if (ucius.Count > 1)
                {
                    yield break;
                }
            }
        }
    }
}

using System;
using Sellelor.Discovery;

namespace Sellelor.Example
{
    /// <summary>
    /// Finds the PXI modules, prints each one, then prints the head controllers paired from them,
    /// each uCIU with its LO.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var modules = new ModuleDiscovery().Refresh(true);

            Console.WriteLine("Modules:");
            foreach (var module in modules)
            {
                Console.WriteLine($"  chassis {module.ChassisNo}, slot {module.SlotNo}: {module.Model} {module.ResourceName}");
            }

            Console.WriteLine("Head controllers:");
            foreach (var head in new UCiuListGenerator().GenerateHeadControllerList(modules))
            {
                Console.WriteLine($"  {head.Model} {head.VisaAddress} with LO {head.Lo.Model} {head.Lo.VisaAddress}");
            }
        }
    }
}

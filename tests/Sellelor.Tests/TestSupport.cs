/*
 * Helpers shared by the test classes: unique temporary folders, synthetic module lists, access to
 * the model value in the registry, small config fixtures, and readers that turn the written XML
 * back into comparable strings. The static constructor points Mono's registry at a new temporary
 * folder before any registry access, so the registry tests never touch a real machine's settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using HeadConfigurator;
using Microsoft.Win32;
using Sellelor.Discovery;
using Xunit;

// The tests share environment variables, the registry, the console and fixed file paths.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sellelor.Tests
{
    internal static class TestSupport
    {
        /// <summary>
        /// Every test class reaches TestSupport through NewFolder in a field initializer, so this
        /// runs before any test opens the registry.
        /// </summary>
        static TestSupport()
        {
            // Mono reads this once, at the first registry access.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
        }

        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so every call makes a distinct
            // folder. Folders are not deleted afterwards.
            var path = Path.Combine(Path.GetTempPath(), "sellelor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Modules in slot order, one a model, each with a resource name of its own.
        /// </summary>
        public static List<Module> Modules(params string[] models)
        {
            // Modules("M9410A", "M9155C") gives slots "1" and "2" with resources
            // "PXI0::1::M9410A::INSTR" and "PXI0::2::M9155C::INSTR". The index keeps names unique
            // when a model repeats.
            return models.Select((model, i) => new Module
            {
                Model = model,
                ResourceName = $"PXI0::{i + 1}::{model}::INSTR",
                SlotNo = (i + 1).ToString(),
                ChassisNo = "1"
            }).ToList();
        }

        public static string RegistryModel()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Keysight\S910x"))
            {
                // The null-conditional returns null when the key is missing, which the tests read
                // as "no model written".
                return key?.GetValue("Model") as string;
            }
        }

        public static void ClearRegistryModel()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Keysight\S910x", true))
            {
                // The key is opened writable, and passing false means a missing value is ignored
                // instead of throwing.
                key?.DeleteValue("Model", false);
            }
        }

        public static string WriteAppConfig(string folder, string key)
        {
            var path = Path.Combine(folder, key + ".exe.config");
            // The second entry lets a test check that a tweak changes only its own key and keeps
            // the other one as "kept".
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n" +
                $"    <add key=\"{key}\" value=\"old\" />\n    <add key=\"Other\" value=\"kept\" />\n" +
                "  </appSettings>\n</configuration>\n");
            return path;
        }

        public static string AppSetting(string path, string key)
        {
            // SingleOrDefault throws if the key appears twice, so a tweak that adds a duplicate
            // entry also fails.
            return XDocument.Load(path).Descendants("add").SingleOrDefault(x => (string) x.Attribute("key") == key)?.Attribute("value")?.Value;
        }

        public static string WriteXapps(string folder)
        {
            var path = Path.Combine(folder, "M941xAModules.config");
            // The fixture holds no FrequencyConversion element, so any one FrequencyConversions
            // finds was added by the configurator.
            File.WriteAllText(path, "<ArrayOfAnyType>\n  <anyType>\n    <Name>M9410A</Name>\n  </anyType>\n</ArrayOfAnyType>\n");
            return path;
        }

        public static int FrequencyConversions(string path)
        {
            return XDocument.Load(path).Descendants("FrequencyConversion").Count();
        }

        /// <summary>
        /// Each head controller as "uCIU resource > LO resource".
        /// </summary>
        public static List<string> Pairs(IEnumerable<HeadController> heads)
        {
            return heads.Select(x => x.VisaAddress + " > " + x.Lo.VisaAddress).ToList();
        }

        public static List<string> HeadFile(string path)
        {
            using (var reader = File.OpenRead(path))
            {
                // Reads the file back with the same XmlSerializer contract it was written with, so
                // a malformed head file throws here.
                return Pairs((List<HeadController>) new XmlSerializer(typeof(List<HeadController>)).Deserialize(reader));
            }
        }

        /// <summary>
        /// A switch routing file's ports, each as "ClientPort|HeadPath|SwitchIn|SwitchOut".
        /// </summary>
        public static List<string> Ports(XDocument doc, string list)
        {
            // A missing child casts to a null string, which string.Join writes as empty, giving
            // "9||COM2|C1-SW2-CH2". A missing list returns an empty list.
            return doc.Root.Element(list)?.Elements("Port")
                .Select(p => string.Join("|", new[] { "ClientPort", "HeadPath", "SwitchIn", "SwitchOut" }.Select(n => (string) p.Element(n))))
                .ToList() ?? new List<string>();
        }

        public static string Resource(XDocument doc)
        {
            return (string) doc.Root.Element("AssemblyRef").Element("resource");
        }
    }
}

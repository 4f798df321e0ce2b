/*
 * Checks single configuration steps on their own: XappsConfigurator adds a missing element only
 * once, AppConfigTweaker edits only a key that already exists, NetworkConfigurator rejects an
 * unknown adapter name, and the IPAddress extensions apply a subnet mask.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static Sellelor.Tests.TestSupport;

namespace Sellelor.Tests
{
    public class StepRulesTests
    {
        private readonly string folder = NewFolder();

        [Fact]
        public void XappsAddsFrequencyConversionOnceToEachAnyTypeThatLacksIt()
        {
            var path = Path.Combine(folder, "M941xAModules.config");
            // A lacks a FrequencyConversion and B has one, so the first Config adds one, making 2,
            // and the second finds both present and adds nothing.
            File.WriteAllText(path,
                "<ArrayOfAnyType>\n  <anyType>\n    <Name>A</Name>\n  </anyType>\n  <anyType>\n    <Name>B</Name>\n" +
                "    <FrequencyConversion>\n      <AssemblyRef>x</AssemblyRef>\n    </FrequencyConversion>\n  </anyType>\n</ArrayOfAnyType>\n");
            var xapps = new XappsConfigurator(path);

            xapps.Config();
            Assert.Equal(2, FrequencyConversions(path));
            xapps.Config();
            Assert.Equal(2, FrequencyConversions(path));
        }

        [Fact]
        public void AppConfigTweakerChangesOnlyAnExistingSetting()
        {
            var path = WriteAppConfig(folder, "CiuType");

            new AppConfigTweaker(path, "CiuType", "uCIU").Config();
            // A missing key throws NullReferenceException and the key is not added, as the
            // assertions on the file then show.
            Assert.Throws<NullReferenceException>(() => new AppConfigTweaker(path, "Missing", "x").Config());

            Assert.Equal("uCIU", AppSetting(path, "CiuType"));
            // The file's other setting keeps its value.
            Assert.Equal("kept", AppSetting(path, "Other"));
            Assert.Null(AppSetting(path, "Missing"));
        }

        [Fact]
        public void GetIdFromNetworkNameRefusesAnUnknownAdapter()
        {
            var error = Assert.Throws<Exception>(() => new NetworkConfigurator().GetIdFromNetworkName("no-such-adapter"));
            Assert.Equal("Network Adapter does not exist with this name: no-such-adapter", error.Message);
        }

        [Fact]
        public void IpAddressExtensionsWorkOnTheMaskedBytes()
        {
            var mask = System.Net.IPAddress.Parse("255.255.255.0");
            var address = System.Net.IPAddress.Parse("192.0.2.77");

            Assert.Equal("192.0.2.255", address.GetBroadcastAddress(mask).ToString());
            Assert.Equal("192.0.2.0", address.GetNetworkAddress(mask).ToString());
            Assert.True(System.Net.IPAddress.Parse("192.0.2.5").IsInSameSubnet(address, mask));
            Assert.False(System.Net.IPAddress.Parse("192.0.3.5").IsInSameSubnet(address, mask));
            // An IPv6 address of 16 bytes against a 4-byte mask is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => System.Net.IPAddress.IPv6Loopback.GetBroadcastAddress(mask));
        }
    }
}

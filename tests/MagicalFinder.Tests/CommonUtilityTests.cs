using System.Collections.Generic;
using MagicalFinder.Shared;
using Xunit;

namespace MagicalFinder.Tests
{
    /// <summary>
    /// The code each CommonUtility check returns for valid input and for each kind of invalid input.
    /// </summary>
    public class CommonUtilityTests
    {
        private readonly CommonUtility cu = new CommonUtility();

        [Theory]
        [InlineData("NAS-01", false, 0)]
        [InlineData("", false, 1)]
        [InlineData("-NAS", false, 1)]
        [InlineData("NAS_01", false, 2)]
        [InlineData("ABCDEFGHIJKLMNO", false, 3)]
        [InlineData("ABCDEFGHIJKLMNO", true, 0)]
        [InlineData("あい-b", true, 0)]
        [InlineData("あいうえおか", true, 3)]
        public void CheckDeviceName(string name, bool windows, byte code)
        {
            Assert.Equal(code, cu.CheckDeviceName(name, windows));
        }

        [Theory]
        [InlineData("", false, 0)]
        [InlineData("W-G", false, 0)]
        [InlineData("-WG", false, 1)]
        [InlineData("W.G", false, 2)]
        [InlineData("ワーク", false, 2)]
        [InlineData("W-G", true, 2)]
        [InlineData("ABCDEFGHIJKLMNOP", false, 3)]
        public void CheckWorkGroup(string workgroup, bool windows, byte code)
        {
            Assert.Equal(code, cu.CheckWorkGroup(workgroup, windows));
        }

        [Theory]
        [InlineData("192.168.11.5", "192.168.11.1", 0)]
        [InlineData("192.168.11", "192.168.11.1", 1)]
        [InlineData("0.0.0.0", "192.168.11.1", 2)]
        [InlineData("192.168.11.9", "192.168.11.1", 3)]
        [InlineData("192.168.11.1", "192.168.11.1", 4)]
        [InlineData("192.168.11.0", "192.168.11.1", 5)]
        [InlineData("192.168.11.255", "192.168.11.1", 6)]
        [InlineData("192.168.11.5", "192.168.12.1", 7)]
        public void CheckIPAddress(string address, string gateway, byte code)
        {
            Assert.Equal(code, cu.CheckIPAddress(address, new List<string> { "192.168.11.9" }, "255.255.255.0", gateway));
        }

        [Theory]
        [InlineData("255.255.255.0", 0)]
        [InlineData("255.255", 1)]
        [InlineData("255.0.255.0", 2)]
        public void CheckSubnetMask(string mask, byte code)
        {
            Assert.Equal(code, cu.CheckSubnetMask(mask));
        }

        [Theory]
        [InlineData("192.168.11.1", 0)]
        [InlineData("0.0.0.0", 0)]
        [InlineData("gateway", 1)]
        [InlineData("192.168.11.0", 2)]
        [InlineData("192.168.11.255", 3)]
        public void CheckDefaultGateway(string gateway, byte code)
        {
            Assert.Equal(code, cu.CheckDefaultGateway(gateway, "255.255.255.0"));
        }

        [Theory]
        [InlineData("8.8.8.8", true, 0)]
        [InlineData("dns", true, 1)]
        [InlineData("0.0.0.0", true, 2)]
        [InlineData("0.0.0.0", false, 0)]
        [InlineData("192.168.11.255", false, 3)]
        public void CheckDNS(string dns, bool primary, byte code)
        {
            Assert.Equal(code, cu.CheckDNS(dns, "255.255.255.0", primary));
        }

        [Theory]
        [InlineData("2400:1::5", 0)]
        [InlineData("2400:1::zz", 1)]
        [InlineData("fe80::5", 2)]
        [InlineData("2001:db8::5", 2)]
        [InlineData("2400:1:0::9", 3)]
        [InlineData("2400:1::1", 4)]
        [InlineData("fd00::53", 5)]
        public void CheckIPv6Address(string address, byte code)
        {
            Assert.Equal(code, cu.CheckIPv6Address(address, new List<string> { "2400:1::9" }, "2400:1::1", new List<string> { "fd00::53", "" }));
        }

        [Theory]
        [InlineData("64", 0)]
        [InlineData("129", 1)]
        [InlineData("-1", 1)]
        [InlineData("x", 1)]
        public void CheckIPv6AddressPrefix(string prefix, byte code)
        {
            Assert.Equal(code, cu.CheckIPv6AddressPrefix(prefix));
        }

        [Theory]
        [InlineData("fe80::1", 0)]
        [InlineData("2400:1::1", 0)]
        [InlineData("gw", 1)]
        [InlineData("ff02::1", 2)]
        public void CheckIPv6DefaultGateway(string gateway, byte code)
        {
            Assert.Equal(code, cu.CheckIPv6DefaultGateway(gateway));
        }

        [Theory]
        [InlineData("2400:1::53", true, 0)]
        [InlineData("dns", true, 1)]
        [InlineData("fe80::1", true, 2)]
        [InlineData("::", true, 2)]
        [InlineData("::", false, 0)]
        public void CheckIPv6DNS(string dns, bool primary, byte code)
        {
            Assert.Equal(code, cu.CheckIPv6DNS(dns, primary));
        }

        [Theory]
        [InlineData("192.168.11.20", true)]
        [InlineData("192.168.12.20", false)]
        public void CheckDeviceIPv4Address(string device, bool same)
        {
            Assert.Equal(same, cu.CheckDeviceIPv4Address("192.168.11.2", "255.255.255.0", device));
        }
    }
}

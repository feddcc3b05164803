/*
 * Checks each CommonUtility validator against rows that give one valid input and then one input
 * per error kind. The expected value is the enum member cast to byte, because each check returns a
 * byte code. The network-dependent checks use fixed context values: a /24 mask, a list of
 * addresses already sent, and a gateway or DNS list. A row only reaches its intended error when
 * every earlier check in the validator passes. Because xUnit builds a new class object per row,
 * each row gets its own CommonUtility.
 */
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

        /// <summary>
        /// An empty name fails on its first character, like a leading hyphen. An underscore is
        /// rejected anywhere. The same 15 letters are too long without the Windows flag but pass
        /// with it. With the flag, six kana are too long while two kana plus "-b" pass, so the
        /// Windows limit weighs kana more heavily than ASCII letters.
        /// </summary>
        [Theory]
        [InlineData("NAS-01", false, (byte)CommonUtility.ERRCODE_DEVNAME.NONE)]
        [InlineData("", false, (byte)CommonUtility.ERRCODE_DEVNAME.HEADINVCHAR)]
        [InlineData("-NAS", false, (byte)CommonUtility.ERRCODE_DEVNAME.HEADINVCHAR)]
        [InlineData("NAS_01", false, (byte)CommonUtility.ERRCODE_DEVNAME.INVCHAR)]
        [InlineData("ABCDEFGHIJKLMNO", false, (byte)CommonUtility.ERRCODE_DEVNAME.CHARLENOVR)]
        [InlineData("ABCDEFGHIJKLMNO", true, (byte)CommonUtility.ERRCODE_DEVNAME.NONE)]
        [InlineData("あい-b", true, (byte)CommonUtility.ERRCODE_DEVNAME.NONE)]
        [InlineData("あいうえおか", true, (byte)CommonUtility.ERRCODE_DEVNAME.CHARLENOVR)]
        public void CheckDeviceName(string name, bool windows, byte code)
        {
            Assert.Equal(code, cu.CheckDeviceName(name, windows));
        }

        /// <summary>
        /// An empty workgroup is accepted. A hyphen is allowed in the middle without the Windows
        /// flag but rejected with it. A dot and kana are invalid characters, and 16 letters exceed
        /// the length limit.
        /// </summary>
        [Theory]
        [InlineData("", false, (byte)CommonUtility.ERRCODE_WORKGROUP.NONE)]
        [InlineData("W-G", false, (byte)CommonUtility.ERRCODE_WORKGROUP.NONE)]
        [InlineData("-WG", false, (byte)CommonUtility.ERRCODE_WORKGROUP.HEADINVCHAR)]
        [InlineData("W.G", false, (byte)CommonUtility.ERRCODE_WORKGROUP.INVCHAR)]
        [InlineData("ワーク", false, (byte)CommonUtility.ERRCODE_WORKGROUP.INVCHAR)]
        [InlineData("W-G", true, (byte)CommonUtility.ERRCODE_WORKGROUP.INVCHAR)]
        [InlineData("ABCDEFGHIJKLMNOP", false, (byte)CommonUtility.ERRCODE_WORKGROUP.CHARLENOVR)]
        public void CheckWorkGroup(string workgroup, bool windows, byte code)
        {
            Assert.Equal(code, cu.CheckWorkGroup(workgroup, windows));
        }

        [Theory]
        [InlineData("192.168.11.5", "192.168.11.1", (byte)CommonUtility.ERRCODE_IPV4ADDR.NONE)]
        [InlineData("192.168.11", "192.168.11.1", (byte)CommonUtility.ERRCODE_IPV4ADDR.INPUTFAILED)]
        [InlineData("0.0.0.0", "192.168.11.1", (byte)CommonUtility.ERRCODE_IPV4ADDR.INVALIDADDR)]
        [InlineData("192.168.11.9", "192.168.11.1", (byte)CommonUtility.ERRCODE_IPV4ADDR.SAMESENDADDR)]
        [InlineData("192.168.11.1", "192.168.11.1", (byte)CommonUtility.ERRCODE_IPV4ADDR.SAMEGATEWAY)]
        [InlineData("192.168.11.0", "192.168.11.1", (byte)CommonUtility.ERRCODE_IPV4ADDR.SAMENETADDR)]
        [InlineData("192.168.11.255", "192.168.11.1", (byte)CommonUtility.ERRCODE_IPV4ADDR.SAMEBROADCASTADDR)]
        [InlineData("192.168.11.5", "192.168.12.1", (byte)CommonUtility.ERRCODE_IPV4ADDR.DIFFERENTGATEWAYNETWORK)]
        public void CheckIPAddress(string address, string gateway, byte code)
        {
            Assert.Equal(code, cu.CheckIPAddress(address, new List<string> { "192.168.11.9" }, "255.255.255.0", gateway));
        }

        [Theory]
        [InlineData("255.255.255.0", (byte)CommonUtility.ERRCODE_IPV4SUBNET.NONE)]
        [InlineData("255.255", (byte)CommonUtility.ERRCODE_IPV4SUBNET.INPUTFAILED)]
        [InlineData("255.0.255.0", (byte)CommonUtility.ERRCODE_IPV4SUBNET.INVALIDADDR)]
        public void CheckSubnetMask(string mask, byte code)
        {
            Assert.Equal(code, cu.CheckSubnetMask(mask));
        }

        [Theory]
        [InlineData("192.168.11.1", (byte)CommonUtility.ERRCODE_IPV4GATEWAY.NONE)]
        [InlineData("0.0.0.0", (byte)CommonUtility.ERRCODE_IPV4GATEWAY.NONE)]
        [InlineData("gateway", (byte)CommonUtility.ERRCODE_IPV4GATEWAY.INPUTFAILED)]
        [InlineData("192.168.11.0", (byte)CommonUtility.ERRCODE_IPV4GATEWAY.SAMENETADDR)]
        [InlineData("192.168.11.255", (byte)CommonUtility.ERRCODE_IPV4GATEWAY.SAMEBROADCASTADDR)]
        public void CheckDefaultGateway(string gateway, byte code)
        {
            Assert.Equal(code, cu.CheckDefaultGateway(gateway, "255.255.255.0"));
        }

        [Theory]
        [InlineData("8.8.8.8", true, (byte)CommonUtility.ERRCODE_IPV4DNS.NONE)]
        [InlineData("dns", true, (byte)CommonUtility.ERRCODE_IPV4DNS.INPUTFAILED)]
        [InlineData("0.0.0.0", true, (byte)CommonUtility.ERRCODE_IPV4DNS.INVALIDADDR)]
        [InlineData("0.0.0.0", false, (byte)CommonUtility.ERRCODE_IPV4DNS.NONE)]
        [InlineData("192.168.11.255", false, (byte)CommonUtility.ERRCODE_IPV4DNS.SAMEBROADCASTADDR)]
        public void CheckDNS(string dns, bool primary, byte code)
        {
            Assert.Equal(code, cu.CheckDNS(dns, "255.255.255.0", primary));
        }

        /// <summary>
        /// Link-local and 2001:db8 addresses are both invalid. "2400:1:0::9" is written differently
        /// from the sent entry "2400:1::9" yet still matches it, so addresses are compared by
        /// value, not as text. The empty second DNS entry must not break the comparison against
        /// fd00::53.
        /// </summary>
        [Theory]
        [InlineData("2400:1::5", (byte)CommonUtility.ERRCODE_IPV6ADDR.NONE)]
        [InlineData("2400:1::zz", (byte)CommonUtility.ERRCODE_IPV6ADDR.INPUTFAILED)]
        [InlineData("fe80::5", (byte)CommonUtility.ERRCODE_IPV6ADDR.INVALIDADDR)]
        [InlineData("2001:db8::5", (byte)CommonUtility.ERRCODE_IPV6ADDR.INVALIDADDR)]
        [InlineData("2400:1:0::9", (byte)CommonUtility.ERRCODE_IPV6ADDR.SAMESENDADDR)]
        [InlineData("2400:1::1", (byte)CommonUtility.ERRCODE_IPV6ADDR.SAMEGATEWAY)]
        [InlineData("fd00::53", (byte)CommonUtility.ERRCODE_IPV6ADDR.SAMEDNS)]
        public void CheckIPv6Address(string address, byte code)
        {
            Assert.Equal(code, cu.CheckIPv6Address(address, new List<string> { "2400:1::9" }, "2400:1::1", new List<string> { "fd00::53", "" }));
        }

        /// <summary>
        /// Only a number in range passes: 64 is accepted, while 129, -1 and a non-number all give
        /// the same INVALIDPREFIX code.
        /// </summary>
        [Theory]
        [InlineData("64", (byte)CommonUtility.ERRCODE_IPV6ADDRPREFIX.NONE)]
        [InlineData("129", (byte)CommonUtility.ERRCODE_IPV6ADDRPREFIX.INVALIDPREFIX)]
        [InlineData("-1", (byte)CommonUtility.ERRCODE_IPV6ADDRPREFIX.INVALIDPREFIX)]
        [InlineData("x", (byte)CommonUtility.ERRCODE_IPV6ADDRPREFIX.INVALIDPREFIX)]
        public void CheckIPv6AddressPrefix(string prefix, byte code)
        {
            Assert.Equal(code, cu.CheckIPv6AddressPrefix(prefix));
        }

        /// <summary>
        /// Both a link-local gateway and a global gateway are accepted. The multicast address
        /// ff02::1 is rejected.
        /// </summary>
        [Theory]
        [InlineData("fe80::1", (byte)CommonUtility.ERRCODE_IPV6GATEWAY.NONE)]
        [InlineData("2400:1::1", (byte)CommonUtility.ERRCODE_IPV6GATEWAY.NONE)]
        [InlineData("gw", (byte)CommonUtility.ERRCODE_IPV6GATEWAY.INPUTFAILED)]
        [InlineData("ff02::1", (byte)CommonUtility.ERRCODE_IPV6GATEWAY.INVALIDADDR)]
        public void CheckIPv6DefaultGateway(string gateway, byte code)
        {
            Assert.Equal(code, cu.CheckIPv6DefaultGateway(gateway));
        }

        /// <summary>
        /// As with IPv4 DNS, the unspecified address "::" is rejected as a primary DNS but accepted
        /// as a secondary. A link-local DNS address is invalid in either role.
        /// </summary>
        [Theory]
        [InlineData("2400:1::53", true, (byte)CommonUtility.ERRCODE_IPV6DNS.NONE)]
        [InlineData("dns", true, (byte)CommonUtility.ERRCODE_IPV6DNS.INPUTFAILED)]
        [InlineData("fe80::1", true, (byte)CommonUtility.ERRCODE_IPV6DNS.INVALIDADDR)]
        [InlineData("::", true, (byte)CommonUtility.ERRCODE_IPV6DNS.INVALIDADDR)]
        [InlineData("::", false, (byte)CommonUtility.ERRCODE_IPV6DNS.NONE)]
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

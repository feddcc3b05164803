/*
 * Checks how APFPUtility turns reply op codes, config bytes and status bytes into icon paths, show
 * and enable flags, address indexes and auth results. Each theory runs its InlineData rows through
 * the shared `au` instance and compares each result with the expected value in that row.
 */
using MagicalFinder.Shared;
using Xunit;

namespace MagicalFinder.Tests
{
    /// <summary>
    /// The mapping rules the device list and the two device pages read.
    /// </summary>
    public class APFPUtilityTests
    {
        /// <summary>
        /// xUnit creates a new test class object for each row, so every row gets its own
        /// APFPUtility and nothing carries over from one row to the next.
        /// </summary>
        private readonly APFPUtility au = new APFPUtility();

        /// <summary>
        /// Two reply codes share the access-point icon and two share the storage icon.
        /// APF_WIFIODD_REPLY expects "", so a code with no icon has to map to an empty path, not
        /// null or an exception.
        /// </summary>
        [Theory]
        [InlineData(APFValue.APF_REPLY, "./Resources/accesspoint.png")]
        [InlineData(APFValue.APF_WRP_REPLY, "./Resources/accesspoint.png")]
        [InlineData(APFValue.APF_LANDISK_REPLY, "./Resources/storage.png")]
        [InlineData(APFValue.APF_WSS_REPLY, "./Resources/storage.png")]
        [InlineData(APFValue.APF_IPCAM_REPLY, "./Resources/ipcam.png")]
        [InlineData(APFValue.APF_RT_REPLY, "./Resources/wired_dev.png")]
        [InlineData(APFValue.APF_WIFIODD_REPLY, "")]
        public void IconPerReplyCode(byte op, string path)
        {
            Assert.Equal(path, au.ConvertOpCodeToImageFile(op));
        }

        /// <summary>
        /// Without v2 only IPv4 is expected to show, whatever cfg is. With v2, cfg 0 hides both
        /// IPv4 and IPv6, and cfg 1 shows both.
        /// </summary>
        [Theory]
        [InlineData(false, 0, true, false)]
        [InlineData(true, 0, false, false)]
        [InlineData(true, 1, true, true)]
        public void IPv4AndIPv6Visibility(bool v2, byte cfg, bool ipv4, bool ipv6)
        {
            Assert.Equal(ipv4, au.GetIPv4Visible(v2, cfg));
            Assert.Equal(ipv6, au.GetIPv6Visible(v2, cfg));
        }

        /// <summary>
        /// One expected flag covers both DHCP visibility and gateway enabling, so these two results
        /// must match for every code here. WAP shows them but locks the name; NAS enables all
        /// three.
        /// </summary>
        [Theory]
        [InlineData(APFValue.APF_RR_REPLY, false, false)]
        [InlineData(APFValue.APF_VPNBOX_REPLY, false, false)]
        [InlineData(APFValue.APF_NAS_REPLY, true, true)]
        [InlineData(APFValue.APF_WAP_REPLY, true, false)]
        public void DhcpGatewayAndNameEnabling(byte op, bool dhcpAndGateway, bool name)
        {
            Assert.Equal(dhcpAndGateway, au.GetDHCPVisible(op));
            Assert.Equal(dhcpAndGateway, au.GetDefaultGatewayEnable(op));
            Assert.Equal(name, au.GetDeviceNameEnable(op));
        }

        /// <summary>
        /// Only APF_SUCCESS counts as success and only APF_ERR_BUSY counts as busy. A wrong
        /// password is neither, so the caller can tell it apart from a retryable busy reply.
        /// </summary>
        [Theory]
        [InlineData(APFValue.APF_SUCCESS, true, false)]
        [InlineData(APFValue.APF_ERR_PASSWORD_WRONG, false, false)]
        [InlineData(APFValue.APF_ERR_BUSY, false, true)]
        public void AuthStatus(byte status, bool success, bool busy)
        {
            Assert.Equal(success, au.IsSuccessAuthStatus(status));
            Assert.Equal(busy, au.IsBusyAuthStatus(status));
        }

        /// <summary>
        /// NAS passes the encoding check only with base64 set, while LANDISK and WSS pass either
        /// way. The auto-IPv6-only expectation comes from op itself: true for every code here
        /// except NAS.
        /// </summary>
        [Theory]
        [InlineData(APFValue.APF_NAS_REPLY, false, false)]
        [InlineData(APFValue.APF_NAS_REPLY, true, true)]
        [InlineData(APFValue.APF_LANDISK_REPLY, false, true)]
        [InlineData(APFValue.APF_WSS_REPLY, false, true)]
        public void EncodeAuthenticationAndAutoIPv6Only(byte op, bool base64, bool ok)
        {
            Assert.Equal(ok, au.CheckEncodeAuthentication(op, base64));
            Assert.Equal(op != APFValue.APF_NAS_REPLY, au.GetAutoIPv6Only(op));
        }

        /// <summary>
        /// The index depends on all three inputs. For example, cfg 2 with flag 1 gives 1, and flag
        /// 2 gives 0. With cfg 0 and flag 3 the op decides: LANDISK gives 2 and NAS gives 3. An
        /// unknown flag such as 255 falls back to 0.
        /// </summary>
        [Theory]
        [InlineData(2, 1, APFValue.APF_NAS_REPLY, 1)]
        [InlineData(2, 2, APFValue.APF_NAS_REPLY, 0)]
        [InlineData(3, 2, APFValue.APF_NAS_REPLY, 2)]
        [InlineData(4, 3, APFValue.APF_NAS_REPLY, 2)]
        [InlineData(4, 2, APFValue.APF_NAS_REPLY, 0)]
        [InlineData(0, 255, APFValue.APF_NAS_REPLY, 0)]
        [InlineData(0, 3, APFValue.APF_LANDISK_REPLY, 2)]
        [InlineData(0, 3, APFValue.APF_NAS_REPLY, 3)]
        [InlineData(0, 4, APFValue.APF_NAS_REPLY, 2)]
        [InlineData(0, 1, APFValue.APF_NAS_REPLY, 1)]
        public void IPv6AddressIndex(byte cfg, byte flag, byte op, int index)
        {
            Assert.Equal(index, au.GetIPv6AddressIndex(cfg, flag, op));
        }

        [Theory]
        [InlineData(2, 1, true)]
        [InlineData(5, 1, true)]
        [InlineData(2, 2, false)]
        [InlineData(1, 1, false)]
        public void IPv6AddressEnable(byte cfg, byte flag, bool enable)
        {
            Assert.Equal(enable, au.GetIPv6AddressEnable(cfg, flag));
        }

        /// <summary>
        /// cfg and flag select both DNS indexes together. For example, cfg 2 with flag 1 gives 1
        /// for both, while flag 2 gives IPv4 0 and IPv6 2, and flag 0 gives 0 for both.
        /// </summary>
        [Theory]
        [InlineData(2, 1, 1, 1)]
        [InlineData(2, 2, 0, 2)]
        [InlineData(1, 1, 0, 1)]
        [InlineData(1, 2, 0, 0)]
        [InlineData(2, 0, 0, 0)]
        public void DnsIndexes(byte cfg, byte flag, int ipv4, int ipv6)
        {
            Assert.Equal(ipv4, au.GetIPv4DNSIndex(cfg, flag));
            Assert.Equal(ipv6, au.GetIPv6DNSIndex(cfg, flag));
        }
    }
}

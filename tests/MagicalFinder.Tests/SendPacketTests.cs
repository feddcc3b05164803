/*
 * Checks the datagrams each SendPacket send method emits. Each test captures them on its own port
 * with Wire.Capture, which collects datagrams until a 300 ms receive timeout. The tests then read
 * fixed offsets: op byte 0, transaction id bytes 1–4, MACs at 8 and 28, text at 34, password at
 * 99, "DRALENO" at 115. In v2 packets, length-prefixed tags start at byte 132.
 */
using System.Linq;
using System.Net;
using System.Text;
using MagicalFinderLib.Shared;
using Xunit;

namespace MagicalFinder.Tests
{
    /// <summary>
    /// What each Send*Packet call puts on the wire, caught by a plain UdpClient on the destination
    /// port. IPv4 goes by broadcast from 127.0.0.1.
    /// </summary>
    public class SendPacketTests
    {
        private const string AppMac = "0a:1b:2c:3d:4e:5f";
        private const string DevMac = "00:11:22:aa:bb:cc";

        /// <summary>
        /// Every IPv4 test sends to 127.0.0.1. ClientPortNumber 0xC350 shows up as the last two
        /// bytes, C3 50, of tag 5 in v2 packets.
        /// </summary>
        private static SendPacket Sender(ushort port, bool v2)
        {
            return new SendPacket { IPv4Address = "127.0.0.1", PortNumber = port, ProtocolVer2 = v2, ClientPortNumber = 0xC350 };
        }

        /// <summary>
        /// Fields are fixed-width and zero-padded, so trimming trailing NULs lets a 65-byte name
        /// field compare equal to a short string such as "FROM-PC".
        /// </summary>
        private static string Text(byte[] p, int at, int len)
        {
            return Encoding.UTF8.GetString(p, at, len).TrimEnd('\0');
        }

        /// <summary>
        /// Id 0x01020304 must appear big-endian as 01 02 03 04. A null MAC means the field is
        /// expected to be six zero bytes. "DRALENO" sits in the last 17 bytes of the 132-byte
        /// header.
        /// </summary>
        private static void AssertHeader(byte[] p, byte op, string appMac, string devMac)
        {
            Assert.Equal(op, p[0]);
            Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0x04 }, p.Skip(1).Take(4));
            Assert.Equal(appMac == null ? new byte[6] : Wire.Mac(appMac), p.Skip(8).Take(6));
            Assert.Equal(devMac == null ? new byte[6] : Wire.Mac(devMac), p.Skip(28).Take(6));
            Assert.Equal("DRALENO", Text(p, 115, 17));
        }

        [Fact]
        public void DiscoveryV1SendsThreeBareHeaders()
        {
            var got = Wire.Capture(40101, () => Sender(40101, false).SendDiscoveryPacket(0x01020304));

            // v1 discovery is sent three times, identically, and at 132 bytes has no tag section.
            Assert.Equal(3, got.Count);
            Assert.All(got, p => Assert.Equal(got[0], p));
            Assert.Equal(132, got[0].Length);
            AssertHeader(got[0], 0, null, null);
            Assert.Equal("FROM-PC", Text(got[0], 34, 65));
        }

        [Fact]
        public void DiscoveryV2OverIPv6GoesToAllNodesWithTheClientPortTag()
        {
            // The scope id of this address picks the interface Capture joins ff02::1 on.
            IPAddress local = Wire.LinkLocal();
            var sp = new SendPacket { IPv6Address = local.ToString(), IPv6Support = true, PortNumber = 40102, ProtocolVer2 = true, ClientPortNumber = 0xC350 };

            // Passing the address makes Capture bind an IPv6 socket on IPv6Any and join the
            // all-nodes group instead of listening on IPv4 Any.
            var got = Wire.Capture(40102, () => sp.SendDiscoveryPacket(0x01020304), local);

            // Each of the three copies comes back from the sending end, and again from its veth peer.
            Assert.Contains(got.Count, new[] { 3, 6 });
            Assert.All(got, p => Assert.Equal(got[0], p));
            AssertHeader(got[0], 0, null, null);
            // Tag 5: length 0x0005 counts the 3-byte tag head plus the 2-byte client port C3 50.
            Assert.Equal(new byte[] { 0x00, 0x05, 0x05, 0xC3, 0x50 }, got[0].Skip(132));
        }

        [Theory]
        [InlineData(true, true, true, new byte[] { 5, 2, 3, 4 })]
        [InlineData(false, true, false, new byte[] { 5, 3 })]
        [InlineData(false, false, true, new byte[] { 5, 4 })]
        [InlineData(false, false, false, new byte[] { 5 })]
        public void SetupWritesTheHeaderAndOnlyTheSwitchedOnTags(bool ipv6On, bool ipv4DnsOn, bool ipv6DnsOn, byte[] tags)
        {
            // Port 8080 is expected as 1F 90 right after the three IPv4 addresses, at offsets
            // 26–27.
            var got = Wire.Capture(40103, () => Sender(40103, true).SendSetupPacket(0x01020304, 1, AppMac, "192.168.11.5", "255.255.255.0", "192.168.11.1", 8080, DevMac, "NAS1@WG", "0A1B2",
                2, "fe80::1/64", "2001:db8::5/64", "fe80::fe", ipv6On,
                2, "192.168.11.2", "192.168.11.3", ipv4DnsOn,
                1, "2001:db8::53", "2001:db8::54", ipv6DnsOn));

            byte[] p = got[0];
            AssertHeader(p, 2, AppMac, DevMac);
            Assert.Equal(1, p[7]);
            Assert.Equal(new byte[] { 192, 168, 11, 5, 255, 255, 255, 0, 192, 168, 11, 1, 0x1F, 0x90 }, p.Skip(14).Take(14));
            Assert.Equal("NAS1@WG", Text(p, 34, 65));
            // The odd-length hex string "0A1B2" is expected as 0A 1B 20 00, so the last digit
            // lands in a high nibble.
            Assert.Equal(new byte[] { 0x0A, 0x1B, 0x20, 0 }, p.Skip(99).Take(4));

            var seen = new System.Collections.Generic.List<byte>();
            // Each tag begins with a big-endian length that includes its own 3-byte head, so
            // adding it moves i to the next tag.
            for (int i = 132; i < p.Length; i += (p[i] << 8) | p[i + 1])
            {
                seen.Add(p[i + 2]);
                if (p[i + 2] == 2)
                {
                    // Tag 2 is 54 bytes long. The link-local address is at i+4, prefix 64 at i+20
                    // and the global address right after it.
                    Assert.Equal(54, p[i + 1]);
                    Assert.Equal(IPAddress.Parse("fe80::1").GetAddressBytes(), p.Skip(i + 4).Take(16));
                    Assert.Equal(64, p[i + 20]);
                    Assert.Equal(IPAddress.Parse("2001:db8::5").GetAddressBytes(), p.Skip(i + 21).Take(16));
                }
                if (p[i + 2] == 3)
                {
                    // Tag 3: 12 = 3 head bytes + count 2 + two 4-byte IPv4 DNS addresses.
                    Assert.Equal(new byte[] { 0, 12, 3, 2, 192, 168, 11, 2, 192, 168, 11, 3 }, p.Skip(i).Take(12));
                }
                if (p[i + 2] == 4)
                {
                    // Tag 4 holds 3 + 1 + 16 + 16 = 36 bytes, so the second DNS address starts at
                    // i+20.
                    Assert.Equal(36, p[i + 1]);
                    Assert.Equal(IPAddress.Parse("2001:db8::54").GetAddressBytes(), p.Skip(i + 20).Take(16));
                }
            }
            // Tag 5 ends every list, so it is written whatever the switches are; the others appear
            // only when switched on, in order 2, 3, 4.
            Assert.Equal(tags, seen);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AuthPutsThePasswordInItsFieldOrBase64InTheName(bool encode)
        {
            var got = Wire.Capture(40104, () => Sender(40104, false).SendAuthPacket(0x01020304, AppMac, DevMac, "NAS1@WG", "secret", encode));

            byte[] p = got[0];
            AssertHeader(p, 3, AppMac, DevMac);
            // With encode on, Base64 of "secret" replaces the name and the password field stays
            // empty.
            Assert.Equal(encode ? "c2VjcmV0" : "NAS1@WG", Text(p, 34, 65));
            Assert.Equal(encode ? "" : "secret", Text(p, 99, 16));
            Assert.Equal(132, p.Length);
        }

        [Theory]
        [InlineData(false, "n0nce-1secret")]
        [InlineData(true, "n0nce-1c2VjcmV0")]
        public void DigestAuthPutsMd5OfNonceAndSecretInThePasswordField(bool encode, string hashed)
        {
            var got = Wire.Capture(40107, () => Sender(40107, true).SendDigestAuthPacket(0x01020304, AppMac, DevMac, "NAS1@WG", "n0nce-1", "secret", encode));

            byte[] p = got[0];
            AssertHeader(p, 3, AppMac, DevMac);
            Assert.Equal("NAS1@WG", Text(p, 34, 65));
            // The MD5 input is the nonce followed by the secret, or by its Base64 form when encode
            // is on. The 16-byte digest fills offsets 99–114.
            Assert.Equal(System.Security.Cryptography.MD5.HashData(Encoding.ASCII.GetBytes(hashed)), p.Skip(99).Take(16));
            Assert.Equal(new byte[] { 0x00, 0x05, 0x05, 0xC3, 0x50 }, p.Skip(132));
        }

        [Fact]
        public void UnlockSendsFromPcAndTheAsciiPassword()
        {
            var got = Wire.Capture(40105, () => Sender(40105, true).SendUnlockPacket(0x01020304, AppMac, DevMac, "A0A1"));

            byte[] p = got[0];
            AssertHeader(p, 4, AppMac, DevMac);
            Assert.Equal("FROM-PC", Text(p, 34, 65));
            // Unlock writes the password as ASCII text, unlike the advanced-data packets below.
            Assert.Equal("A0A1", Text(p, 99, 16));
            Assert.Equal(new byte[] { 0x00, 0x05, 0x05, 0xC3, 0x50 }, p.Skip(132));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AdvancedDataWritesMethodModeAndData(bool set)
        {
            var sp = Sender(40106, false);
            var got = Wire.Capture(40106, () =>
            {
                if (set)
                    sp.SendSetAdvancedDataPacket(0x01020304, 0, AppMac, "192.168.11.5", "255.255.255.0", "192.168.11.1", 80, DevMac, "A0A1", 0x0102, 7, new byte[] { 9, 8, 7 });
                else
                    sp.SendQueryAdvancedDataPacket(0x01020304, 0, AppMac, "192.168.11.5", "255.255.255.0", "192.168.11.1", 80, DevMac, "A0A1", 0x0102, 7);
            });

            byte[] p = got[0];
            AssertHeader(p, (byte)(set ? 9 : 8), AppMac, DevMac);
            Assert.Equal(new byte[] { 192, 168, 11, 5 }, p.Skip(14).Take(4));
            // Method 0x0102 is big-endian at 34–35 and mode 7 is at 36. Data follows at 37 and is
            // left zero for a query.
            Assert.Equal(new byte[] { 0x01, 0x02, 7 }, p.Skip(34).Take(3));
            Assert.Equal(set ? new byte[] { 9, 8, 7 } : new byte[3], p.Skip(37).Take(3));
            // Here "A0A1" is parsed as hex into bytes A0 A1, with the rest of the field zero.
            Assert.Equal(new byte[] { 0xA0, 0xA1, 0 }, p.Skip(99).Take(3));
        }
    }
}

/*
 * Opens a ReceivePacket on its own port in each test, sends reply packets built with Wire to that
 * port, and reads back the parsed APFPStruct records from the receiver's queues. Wire.Wait takes
 * records from the queue chosen by its bool, and getAPFPStructList reads the same queues directly;
 * a read removes the records it returns. Each receiver is disposed by using or by an explicit
 * Dispose call, so its socket is closed before the test ends.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using MagicalFinderLib.Shared;
using Xunit;

namespace MagicalFinder.Tests
{
    /// <summary>
    /// Reply bytes sent to the port a ReceivePacket opened, and what comes out of its queue.
    /// </summary>
    public class ReceivePacketTests
    {
        /// <summary>
        /// Replies with this all-zero app MAC are the ones returned when the queue is read with
        /// true; any other app MAC goes to the false queue.
        /// </summary>
        private const string Zero = "00:00:00:00:00:00";

        /// <summary>
        /// Builds the tag section that ReplyComesBackParsedWithEveryTag expects to be fully parsed.
        /// The offsets set here match the fields that test asserts.
        /// </summary>
        private static byte[] AllTags()
        {
            // Tag 1 block: bytes 0–4 are read as the IPv4, IPv4 DNS, IPv6, IPv6 DNS and name
            // config bytes. The product name starts at offset 5, and bytes 38, 40 and 42 come back
            // as firmware major 1, minor 2 and build 3.
            var cap = new byte[47];
            cap[0] = 3; cap[1] = 2; cap[2] = 4; cap[3] = 1; cap[4] = 1;
            Encoding.ASCII.GetBytes("LS-X").CopyTo(cap, 5);
            cap[38] = 1; cap[40] = 2; cap[42] = 3;
            // Tag 2 block: an on flag, then the link-local address with prefix 64, the global
            // address with prefix 48, and the gateway address.
            var ipv6 = new byte[51];
            ipv6[0] = 1;
            IPAddress.Parse("fe80::5").GetAddressBytes().CopyTo(ipv6, 1);
            ipv6[17] = 64;
            IPAddress.Parse("2001:db8::5").GetAddressBytes().CopyTo(ipv6, 18);
            ipv6[34] = 48;
            IPAddress.Parse("fe80::1").GetAddressBytes().CopyTo(ipv6, 35);
            // Tag 4 block: byte 0 is read back as apfp_ipv6_dns_set_flag (2), followed by the
            // primary and secondary IPv6 DNS addresses.
            var ipv6dns = new byte[33];
            ipv6dns[0] = 2;
            IPAddress.Parse("2001:db8::53").GetAddressBytes().CopyTo(ipv6dns, 1);
            IPAddress.Parse("2001:db8::54").GetAddressBytes().CopyTo(ipv6dns, 17);
            return Wire.Tag(1, cap)
                .Concat(Wire.Tag(2, ipv6))
                .Concat(Wire.Tag(3, 1, 8, 8, 8, 8, 8, 8, 4, 4))
                .Concat(Wire.Tag(4, ipv6dns))
                .Concat(Wire.Tag(5, 0xC3, 0x50))
                .Concat(Wire.Tag(6, Encoding.ASCII.GetBytes("n0nce-1"))).ToArray();
        }

        [Fact]
        public void ReplyComesBackParsedWithEveryTag()
        {
            using (var rp = new ReceivePacket { ProtocolVer2 = true })
            {
                rp.OpenSocket(40201);
                Wire.Send(Wire.Reply(0x15, 0x01020304, Zero, "NAS1@WG", AllTags()), 40201);

                // Single() also shows the reply was queued exactly once.
                APFPStruct r = Wire.Wait(rp, true).Single();

                Assert.Equal(0x15, r.apfp_op);
                Assert.Equal(0x01020304u, r.apfp_xid);
                Assert.Equal(1, r.apfp_flags);
                Assert.Equal(Zero, r.apfp_app_mac);
                Assert.Equal("192.168.11.5", r.apfp_dev_addr);
                Assert.Equal("255.255.255.0", r.apfp_dev_mask);
                Assert.Equal("192.168.11.1", r.apfp_dev_gw);
                Assert.Equal(8080, r.apfp_httppt);
                Assert.Equal("00:11:22:aa:bb:cc", r.apfp_mac);
                Assert.Equal("NAS1@WG", r.apfp_dev_name);
                Assert.Equal("A0340E142F4991D7C39F7F2044B543E8", r.apfp_password);
                // The five config bytes compare as bytes and the firmware numbers as ushort, so
                // the boxed types have to match as well as the values.
                Assert.Equal(new object[] { (byte)3, (byte)2, (byte)4, (byte)1, (byte)1, "LS-X", (ushort)1, (ushort)2, (ushort)3 },
                    new object[] { r.apfp_ipv4_cfg, r.apfp_ipv4_dns_cfg, r.apfp_ipv6_cfg, r.apfp_ipv6_dns_cfg, r.apfp_name_cfg, r.apfp_product_name, r.apfp_fw_major_ver, r.apfp_fw_minor_ver, r.apfp_fw_build_num });
                Assert.True(r.apfp_ipv6_on);
                // Each address comes back as text, with its prefix length added after a slash; the
                // gateway has no prefix.
                Assert.Equal(new[] { "fe80::5/64", "2001:db8::5/48", "fe80::1" }, new[] { r.apfp_ipv6_link_local_addr, r.apfp_ipv6_global_addr, r.apfp_ipv6_gateway_addr });
                Assert.True(r.apfp_ipv4_dns_on);
                Assert.Equal(new[] { "8.8.8.8", "8.8.4.4" }, new[] { r.apfp_ipv4_dns_primary_dns_addr, r.apfp_ipv4_dns_secondary_dns_addr });
                Assert.True(r.apfp_ipv6_dns_on);
                Assert.Equal(2, r.apfp_ipv6_dns_set_flag);
                Assert.Equal(new[] { "2001:db8::53", "2001:db8::54" }, new[] { r.apfp_ipv6_dns_primary_dns_addr, r.apfp_ipv6_dns_secondary_dns_addr });
                Assert.Equal("n0nce-1", r.apfp_digestauth_nonce);
            }
        }

        /// <summary>
        /// Reading an empty queue returns null, not an empty list. After "A" is taken from the
        /// false queue, that queue reads as null again, so every read drains what it returns.
        /// </summary>
        [Fact]
        public void QueueSplitsByAppMacAndEmptiesToNull()
        {
            using (var rp = new ReceivePacket())
            {
                rp.OpenSocket(40202);
                Assert.Null(rp.getAPFPStructList(true));

                Wire.Send(Wire.Reply(0x15, 2, Zero, "B"), 40202);
                Wire.Send(Wire.Reply(0x15, 1, "0a:1b:2c:3d:4e:5f", "A"), 40202);

                Assert.Equal("A", Wire.Wait(rp, false).Single().apfp_dev_name);
                Assert.Equal("B", rp.getAPFPStructList(true).Single().apfp_dev_name);
                Assert.Null(rp.getAPFPStructList(false));
            }
        }

        /// <summary>
        /// Six request op codes and one reply cut to 131 bytes are all sent before "LAST". Single()
        /// then shows that none of those seven packets was queued.
        /// </summary>
        [Fact]
        public void RequestsAndShortPacketsAreDropped()
        {
            using (var rp = new ReceivePacket())
            {
                rp.OpenSocket(40203);
                foreach (byte op in new byte[] { 0, 2, 3, 4, 8, 9 })
                {
                    Wire.Send(Wire.Reply(op, 1, Zero, "REQ"), 40203);
                }
                Wire.Send(Wire.Reply(0x15, 1, Zero, "SHORT").Take(131).ToArray(), 40203);
                Wire.Send(Wire.Reply(0x15, 1, Zero, "LAST"), 40203);

                Assert.Equal("LAST", Wire.Wait(rp, true).Single().apfp_dev_name);
            }
        }

        /// <summary>
        /// An unknown tag placed before a valid tag 3 stops tag parsing at that point: the record
        /// is still queued with its name, but the IPv4 DNS from the following tag stays off.
        /// </summary>
        [Fact]
        public void UnknownTagEndsTheTagParseButKeepsTheRecord()
        {
            using (var rp = new ReceivePacket { ProtocolVer2 = true })
            {
                rp.OpenSocket(40204);
                Wire.Send(Wire.Reply(0x15, 1, Zero, "N", Wire.Tag(0x7F, 0), Wire.Tag(3, 1, 8, 8, 8, 8, 8, 8, 4, 4)), 40204);

                APFPStruct r = Wire.Wait(rp, true).Single();
                Assert.Equal("N", r.apfp_dev_name);
                Assert.False(r.apfp_ipv4_dns_on);
            }
        }

        /// <summary>
        /// For op 10, bytes from offset 34 are read as a two-byte method read as 0x0102, a one-byte
        /// mode (7), and then the data. The data array always has 62 bytes, padded with zeros, and
        /// the device name is left null.
        /// </summary>
        [Fact]
        public void AdvancedDataAnswerCarriesMethodModeAndData()
        {
            using (var rp = new ReceivePacket())
            {
                rp.OpenSocket(40206);
                byte[] reply = Wire.Reply(10, 1, "0a:1b:2c:3d:4e:5f", "");
                new byte[] { 0x01, 0x02, 7, 9, 8 }.CopyTo(reply, 34);
                Wire.Send(reply, 40206);

                APFPStruct r = Wire.Wait(rp, false).Single();
                Assert.Equal(0x0102, r.apfp_adv_method);
                Assert.Equal(7, r.apfp_adv_mode);
                Assert.Equal(new byte[] { 9, 8, 0 }, r.apfp_adv_data.Take(3));
                Assert.Equal(62, r.apfp_adv_data.Length);
                Assert.Null(r.apfp_dev_name);
            }
        }

        /// <summary>
        /// Opens and disposes receivers on one port 20 times. It counts NullReferenceExceptions
        /// raised from any type whose full name contains ReceivePacket. The first sleep lets
        /// exceptions from shutdown pass, and the counter is then reset. A receive loop still
        /// running after Dispose would keep throwing during the second wait.
        /// </summary>
        [Fact]
        public void DisposeRightAfterOpenLeavesNoReceiveLoopRunning()
        {
            int spins = 0;
            EventHandler<FirstChanceExceptionEventArgs> count = (s, e) =>
            {
                if (e.Exception is NullReferenceException && e.Exception.TargetSite?.DeclaringType?.FullName?.Contains(nameof(ReceivePacket)) == true)
                    Interlocked.Increment(ref spins);
            };
            AppDomain.CurrentDomain.FirstChanceException += count;
            try
            {
                for (int i = 0; i < 20; i++)
                {
                    var rp = new ReceivePacket();
                    rp.OpenSocket(40207);
                    rp.Dispose();
                }
                Thread.Sleep(200);
                Interlocked.Exchange(ref spins, 0);
                Thread.Sleep(300);
                Assert.Equal(0, spins);
            }
            finally
            {
                // Removing the handler in finally keeps it from counting exceptions after the
                // test, even when an assert fails.
                AppDomain.CurrentDomain.FirstChanceException -= count;
            }
        }

        [Fact]
        public void IPv6ReceiverJoinsAllNodes()
        {
            IPAddress local = Wire.LinkLocal();
            using (var rp = new ReceivePacket { IPv6Support = true, ProtocolVer2 = true })
            {
                rp.OpenSocket(40205);
                // The link-local scope ID chooses the interface the ff02::1 packet is sent on,
                // because a link-local multicast address is ambiguous without one.
                Wire.Send(Wire.Reply(0x15, 7, Zero, "V6"), 40205, new IPAddress(Wire.AllNodes.GetAddressBytes(), local.ScopeId));

                // The packet arrives on both veth ends, and the socket joined ff02::1 on each.
                Assert.All(Wire.Wait(rp, true), r => Assert.Equal((7u, "V6"), (r.apfp_xid, r.apfp_dev_name)));
            }
        }
    }
}

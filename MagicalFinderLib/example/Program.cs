// The library's short example. It plays the caller's part against the devices reachable from the
// address on its command line: discovery over IPv4 (and IPv6) v2, authentication as the program
// does it, a change of the first device's IPv4 address, advanced data, unlock, and a v1 discovery.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using MagicalFinderLib.Shared;

namespace MagicalFinderLib.Example
{
    class Program
    {
        private const string AppMac = "02:00:5e:10:00:fe";

        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: example ADDRESS PASSWORD NEW-IPV4-ADDRESS [IPV6-LINK-LOCAL-ADDRESS]");
                return 2;
            }
            string address = args[0], password = args[1], newAddress = args[2];
            string linkLocal = args.Length > 3 ? args[3] : null;

            // The receive sockets open as MainPage opens them: IPv6 v2 on 51166, IPv4 v2 on the next port.
            using (var v6 = new ReceivePacket { IPv6Support = true, ProtocolVer2 = true })
            using (var v4 = new ReceivePacket { ProtocolVer2 = true })
            {
                v6.OpenSocket(51166);
                v4.OpenSocket(51167);
                var sp = new SendPacket { IPv4Address = address, PortNumber = 51165, ProtocolVer2 = true, ClientPortNumber = 51167 };

                List<APFPStruct> found = Discover(sp, v4, v6, linkLocal);
                if (found.Count == 0)
                {
                    Console.WriteLine("no device found");
                    return 1;
                }
                APFPStruct device = found[0];

                string key;
                byte status = Authenticate(sp, v4, device, password, out key);
                Console.WriteLine("auth {0}: status {1}", device.apfp_mac, status);
                if (status == 0)
                {
                    uint xid = Xid();
                    sp.SendSetupPacket(xid, (byte)device.apfp_flags, AppMac, newAddress, device.apfp_dev_mask, device.apfp_dev_gw, device.apfp_httppt, device.apfp_mac, device.apfp_dev_name, key,
                        0, null, null, null, false, 0, null, null, false, 0, null, null, false);
                    APFPStruct answer = Answer(v4, xid, device);
                    Console.WriteLine("setup {0}: {1}", device.apfp_mac, answer == null ? "no answer" : "status " + answer.apfp_authstatus);
                }

                device = Discover(sp, v4, v6, null).FirstOrDefault(d => d.apfp_mac == device.apfp_mac) ?? device;
                Console.WriteLine("address of {0} now {1}", device.apfp_mac, device.apfp_dev_addr);

                uint qxid = Xid();
                sp.SendQueryAdvancedDataPacket(qxid, (byte)device.apfp_flags, AppMac, device.apfp_dev_addr, device.apfp_dev_mask, device.apfp_dev_gw, device.apfp_httppt, device.apfp_mac, null, 0, 0);
                APFPStruct adv = Answer(v4, qxid, device);
                Console.WriteLine("advanced data: {0}", adv == null ? "no answer"
                    : string.Format("method {0}, mode {1}, data {2}", adv.apfp_adv_method, adv.apfp_adv_mode, BitConverter.ToString(adv.apfp_adv_data.Take(8).ToArray())));

                sp.SendUnlockPacket(Xid(), AppMac, device.apfp_mac, device.apfp_password);
                Console.WriteLine("unlock sent");
            }

            // Protocol v1: the bare header to ports 51065 and 65, answered on the same ports.
            using (var v1New = new ReceivePacket())
            using (var v1Old = new ReceivePacket())
            {
                v1New.OpenSocket(51065);
                v1Old.OpenSocket(65);
                uint xid = Xid();
                new SendPacket { IPv4Address = address, PortNumber = 51065 }.SendDiscoveryPacket(xid);
                new SendPacket { IPv4Address = address, PortNumber = 65 }.SendDiscoveryPacket(xid);
                Thread.Sleep(500);
                foreach (var rp in new[] { v1New, v1Old })
                {
                    foreach (APFPStruct d in (rp.getAPFPStructList(true) ?? new List<APFPStruct>()).Where(d => d.apfp_xid == xid).GroupBy(d => d.apfp_mac).Select(g => g.First()))
                    {
                        Console.WriteLine("v1 found: {0} {1} {2}", d.apfp_dev_name, d.apfp_dev_addr, d.apfp_mac);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Sends discovery over IPv4 (and IPv6 from the link-local address) and prints each device
        /// that answered this xid, once per MAC and receive socket.
        /// </summary>
        private static List<APFPStruct> Discover(SendPacket sp, ReceivePacket v4, ReceivePacket v6, string linkLocal)
        {
            uint xid = Xid();
            sp.SendDiscoveryPacket(xid);
            if (linkLocal != null)
            {
                new SendPacket { IPv6Address = linkLocal, IPv6Support = true, PortNumber = 51165, ProtocolVer2 = true, ClientPortNumber = 51166 }.SendDiscoveryPacket(xid);
            }
            Thread.Sleep(500);

            var found = new List<APFPStruct>();
            foreach (var rp in new[] { v4, v6 })
            {
                foreach (APFPStruct d in (rp.getAPFPStructList(true) ?? new List<APFPStruct>()).Where(d => d.apfp_xid == xid).GroupBy(d => d.apfp_mac).Select(g => g.First()))
                {
                    found.Add(d);
                    Console.WriteLine("found ({0}): {1} ({2}) IPv4 {3} IPv6 {4} MAC {5} firmware {6}.{7}.{8}", rp == v4 ? "IPv4" : "IPv6",
                        d.apfp_dev_name, d.apfp_product_name, d.apfp_dev_addr, d.apfp_ipv6_global_addr, d.apfp_mac, d.apfp_fw_major_ver, d.apfp_fw_minor_ver, d.apfp_fw_build_num);
                }
            }
            return found;
        }

        /// <summary>
        /// Authenticates as CommunicationHelper.PasswordCheck does: an empty request first, then
        /// digest when a nonce comes back, else plain or Base64 as the device's password field says.
        /// </summary>
        private static byte Authenticate(SendPacket sp, ReceivePacket rp, APFPStruct device, string password, out string key)
        {
            key = null;
            uint xid = Xid();
            sp.SendAuthPacket(xid, AppMac, device.apfp_mac, "", "", false);
            APFPStruct first = Answer(rp, xid, device);
            if (first == null) return 0xFF;
            if (first.apfp_authstatus != 1)
            {
                key = first.apfp_password;
                return first.apfp_authstatus;
            }

            bool encode = device.apfp_password == "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF";
            xid = Xid();
            if (!string.IsNullOrEmpty(first.apfp_digestauth_nonce))
            {
                sp.SendDigestAuthPacket(xid, AppMac, device.apfp_mac, device.apfp_dev_name, first.apfp_digestauth_nonce, password, encode);
            }
            else
            {
                sp.SendAuthPacket(xid, AppMac, device.apfp_mac, device.apfp_dev_name, password, encode);
            }
            APFPStruct answer = Answer(rp, xid, device);
            if (answer == null) return 0xFF;
            key = answer.apfp_password;
            return answer.apfp_authstatus;
        }

        /// <summary>
        /// Waits up to five seconds for the device's answer to this xid, addressed to this app MAC.
        /// </summary>
        private static APFPStruct Answer(ReceivePacket rp, uint xid, APFPStruct device)
        {
            for (int i = 0; i < 50; i++)
            {
                Thread.Sleep(100);
                APFPStruct answer = (rp.getAPFPStructList(false) ?? new List<APFPStruct>())
                    .LastOrDefault(d => d.apfp_xid == xid && d.apfp_mac == device.apfp_mac && d.apfp_app_mac == AppMac);
                if (answer != null) return answer;
            }
            return null;
        }

        private static uint Xid()
        {
            return BitConverter.ToUInt32(RandomNumberGenerator.GetBytes(4), 0);
        }
    }
}

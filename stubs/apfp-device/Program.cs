// Stand-in for an APFP network device: no real device speaks APFP on these machines. It is written
// from this repository's callers only: the request layout that SendPacket writes and the reply
// layout that ReceivePacket reads (see the library sources). It keeps one device's state and
// answers discovery, auth (plain, Base64 and digest), setup, unlock and advanced data from it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace ApfpDevice
{
    /// <summary>
    /// One device's state, as its replies report it and setup changes it.
    /// </summary>
    class DeviceState
    {
        public byte ReplyCode = 0x15;
        public byte[] Mac = { 0x02, 0x00, 0x5E, 0x10, 0x00, 0x01 };
        public string Name = "STANDIN@WORKGROUP";
        public byte Flags = 1;                      // 0 DHCP on, 1 DHCP off
        public IPAddress Address, Mask = IPAddress.Parse("255.0.0.0"), Gateway = IPAddress.Any;
        public ushort HttpPort = 80;
        public byte IPv4DnsFlag = 2;
        public IPAddress IPv4Dns1 = IPAddress.Parse("127.0.0.53"), IPv4Dns2 = IPAddress.Any;
        public byte IPv6Flag = 1;
        public IPAddress IPv6LinkLocal = IPAddress.Parse("fe80::5eff:fe10:1"), IPv6Global = IPAddress.Parse("fd00::15"), IPv6Gateway = IPAddress.Parse("fe80::1");
        public byte IPv6LinkLocalPrefix = 64, IPv6GlobalPrefix = 64;
        public byte IPv6DnsFlag = 1;
        public IPAddress IPv6Dns1 = IPAddress.Parse("fd00::53"), IPv6Dns2 = IPAddress.IPv6Any;
        public string ProductName = "APFP-STANDIN";
        public ushort[] Firmware = { 1, 0, 1 };
        public string Password = "password";
        public bool Base64;
        public bool Digest;
        public ushort AdvMethod;
        public byte AdvMode;
        public byte[] AdvData = new byte[62];
        public byte[] SessionKey;
        public byte[] LockedBy;
        public Dictionary<string, string> Nonces = new Dictionary<string, string>();
    }

    class Program
    {
        private const byte APF_DISCOVERY = 0, APF_SETUP = 2, APF_AUTH = 3, APF_UNLOCK = 4;
        private const byte APF_QUERY_ADVANCED_DATA = 8, APF_SET_ADVANCED_DATA = 9, APF_REPLY_ADVANCED_DATA = 10;
        private const int HEADER = 132;

        private static readonly DeviceState State = new DeviceState();
        private static readonly object LockObject = new object();
        private static readonly Queue<string> Seen = new Queue<string>();
        private static IPAddress ReplyFrom = IPAddress.Loopback;

        static int Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--address": ReplyFrom = IPAddress.Parse(args[++i]); break;
                    case "--password": State.Password = args[++i]; break;
                    case "--op": State.ReplyCode = Convert.ToByte(args[++i], args[i].StartsWith("0x") ? 16 : 10); break;
                    case "--base64": State.Base64 = true; break;
                    case "--digest": State.Digest = true; break;
                    default:
                        Console.Error.WriteLine("usage: apfp-device [--address A] [--password P] [--op CODE] [--base64] [--digest]");
                        return 2;
                }
            }
            State.Address = ReplyFrom;

            var threads = new List<Thread>();
            foreach (ushort port in new ushort[] { 51165, 51065, 65 })
            {
                Socket s = Open(AddressFamily.InterNetwork, port);
                threads.Add(Listen(s, port == 51165));
            }
            Socket v6 = Open(AddressFamily.InterNetworkV6, 51165);
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPv6InterfaceProperties p = ni.GetIPProperties().GetIPv6Properties();
                if (p != null && ni.SupportsMulticast)
                {
                    try { v6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, new IPv6MulticastOption(IPAddress.Parse("ff02::1"), p.Index)); }
                    catch (SocketException) { }
                }
            }
            threads.Add(Listen(v6, true));

            Console.WriteLine("apfp-device: {0} {1} answering from {2}{3}{4}", State.Name, FormatMac(State.Mac), ReplyFrom,
                State.Base64 ? ", base64" : "", State.Digest ? ", digest" : "");
            threads.ForEach(t => t.Join());
            return 0;
        }

        private static Socket Open(AddressFamily family, ushort port)
        {
            var s = new Socket(family, SocketType.Dgram, ProtocolType.Udp);
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            if (family == AddressFamily.InterNetworkV6)
            {
                s.DualMode = false;
                s.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.PacketInformation, true);
            }
            else
            {
                s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.PacketInformation, true);
            }
            s.Bind(new IPEndPoint(family == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, port));
            return s;
        }

        private static Thread Listen(Socket s, bool v2)
        {
            var t = new Thread(() =>
            {
                var buffer = new byte[2048];
                ushort port = (ushort)((IPEndPoint)s.LocalEndPoint).Port;
                while (true)
                {
                    EndPoint from = new IPEndPoint(s.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                    SocketFlags flags = SocketFlags.None;
                    int n = s.ReceiveMessageFrom(buffer, 0, buffer.Length, ref flags, ref from, out IPPacketInformation info);
                    if (n < HEADER)
                    {
                        continue;
                    }
                    byte[] request = buffer.Take(n).ToArray();
                    byte[] answer;
                    lock (LockObject)
                    {
                        answer = Answer(request, v2, s.AddressFamily + ":" + port);
                    }
                    if (answer == null)
                    {
                        continue;
                    }
                    // v2 answers go to the client-port tag, v1 answers to the port the request came in on.
                    ushort to = v2 ? ClientPort(request) ?? port : port;
                    Reply(answer, to, s.AddressFamily == AddressFamily.InterNetworkV6 ? info.Interface : -1);
                }
            }) { IsBackground = true };
            t.Start();
            return t;
        }

        /// <summary>
        /// The answer to one request, or null for replies, repeats and unknown op codes.
        /// </summary>
        private static byte[] Answer(byte[] q, bool v2, string listener)
        {
            byte op = q[0];
            if (op != APF_DISCOVERY && op != APF_SETUP && op != APF_AUTH && op != APF_UNLOCK && op != APF_QUERY_ADVANCED_DATA && op != APF_SET_ADVANCED_DATA)
            {
                return null;
            }
            byte[] appMac = q.Skip(8).Take(6).ToArray();
            // Every request is sent three times; each copy after the first is not answered again.
            string key = listener + "/" + BitConverter.ToString(q, 0, 14);
            if (Seen.Contains(key))
            {
                return null;
            }
            Seen.Enqueue(key);
            if (Seen.Count > 64) Seen.Dequeue();

            byte[] field = q.Skip(99).Take(16).ToArray();
            byte[] password = new byte[16];
            byte status = 0;
            byte replyOp = State.ReplyCode;
            string nonce = null;
            string app = FormatMac(appMac);

            switch (op)
            {
                case APF_DISCOVERY:
                    appMac = new byte[6];
                    if (State.Base64) password = Enumerable.Repeat((byte)0xFF, 16).ToArray();
                    break;
                case APF_AUTH:
                    if (State.LockedBy != null && !State.LockedBy.SequenceEqual(appMac))
                    {
                        status = 3;
                    }
                    else if (q.Skip(34).Take(81).All(b => b == 0))
                    {
                        status = 1;
                        if (State.Digest)
                        {
                            nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
                            State.Nonces[app] = nonce;
                        }
                    }
                    else if (PasswordMatches(q, field, app))
                    {
                        State.SessionKey = RandomNumberGenerator.GetBytes(16);
                        State.LockedBy = appMac;
                        password = State.SessionKey;
                    }
                    else
                    {
                        status = 1;
                    }
                    break;
                case APF_SETUP:
                    if (State.SessionKey != null && field.SequenceEqual(State.SessionKey))
                    {
                        TakeSetup(q);
                        State.SessionKey = null;
                        State.LockedBy = null;
                    }
                    else
                    {
                        status = 1;
                    }
                    break;
                case APF_UNLOCK:
                    State.LockedBy = null;
                    State.SessionKey = null;
                    break;
                case APF_SET_ADVANCED_DATA:
                    State.AdvMethod = (ushort)(q[34] << 8 | q[35]);
                    State.AdvMode = q[36];
                    State.AdvData = q.Skip(37).Take(62).ToArray();
                    replyOp = APF_REPLY_ADVANCED_DATA;
                    break;
                case APF_QUERY_ADVANCED_DATA:
                    replyOp = APF_REPLY_ADVANCED_DATA;
                    break;
            }

            Console.WriteLine("apfp-device: {0} op {1} xid {2:x8} from {3} -> status {4}{5}", listener, op,
                (uint)(q[1] << 24 | q[2] << 16 | q[3] << 8 | q[4]), app, status, nonce != null ? ", nonce " + nonce : "");

            var a = new List<byte>(Header(replyOp, q, status, appMac, password));
            if (v2)
            {
                a.AddRange(Tags());
                if (nonce != null) a.AddRange(Tag(0x06, Encoding.ASCII.GetBytes(nonce)));
            }
            return a.ToArray();
        }

        /// <summary>
        /// The right password: ASCII in the password field, Base64 in the name field, or MD5 over
        /// ASCII(nonce + secret) after a nonce went to that app MAC (secret plain or Base64).
        /// </summary>
        private static bool PasswordMatches(byte[] q, byte[] field, string app)
        {
            string base64 = Convert.ToBase64String(Encoding.ASCII.GetBytes(State.Password));
            if (Encoding.ASCII.GetString(field).TrimEnd('\0') == State.Password) return true;
            if (Encoding.ASCII.GetString(q, 34, 65).TrimEnd('\0') == base64) return true;
            if (State.Nonces.TryGetValue(app, out string nonce))
            {
                foreach (string secret in new[] { State.Password, base64 })
                {
                    if (MD5.HashData(Encoding.ASCII.GetBytes(nonce + secret)).SequenceEqual(field)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the flag, address, mask, gateway and name of a setup header, and the tags it
        /// carries, into the state.
        /// </summary>
        private static void TakeSetup(byte[] q)
        {
            State.Flags = q[7];
            State.Address = new IPAddress(q.Skip(14).Take(4).ToArray());
            State.Mask = new IPAddress(q.Skip(18).Take(4).ToArray());
            State.Gateway = new IPAddress(q.Skip(22).Take(4).ToArray());
            State.Name = Encoding.UTF8.GetString(q, 34, 65).TrimEnd('\0');
            for (int i = HEADER; i + 3 <= q.Length;)
            {
                int len = q[i] << 8 | q[i + 1];
                if (len < 3 || i + len > q.Length) break;
                switch (q[i + 2])
                {
                    case 0x02:
                        State.IPv6Flag = q[i + 3];
                        State.IPv6Global = new IPAddress(q.Skip(i + 21).Take(16).ToArray());
                        State.IPv6GlobalPrefix = q[i + 37];
                        State.IPv6Gateway = new IPAddress(q.Skip(i + 38).Take(16).ToArray());
                        break;
                    case 0x03:
                        State.IPv4DnsFlag = q[i + 3];
                        State.IPv4Dns1 = new IPAddress(q.Skip(i + 4).Take(4).ToArray());
                        State.IPv4Dns2 = new IPAddress(q.Skip(i + 8).Take(4).ToArray());
                        break;
                    case 0x04:
                        State.IPv6DnsFlag = q[i + 3];
                        State.IPv6Dns1 = new IPAddress(q.Skip(i + 4).Take(16).ToArray());
                        State.IPv6Dns2 = new IPAddress(q.Skip(i + 20).Take(16).ToArray());
                        break;
                }
                i += len;
            }
        }

        private static byte[] Header(byte op, byte[] q, byte status, byte[] appMac, byte[] password)
        {
            var b = new byte[HEADER];
            b[0] = op;
            Array.Copy(q, 1, b, 1, 4);
            b[5] = status;
            b[7] = State.Flags;
            appMac.CopyTo(b, 8);
            State.Address.GetAddressBytes().CopyTo(b, 14);
            State.Mask.GetAddressBytes().CopyTo(b, 18);
            State.Gateway.GetAddressBytes().CopyTo(b, 22);
            b[26] = (byte)(State.HttpPort >> 8);
            b[27] = (byte)State.HttpPort;
            State.Mac.CopyTo(b, 28);
            if (op == APF_REPLY_ADVANCED_DATA)
            {
                b[34] = (byte)(State.AdvMethod >> 8);
                b[35] = (byte)State.AdvMethod;
                b[36] = State.AdvMode;
                State.AdvData.CopyTo(b, 37);
            }
            else
            {
                byte[] name = Encoding.UTF8.GetBytes(State.Name);
                Array.Copy(name, 0, b, 34, Math.Min(name.Length, 65));
            }
            password.CopyTo(b, 99);
            Encoding.ASCII.GetBytes("DRALENO").CopyTo(b, 115);
            return b;
        }

        /// <summary>
        /// The device-capability, IPv6, IPv4 DNS and IPv6 DNS tags of a v2 answer.
        /// </summary>
        private static byte[] Tags()
        {
            var cap = new List<byte> { 3, 2, 3, 2, 1 };
            cap.AddRange(Encoding.ASCII.GetBytes(State.ProductName.PadRight(32, '\0')));
            foreach (ushort v in State.Firmware.Concat(new ushort[] { 0, 0 }))
            {
                cap.Add((byte)(v >> 8));
                cap.Add((byte)v);
            }
            var ipv6 = new List<byte> { State.IPv6Flag };
            ipv6.AddRange(State.IPv6LinkLocal.GetAddressBytes());
            ipv6.Add(State.IPv6LinkLocalPrefix);
            ipv6.AddRange(State.IPv6Global.GetAddressBytes());
            ipv6.Add(State.IPv6GlobalPrefix);
            ipv6.AddRange(State.IPv6Gateway.GetAddressBytes());
            var ipv4Dns = new List<byte> { State.IPv4DnsFlag };
            ipv4Dns.AddRange(State.IPv4Dns1.GetAddressBytes().Concat(State.IPv4Dns2.GetAddressBytes()));
            var ipv6Dns = new List<byte> { State.IPv6DnsFlag };
            ipv6Dns.AddRange(State.IPv6Dns1.GetAddressBytes().Concat(State.IPv6Dns2.GetAddressBytes()));
            return Tag(0x01, cap.ToArray()).Concat(Tag(0x02, ipv6.ToArray())).Concat(Tag(0x03, ipv4Dns.ToArray())).Concat(Tag(0x04, ipv6Dns.ToArray())).ToArray();
        }

        private static byte[] Tag(byte tag, byte[] payload)
        {
            int len = payload.Length + 3;
            return new byte[] { (byte)(len >> 8), (byte)len, tag }.Concat(payload).ToArray();
        }

        private static ushort? ClientPort(byte[] q)
        {
            for (int i = HEADER; i + 3 <= q.Length;)
            {
                int len = q[i] << 8 | q[i + 1];
                if (len < 3) break;
                if (q[i + 2] == 0x05 && len >= 5 && i + 5 <= q.Length) return (ushort)(q[i + 3] << 8 | q[i + 4]);
                i += len;
            }
            return null;
        }

        /// <summary>
        /// Broadcasts an IPv4 answer from the --address, or multicasts an IPv6 answer to ff02::1
        /// on the interface the request came in on.
        /// </summary>
        private static void Reply(byte[] answer, ushort port, int ifindex)
        {
            if (ifindex < 0)
            {
                using (var c = new UdpClient(new IPEndPoint(ReplyFrom, 0)) { EnableBroadcast = true })
                {
                    c.Send(answer, answer.Length, new IPEndPoint(IPAddress.Broadcast, port));
                }
            }
            else
            {
                using (var c = new UdpClient(AddressFamily.InterNetworkV6))
                {
                    c.Client.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastInterface, ifindex);
                    c.Send(answer, answer.Length, new IPEndPoint(IPAddress.Parse("ff02::1%" + ifindex), port));
                }
            }
        }

        private static string FormatMac(byte[] mac)
        {
            return string.Join(":", mac.Select(b => b.ToString("x2")));
        }
    }
}

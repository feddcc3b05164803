using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MagicalFinderLib.Shared;

namespace MagicalFinder.Tests
{
    /// <summary>
    /// Plain UDP helpers for the tests: catch what a sender puts on the wire, build reply packets
    /// in the layout ReceivePacket reads, and wait for a ReceivePacket queue to fill.
    /// </summary>
    internal static class Wire
    {
        public static readonly IPAddress AllNodes = IPAddress.Parse("ff02::1");

        /// <summary>
        /// The link-local IPv6 address of the first up, non-loopback interface (a veth end inside
        /// scripts/netns-run), with its scope id.
        /// </summary>
        public static IPAddress LinkLocal()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(ni => ni.GetIPProperties().UnicastAddresses)
                .Select(ua => ua.Address)
                .First(a => a.IsIPv6LinkLocal);
        }

        /// <summary>
        /// Opens a plain UdpClient on the port (joined to ff02::1 on the link-local address's
        /// interface for IPv6), runs send, and returns every datagram that arrived.
        /// </summary>
        public static List<byte[]> Capture(ushort port, Action send, IPAddress ipv6 = null)
        {
            using (var rx = ipv6 == null ? new UdpClient(new IPEndPoint(IPAddress.Any, port)) : new UdpClient(AddressFamily.InterNetworkV6))
            {
                if (ipv6 != null)
                {
                    rx.Client.Bind(new IPEndPoint(IPAddress.IPv6Any, port));
                    rx.JoinMulticastGroup((int)ipv6.ScopeId, AllNodes);
                }
                rx.Client.ReceiveTimeout = 300;
                send();
                var got = new List<byte[]>();
                var from = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    while (true) got.Add(rx.Receive(ref from));
                }
                catch (SocketException) { }
                return got;
            }
        }

        /// <summary>
        /// A 132-byte reply header; the tags given are appended after it.
        /// </summary>
        public static byte[] Reply(byte op, uint xid, string appMac, string name, params byte[][] tags)
        {
            var b = new byte[132];
            b[0] = op;
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)xid)).CopyTo(b, 1);
            b[5] = 0;
            b[7] = 1;
            Mac(appMac).CopyTo(b, 8);
            new byte[] { 192, 168, 11, 5, 255, 255, 255, 0, 192, 168, 11, 1, 0x1F, 0x90 }.CopyTo(b, 14);
            Mac("00:11:22:aa:bb:cc").CopyTo(b, 28);
            Encoding.UTF8.GetBytes(name).CopyTo(b, 34);
            for (int i = 0; i < 16; i++) b[99 + i] = (byte)(0xA0 + i);
            Encoding.ASCII.GetBytes("DRALENO").CopyTo(b, 115);
            return b.Concat(tags.SelectMany(t => t)).ToArray();
        }

        /// <summary>
        /// A v2 tag: 2-byte big-endian length (header included), the tag, then the payload.
        /// </summary>
        public static byte[] Tag(byte tag, params byte[] payload)
        {
            int len = payload.Length + 3;
            return new byte[] { (byte)(len >> 8), (byte)len, tag }.Concat(payload).ToArray();
        }

        public static byte[] Mac(string mac)
        {
            return mac.Split(':').Select(s => Convert.ToByte(s, 16)).ToArray();
        }

        public static void Send(byte[] data, ushort port, IPAddress to = null)
        {
            using (var tx = new UdpClient((to ?? IPAddress.Loopback).AddressFamily))
            {
                tx.Send(data, data.Length, new IPEndPoint(to ?? IPAddress.Loopback, port));
            }
        }

        /// <summary>
        /// Polls the queue until it gives records, for at most three seconds. An empty list (only
        /// records of the other kind queued) is polled again.
        /// </summary>
        public static List<APFPStruct> Wait(ReceivePacket rp, bool discovery)
        {
            for (int i = 0; i < 150; i++)
            {
                var list = rp.getAPFPStructList(discovery);
                if (list != null && list.Count != 0) return list;
                Thread.Sleep(20);
            }
            return null;
        }
    }
}

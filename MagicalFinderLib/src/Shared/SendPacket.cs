/*
 * Builds the binary request packets of a UDP device-setup protocol and sends each one three times,
 * 250 ms apart, by IPv4 broadcast or IPv6 all-nodes multicast. Every public Send method first asks
 * MakeSendPacket for the fixed 132-byte base packet, whose filled fields depend on the opcode.
 * When ProtocolVer2 is set, the method then appends tagged extension blocks built by the
 * Make...PayloadTag helpers and passes the bytes to sendPacket. The properties are shared state
 * read at send time. IPv6Support picks the local bind address and the transport, PortNumber is the
 * destination port, and ClientPortNumber fills the client-port tag. sendPacket blocks the caller
 * until all three sends are done.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace MagicalFinderLib.Shared
{
    public class SendPacket
    {
        private const int IPV4_PAYLOAD_SIZE = 132;                  // Ver.1 : IPv4 payload size
        private const ushort IPV6_PAYLOAD_SIZE = 54;                // Ver.2 : IPv6 Network Setting payload size
        private const ushort IPV4_DNS_PAYLOAD_SIZE = 12;            // Ver.2 : IPv4 DNS Setting payload size
        private const ushort IPV6_DNS_PAYLOAD_SIZE = 36;            // Ver.2 : IPv6 DNS Setting payload size
        private const ushort CLIENT_PORT_PAYLOAD_SIZE = 5;          // Ver.2 : UDP client port opetion payload size

        /// <summary>
        /// Opcode written to byte 0 of the base packet; MakeSendPacket decides from it which fields
        /// to fill.
        /// </summary>
        private const byte APF_DISCOVERY = 0;
        private const byte APF_SETUP = 2;
        private const byte APF_AUTH = 3;
        private const byte APF_UNLOCK = 4;
        private const byte APF_QUERY_ADVANCED_DATA = 8;             // Ver.2
        private const byte APF_SET_ADVANCED_DATA = 9;               // Ver.2
        
        /// <summary>
        /// Written as ASCII into bytes 115..131 of every base packet.
        /// </summary>
        private const string APFP_SIGNATURE = "DRALENO";
        /// <summary>
        /// Name-field value for Discovery and Unlock, whatever name the caller passes.
        /// </summary>
        private const string APFP_SEND_DEV_NAME = "FROM-PC";

        private const byte APF_IPV6_TAG = 2;                        // Ver.2 : IPv6 Network Setting payload tag
        private const byte APF_IPV4_DNS_TAG = 3;                    // Ver.2 : IPv4 DNS Setting payload tag
        private const byte APF_IPV6_DNS_TAG = 4;                    // Ver.2 : IPv6 DNS Setting payload tag
        private const byte APF_CLIENT_PORT_TAG = 5;                 // Ver.2 : UDP client port opetion payload tag

        /// <summary>
        /// Milliseconds waited after each of the three sends.
        /// </summary>
        private const int APF_INTERVAL = 250;
        /// <summary>
        /// Local port search range; the end is exclusive, so the 100 ports 52235..52334 are tried.
        /// </summary>
        private const int StartSendUdpPortNum = 52235;
        private const int EndSendUdpPortNum = 52335;

        /// <summary>
        /// Local bind address for sendPacket; IPv6Support picks which of the two addresses is
        /// parsed.
        /// </summary>
        private string _IPv4Address;
        private string _IPv6Address;
        /// <summary>
        /// Destination UDP port of every send.
        /// </summary>
        private ushort _PortNumber;
        /// <summary>
        /// True selects multicast to FF02::1 over IPv6; false selects IPv4 limited broadcast.
        /// </summary>
        private bool _IPv6Support;
        private bool _ProtocolVer2;                                 // Ver.2 protocol selection
        private ushort _ClientPortNumber;                           // Ver.2 client port number

        public string IPv4Address
        {
            get { return _IPv4Address; }
            set { _IPv4Address = value; }
        }

        public string IPv6Address
        {
            get { return _IPv6Address; }
            set { _IPv6Address = value; }
        }

        public ushort PortNumber
        {
            get { return _PortNumber; }
            set { _PortNumber = value; }
        }

        public bool IPv6Support
        {
            get { return _IPv6Support; }
            set { _IPv6Support = value; }
        }

        public bool ProtocolVer2
        {
            get { return _ProtocolVer2; }
            set { _ProtocolVer2 = value; }
        }

        public ushort ClientPortNumber
        {
            get { return _ClientPortNumber; }
            set { _ClientPortNumber = value; }
        }

        public void SendDiscoveryPacket(uint apfp_xid)
        {
            // Discovery carries only the opcode, xid, fixed name and signature; with every address
            // argument null, no other field is filled.
            List<byte> packdatas = new List<byte>(MakeSendPacket(APF_DISCOVERY, apfp_xid, 0, null, null, null, null, 0, null, null, null, false, 0, 0, null));

            // Under Ver.2 the 5-byte client-port tag follows the 132-byte base, giving a 137-byte
            // datagram.
            if (ProtocolVer2)
            {
                byte[] clientPortTags = MakeClientPortPayloadTag(ClientPortNumber);
                packdatas.AddRange(clientPortTags);
            }

            sendPacket(packdatas.ToArray());
        }

        public void SendSetupPacket(uint apfp_xid, byte apfp_flags, string apfp_app_mac, string apfp_dev_addr, string apfp_dev_mask, string apfp_dev_gw, ushort apfp_httppt, string apfp_mac, string apfp_dev_name, string apfp_password,
                                    byte ipv6_set_flag, string ipv6_link_local_addr, string ipv6_global_addr, string ipv6_gateway_addr, bool ipv6_on,
                                    byte ipv4_dns_set_flag, string ipv4_primary_addr, string ipv4_secondary_addr, bool ipv4_dns_on,
                                    byte ipv6_dns_set_flag, string ipv6_primary_addr, string ipv6_secondary_addr, bool ipv6_dns_on)
        {
            // Setup fills the IPv4 network fields, HTTP port, target MAC, name and a hex-string
            // password; the app MAC must be non-null with six colon-separated hex parts.
            List<byte> packdatas = new List<byte>(MakeSendPacket(APF_SETUP, apfp_xid, apfp_flags, apfp_app_mac, apfp_dev_addr, apfp_dev_mask, apfp_dev_gw, apfp_httppt, apfp_mac, apfp_dev_name, apfp_password, false, 0, 0, null));

            // Tags are appended in a fixed order: client port, IPv6 network, IPv4 DNS, IPv6 DNS,
            // each only when its *_on flag is true; with all on, the datagram is 132+5+54+12+36 =
            // 239 bytes.
            if (ProtocolVer2)
            {
                byte[] clientPortTags = MakeClientPortPayloadTag(ClientPortNumber);
                packdatas.AddRange(clientPortTags);

                if (ipv6_on == true)
                {
                    // The link-local and global strings are split on '/' for a prefix length,
                    // while the gateway string is parsed whole.
                    byte[] ipv6Tags = MakeIpv6PayloadTag(ipv6_set_flag,
                                                            ipv6_link_local_addr,
                                                            ipv6_global_addr,
                                                            ipv6_gateway_addr);
                    packdatas.AddRange(ipv6Tags);
                }
                if (ipv4_dns_on == true)
                {
                    byte[] ipv4DNSTag = MakeIpv4DNSPayloadTag(ipv4_dns_set_flag,
                                                                ipv4_primary_addr,
                                                                ipv4_secondary_addr);
                    packdatas.AddRange(ipv4DNSTag);
                }
                if (ipv6_dns_on == true)
                {
                    byte[] ipv6DNSTag = MakeIpv6DNSPayloadTag(ipv6_dns_set_flag,
                                                                ipv6_primary_addr,
                                                                ipv6_secondary_addr);
                    packdatas.AddRange(ipv6DNSTag);
                }
            }

            sendPacket(packdatas.ToArray());
        }

        public void SendAuthPacket(uint apfp_xid, string apfp_app_mac, string apfp_mac, string apfp_dev_name, string apfp_password, bool EncodeAuthentication)
        {
            // With EncodeAuthentication true, the name field carries the encoded password and the
            // password field stays zero; with false, the device name fills the name field and the
            // password's ASCII bytes fill 99..114.
            List<byte> packdatas = new List<byte>(MakeSendPacket(APF_AUTH, apfp_xid, 0, apfp_app_mac, null, null, null, 0, apfp_mac, apfp_dev_name, apfp_password, EncodeAuthentication, 0, 0, null));

            if (ProtocolVer2)
            {
                byte[] clientPortTags = MakeClientPortPayloadTag(ClientPortNumber);
                packdatas.AddRange(clientPortTags);
            }

            sendPacket(packdatas.ToArray());
        }

        /// <summary>
        /// The packet SendAuthPacket sends with the name in the name field, except that the
        /// password field 99..114 holds MD5 over the ASCII bytes of nonce + secret. The secret is
        /// the password, Base64-encoded with APPassword first when EncodeAuthentication is true.
        /// </summary>
        public void SendDigestAuthPacket(uint apfp_xid, string apfp_app_mac, string apfp_mac, string apfp_dev_name, string nonce, string apfp_password, bool EncodeAuthentication)
        {
            // EncodeAuthentication is passed as false so the name field keeps apfp_dev_name; the
            // caller's setting is applied below to the digest secret instead.
            byte[] SendBuffer = MakeSendPacket(APF_AUTH, apfp_xid, 0, apfp_app_mac, null, null, null, 0, apfp_mac, apfp_dev_name, "", false, 0, 0, null);

            string secret = EncodeAuthentication ? new APPassword().Encode(apfp_password) : apfp_password;
            using (MD5 md5 = MD5.Create())
            {
                byte[] digest = md5.ComputeHash(Encoding.ASCII.GetBytes(nonce + secret));
                // The 16-byte MD5 digest fills 99..114 exactly, replacing the password field and
                // stopping just before the signature at 115.
                Array.Copy(digest, 0, SendBuffer, 99, digest.Length);
            }

            List<byte> packdatas = new List<byte>(SendBuffer);

            if (ProtocolVer2)
            {
                byte[] clientPortTags = MakeClientPortPayloadTag(ClientPortNumber);
                packdatas.AddRange(clientPortTags);
            }

            sendPacket(packdatas.ToArray());
        }

        public void SendUnlockPacket(uint apfp_xid, string apfp_app_mac, string apfp_mac, string apfp_password)
        {
            // Unlock sends the fixed name, both MACs and up to 16 ASCII bytes of the password in
            // 99..114; a null password leaves that field zero.
            List<byte> packdatas = new List<byte>(MakeSendPacket(APF_UNLOCK, apfp_xid, 0, apfp_app_mac, null, null, null, 0, apfp_mac, null, apfp_password, false, 0, 0, null));

            if (ProtocolVer2)
            {
                byte[] clientPortTags = MakeClientPortPayloadTag(ClientPortNumber);
                packdatas.AddRange(clientPortTags);
            }

            sendPacket(packdatas.ToArray());
        }

        public void SendQueryAdvancedDataPacket(uint apfp_xid, byte apfp_flags, string apfp_app_mac, string apfp_dev_addr, string apfp_dev_mask, string apfp_dev_gw, ushort apfp_httppt, string apfp_mac, string apfp_password, ushort apfp_adv_method, byte apfp_adv_mode)
        {
            // The advanced-data query reuses the IPv4 fields and puts method and mode where the
            // name would go; the name block is skipped for this opcode.
            List<byte> packdatas = new List<byte>(MakeSendPacket(APF_QUERY_ADVANCED_DATA, apfp_xid, apfp_flags, apfp_app_mac, apfp_dev_addr, apfp_dev_mask, apfp_dev_gw, apfp_httppt, apfp_mac, null, apfp_password, false, apfp_adv_method, apfp_adv_mode, null));

            if (ProtocolVer2)
            {
                byte[] clientPortTags = MakeClientPortPayloadTag(ClientPortNumber);
                packdatas.AddRange(clientPortTags);
            }

            sendPacket(packdatas.ToArray());
        }

        public void SendSetAdvancedDataPacket(uint apfp_xid, byte apfp_flags, string apfp_app_mac, string apfp_dev_addr, string apfp_dev_mask, string apfp_dev_gw, ushort apfp_httppt, string apfp_mac, string apfp_password, ushort apfp_adv_method, byte apfp_adv_mode, byte[] apfp_adv_data)
        {
            // apfp_adv_data is cut to its first 62 bytes, the room between byte 37 and the
            // password field at 99.
            List<byte> packdatas = new List<byte>(MakeSendPacket(APF_SET_ADVANCED_DATA, apfp_xid, apfp_flags, apfp_app_mac, apfp_dev_addr, apfp_dev_mask, apfp_dev_gw, apfp_httppt, apfp_mac, null, apfp_password, false, apfp_adv_method, apfp_adv_mode, apfp_adv_data));

            if (ProtocolVer2)
            {
                byte[] clientPortTags = MakeClientPortPayloadTag(ClientPortNumber);
                packdatas.AddRange(clientPortTags);
            }

            sendPacket(packdatas.ToArray());
        }

        /// <summary>
        /// Runs the send on the thread pool and blocks on Wait, so each Send call returns only
        /// after three sends and three 250 ms pauses, about 750 ms; an exception from the task
        /// reaches the caller wrapped in an AggregateException.
        /// </summary>
        private void sendPacket(byte[] sendBuffer)
        {
            Task.Run(async () =>
            {
                UdpClient client = null;
                // FF02::1 is the IPv6 link-local all-nodes group, used only when IPv6Support is
                // set.
                IPAddress GrpAddr = IPAddress.Parse("FF02::1");
                bool bJoinSuccess = false;

                try
                {
                    // Tries each local port in turn and stops at the first that binds and then
                    // either joins the group (IPv6) or allows broadcast (IPv4); a SocketException
                    // moves on to the next port.
                    for (int i = StartSendUdpPortNum; i < EndSendUdpPortNum; i++)
                    {
                        try
                        {
                            // The matching property must hold a parseable address literal for the
                            // selected family.
                            IPEndPoint localEp = new IPEndPoint(IPAddress.Parse(IPv6Support == false ? IPv4Address : IPv6Address), i);
                            client = new UdpClient(localEp);

                            if (IPv6Support)
                            {
                                // Copying the bound address's scope id onto the group address ties
                                // the link-local multicast to that address's interface for both
                                // the join and the later sends.
                                GrpAddr.ScopeId = localEp.Address.ScopeId;
                                client.JoinMulticastGroup(GrpAddr);
                                // Recorded so the finally block drops the membership before
                                // closing.
                                bJoinSuccess = true;
                                break;
                            }

                            try
                            {
                                client.EnableBroadcast = true;
                                break;
                            }
                            catch (SocketException)
                            {
                                client.Close();
                                client = null;
                                continue;
                            }

                        }
                        catch (SocketException)
                        {
                            // A client that bound but could not join the group is released
                            // before the next port is tried.
                            client?.Close();
                            client = null;
                        }
                    }

                    // 3 times consecutive packet send.
                    client.Send(sendBuffer, sendBuffer.Length, new IPEndPoint(IPv6Support == false ? IPAddress.Broadcast : GrpAddr, PortNumber));
                    // Each send is followed by a 250 ms pause, the last one included.
                    await Task.Delay(APF_INTERVAL);

                    // The repeats are identical copies to the same destination: the limited
                    // broadcast address when IPv6Support is false, otherwise the scoped all-nodes
                    // group, on port PortNumber.
                    client.Send(sendBuffer, sendBuffer.Length, new IPEndPoint(IPv6Support == false ? IPAddress.Broadcast : GrpAddr, PortNumber));
                    await Task.Delay(APF_INTERVAL);

                    client.Send(sendBuffer, sendBuffer.Length, new IPEndPoint(IPv6Support == false ? IPAddress.Broadcast : GrpAddr, PortNumber));
                    await Task.Delay(APF_INTERVAL);
                }
                finally
                {
                    // client is null here if no port was bound; otherwise it is released, dropping
                    // the group first only if the join succeeded.
                    if (client != null) 
                    {
                        if (bJoinSuccess)
                        {
                            client.DropMulticastGroup(GrpAddr);
                        }

                        client.Close();
                    }
                }

            }).Wait();
        }

        /// <summary>
        /// Fills a zeroed 132-byte buffer laid out as 0 opcode, 1..4 xid, 7 flags, 8..13 app MAC,
        /// 14..25 IPv4 address, mask and gateway, 26..27 HTTP port, 28..33 target MAC, 34..98 name
        /// or advanced method, mode and data, 99..114 password, 115..131 signature. Which fields
        /// get filled depends on apfp_op, and arguments an opcode does not use are ignored, so
        /// callers pass null or zero for them.
        /// </summary>
        private byte[] MakeSendPacket(byte apfp_op, uint apfp_xid, byte apfp_flags, string apfp_app_mac, string apfp_dev_addr, string apfp_dev_mask, string apfp_dev_gw, ushort apfp_httppt, string apfp_mac, string apfp_dev_name, string apfp_password, bool EncodeAuthentication, ushort apfp_adv_method, byte apfp_adv_mode, byte[] apfp_adv_data)
        {
            byte[] SendBuffer = new byte[IPV4_PAYLOAD_SIZE];

            for (int i = 0; i < SendBuffer.Length; i++)
            {
                SendBuffer[i] = 0;
            }

            SendBuffer[0] = apfp_op;
            // The xid goes out most significant byte first: 0x12345678 gives 12 34 56 78 in bytes
            // 1..4.
            SendBuffer[1] = (byte)((apfp_xid & 0xFF000000) >> 24);
            SendBuffer[2] = (byte)((apfp_xid & 0x00FF0000) >> 16);
            SendBuffer[3] = (byte)((apfp_xid & 0x0000FF00) >> 8);
            SendBuffer[4] = (byte)(apfp_xid & 0x000000FF);
            // Bytes 5 and 6 are left zero.
            SendBuffer[7] = apfp_flags;

            // For these five opcodes the app MAC must be non-null, and its first six
            // colon-separated parts are each parsed as hex, so "00:1A:2B:3C:4D:5E" gives 00 1A 2B
            // 3C 4D 5E; fewer parts or non-hex text throw.
            if (apfp_op == APF_SETUP || apfp_op == APF_AUTH || apfp_op == APF_UNLOCK || apfp_op == APF_QUERY_ADVANCED_DATA || apfp_op == APF_SET_ADVANCED_DATA)
            {
                string[] AppMacAddr = apfp_app_mac.Split(':');
                SendBuffer[8] = byte.Parse(AppMacAddr[0], System.Globalization.NumberStyles.HexNumber);
                SendBuffer[9] = byte.Parse(AppMacAddr[1], System.Globalization.NumberStyles.HexNumber);
                SendBuffer[10] = byte.Parse(AppMacAddr[2], System.Globalization.NumberStyles.HexNumber);
                SendBuffer[11] = byte.Parse(AppMacAddr[3], System.Globalization.NumberStyles.HexNumber);
                SendBuffer[12] = byte.Parse(AppMacAddr[4], System.Globalization.NumberStyles.HexNumber);
                SendBuffer[13] = byte.Parse(AppMacAddr[5], System.Globalization.NumberStyles.HexNumber);
            }

            if (apfp_op == APF_SETUP || apfp_op == APF_QUERY_ADVANCED_DATA || apfp_op == APF_SET_ADVANCED_DATA)
            {
                if (apfp_dev_addr != null)
                {
                    string[] DevAddr = apfp_dev_addr.Split('.');
                    SendBuffer[14] = byte.Parse(DevAddr[0]);
                    SendBuffer[15] = byte.Parse(DevAddr[1]);
                    SendBuffer[16] = byte.Parse(DevAddr[2]);
                    SendBuffer[17] = byte.Parse(DevAddr[3]);
                }
            }

            if (apfp_op == APF_SETUP || apfp_op == APF_QUERY_ADVANCED_DATA || apfp_op == APF_SET_ADVANCED_DATA)
            {
                if (apfp_dev_mask != null)
                {
                    string[] DevMask = apfp_dev_mask.Split('.');
                    SendBuffer[18] = byte.Parse(DevMask[0]);
                    SendBuffer[19] = byte.Parse(DevMask[1]);
                    SendBuffer[20] = byte.Parse(DevMask[2]);
                    SendBuffer[21] = byte.Parse(DevMask[3]);
                }
            }

            if (apfp_op == APF_SETUP || apfp_op == APF_QUERY_ADVANCED_DATA || apfp_op == APF_SET_ADVANCED_DATA)
            {
                if (apfp_dev_gw != null)
                {
                    string[] DevGw = apfp_dev_gw.Split('.');
                    SendBuffer[22] = byte.Parse(DevGw[0]);
                    SendBuffer[23] = byte.Parse(DevGw[1]);
                    SendBuffer[24] = byte.Parse(DevGw[2]);
                    SendBuffer[25] = byte.Parse(DevGw[3]);
                }
            }

            if (apfp_op == APF_SETUP || apfp_op == APF_QUERY_ADVANCED_DATA || apfp_op == APF_SET_ADVANCED_DATA)
            {   
                // HTTP PortNumber will be sent in the order of Host to Network (apfp_httppt == HTTP Portnumber)
                SendBuffer[26] = BitConverter.GetBytes((ushort)IPAddress.HostToNetworkOrder((short)apfp_httppt))[0];
                // Both bytes come out big-endian on either host byte order: port 8080 (0x1F90)
                // puts 0x1F in 26 and 0x90 in 27.
                SendBuffer[27] = BitConverter.GetBytes((ushort)IPAddress.HostToNetworkOrder((short)apfp_httppt))[1];
            }

            // The target MAC is filled for any opcode when given, parsed like the app MAC.
            if (apfp_mac != null)
            {
                string[] MacAddr = apfp_mac.Split(':');
                SendBuffer[28] = byte.Parse(MacAddr[0], System.Globalization.NumberStyles.HexNumber);
                SendBuffer[29] = byte.Parse(MacAddr[1], System.Globalization.NumberStyles.HexNumber);
                SendBuffer[30] = byte.Parse(MacAddr[2], System.Globalization.NumberStyles.HexNumber);
                SendBuffer[31] = byte.Parse(MacAddr[3], System.Globalization.NumberStyles.HexNumber);
                SendBuffer[32] = byte.Parse(MacAddr[4], System.Globalization.NumberStyles.HexNumber);
                SendBuffer[33] = byte.Parse(MacAddr[5], System.Globalization.NumberStyles.HexNumber);
            }

            // Discovery and Unlock always send the fixed name, Auth with EncodeAuthentication
            // sends the encoded password in its place, and Setup and plain Auth send
            // apfp_dev_name.
            string DeviceName = apfp_dev_name;
            if (apfp_op == APF_DISCOVERY || apfp_op == APF_UNLOCK)
            {
                DeviceName = APFP_SEND_DEV_NAME;
            }
            else if (apfp_op == APF_AUTH) 
            {
                if (true == EncodeAuthentication) 
                {
                    APPassword appass = new APPassword();
                    DeviceName = appass.Encode(apfp_password);
                }
            }

            // If APFP_DISCOVERY, APFP_UNLOCK, APFP_SETUP, APFP_AUTH, set HostDeviceName
            if (apfp_op == APF_DISCOVERY || apfp_op == APF_UNLOCK || apfp_op == APF_SETUP || apfp_op == APF_AUTH)
            {
                // The name is UTF-8 encoded and cut to 65 bytes so it ends at 98, before the
                // password field; a cut can split a multi-byte character.
                if (DeviceName != null)
                {
                    byte[] HostDeviceName = Encoding.UTF8.GetBytes(DeviceName);
                    int count = HostDeviceName.Length > 65 ? 65 : HostDeviceName.Length;

                    for (int i = 0; i < count; i++)
                    {
                        SendBuffer[34 + i] = HostDeviceName[i];
                    }
                }
            }

            // The advanced opcodes reuse the name region: 34..35 hold the method big-endian and 36
            // the mode.
            if (apfp_op == APF_QUERY_ADVANCED_DATA || apfp_op == APF_SET_ADVANCED_DATA)
            {
                // Advanced Data Request Method will be sent in the order of Host to Network (SendBuffer[34...35])
                SendBuffer[34] = BitConverter.GetBytes((ushort)IPAddress.HostToNetworkOrder((short)apfp_adv_method))[0];
                SendBuffer[35] = BitConverter.GetBytes((ushort)IPAddress.HostToNetworkOrder((short)apfp_adv_method))[1];
            }

            if (apfp_op == APF_QUERY_ADVANCED_DATA || apfp_op == APF_SET_ADVANCED_DATA)
            {
                SendBuffer[36] = apfp_adv_mode;
            }

            // Data past 62 bytes is dropped so it ends by byte 98.
            if(apfp_op == APF_SET_ADVANCED_DATA && apfp_adv_data != null)
            {
                int count = apfp_adv_data.Length > 62 ? 62 : apfp_adv_data.Length;
                for (int i = 0; i < count; i++)
                {
                    SendBuffer[37 + i] = apfp_adv_data[i];
                }
            }

            // Set TargetPassword
            if (apfp_op == APF_AUTH && false == EncodeAuthentication || apfp_op == APF_UNLOCK && apfp_password != null)
            {
                byte[] target_password = Encoding.ASCII.GetBytes(apfp_password);
                int count = target_password.Length > 16 ? 16 : target_password.Length;
                for (int i = 0; i < count; i++)
                {
                    SendBuffer[99 + i] = target_password[i];
                }
            }
            else if (apfp_op == APF_SETUP || apfp_op == APF_QUERY_ADVANCED_DATA || apfp_op == APF_SET_ADVANCED_DATA)
            {
                // Here the password is a hex string: up to 32 hex digits become up to 16 bytes,
                // and an odd length gains a trailing '0'. For "ABC", count is 3 and pass becomes
                // "ABC0", so the loop writes 0xAB, then 0xC0.
                if (apfp_password != null)
                {
                    int count = apfp_password.Length > 32 ? 32 : apfp_password.Length;
                    string pass = apfp_password;

                    if (pass.Length % 2 != 0)
                    {
                        pass += "0";
                    }

                    int j = 0;
                    for (int i = 0; i < count; i += 2)
                    {
                        SendBuffer[99 + j++] = byte.Parse(pass.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                    }
                }
            }

            // The signature's ASCII bytes, capped at the 17 bytes from 115 to the buffer's end,
            // close every base packet.
            byte[] payload = Encoding.ASCII.GetBytes(APFP_SIGNATURE);
            int charSetCount = payload.Length > 17 ? 17 : payload.Length;
            for (int j = 0; j < charSetCount; j++)
            {
                SendBuffer[115 + j] = payload[j];
            }

            return SendBuffer;
        }

        // Network Setting Payload Tag
        private byte[] MakeIpv6PayloadTag(byte ipv6_set_flag, string ipv6_link_local_addr, string ipv6_global_addr, string ipv6_gateway_addr)
        {
            // Builds the 54-byte tag: 0..1 length, 2 tag id, 3 flag, 4..19 link-local address, 20
            // its prefix length, 21..36 global address, 37 its prefix length, 38..53 gateway.
            // "fe80::1/64" is split on '/', so 64 lands in byte 20; without a suffix the prefix
            // byte stays zero. Sixteen bytes are copied from each address, so each must parse as
            // IPv6.
            byte[] SendBuffer = new byte[IPV6_PAYLOAD_SIZE];

            for (int i = 0; i < SendBuffer.Length; i++)
            {
                SendBuffer[i] = 0;
            }

            // payload length will be sent in the order of Host to Network
            SendBuffer[0] = BitConverter.GetBytes((ushort)IPAddress.HostToNetworkOrder((short)IPV6_PAYLOAD_SIZE))[0];
            // Every tag starts with this header, its own total length including the header as two
            // big-endian bytes, followed by the tag id; 54 gives 00 36.
            SendBuffer[1] = BitConverter.GetBytes((ushort)IPAddress.HostToNetworkOrder((short)IPV6_PAYLOAD_SIZE))[1];
            
            SendBuffer[2] = APF_IPV6_TAG;

            SendBuffer[3] = ipv6_set_flag;

            string[] pIpv6LinkLocalAddrStr = ipv6_link_local_addr.Split('/');

            byte[] pIpv6LinkLocalAddrBuf = IPAddress.Parse(pIpv6LinkLocalAddrStr[0]).GetAddressBytes();
            for (int i = 0; i < 16; i++)
            {
                SendBuffer[4 + i] = pIpv6LinkLocalAddrBuf[i];
            }

            if (pIpv6LinkLocalAddrStr.Length > 1)
            {
                SendBuffer[20] = byte.Parse (pIpv6LinkLocalAddrStr[1]);
            }

            string[] pIpv6GlobalAddrStr = ipv6_global_addr.Split('/');

            byte[] pIpv6GlobalAddrBuf = IPAddress.Parse(pIpv6GlobalAddrStr[0]).GetAddressBytes();
            for (int i = 0; i < 16; i++)
            {
                SendBuffer[21 + i] = pIpv6GlobalAddrBuf[i];
            }

            if (pIpv6GlobalAddrStr.Length > 1)
            {
                SendBuffer[37] = byte.Parse(pIpv6GlobalAddrStr[1]);
            }

            byte[] pIpv6GatewayAddr = IPAddress.Parse(ipv6_gateway_addr).GetAddressBytes();
            for (int i = 0; i < 16; i++)
            {
                SendBuffer[38 + i] = pIpv6GatewayAddr[i];
            }

            return SendBuffer;
        }

        /// <summary>
        /// Builds the 12-byte tag: header 00 0C with tag 3, flag at byte 3, primary server in 4..7
        /// and secondary in 8..11; both strings must parse, and four address bytes are copied from
        /// each.
        /// </summary>
        private byte[] MakeIpv4DNSPayloadTag(byte dns_set_flag, string primary_addr, string secondary_addr)
        {
            byte[] SendBuffer = new byte[IPV4_DNS_PAYLOAD_SIZE];

            for (int i = 0; i < SendBuffer.Length; i++)
            {
                SendBuffer[i] = 0;
            }

            // payload length will be sent in the order of Host to Network
            SendBuffer[0] = BitConverter.GetBytes((ushort)IPAddress.HostToNetworkOrder((short)IPV4_DNS_PAYLOAD_SIZE))[0];
            SendBuffer[1] = BitConverter.GetBytes((ushort)IPAddress.HostToNetworkOrder((short)IPV4_DNS_PAYLOAD_SIZE))[1];

            SendBuffer[2] = APF_IPV4_DNS_TAG;

            SendBuffer[3] = dns_set_flag;

            byte[] pPrimaryAddrBuf = IPAddress.Parse(primary_addr).GetAddressBytes();
            for (int i = 0; i < 4; i++)
            {
                SendBuffer[4 + i] = pPrimaryAddrBuf[i];
            }

            byte[] pSecondaryAddrBuf = IPAddress.Parse(secondary_addr).GetAddressBytes();
            for (int i = 0; i < 4; i++)
            {
                SendBuffer[8 + i] = pSecondaryAddrBuf[i];
            }
            return SendBuffer;
        }

        /// <summary>
        /// Builds the 36-byte tag: header 00 24 with tag 4, flag at byte 3, primary in 4..19 and
        /// secondary in 20..35, with 16 bytes copied from each parsed address.
        /// </summary>
        private byte[] MakeIpv6DNSPayloadTag(byte dns_set_flag, string primary_addr, string secondary_addr)
        {
            byte[] SendBuffer = new byte[IPV6_DNS_PAYLOAD_SIZE];

            for (int i = 0; i < SendBuffer.Length; i++)
            {
                SendBuffer[i] = 0;
            }

            // payload length will be sent in the order of Host to Network
            SendBuffer[0] = BitConverter.GetBytes((ushort)IPAddress.HostToNetworkOrder((short)IPV6_DNS_PAYLOAD_SIZE))[0];
            SendBuffer[1] = BitConverter.GetBytes((ushort)IPAddress.HostToNetworkOrder((short)IPV6_DNS_PAYLOAD_SIZE))[1];

            SendBuffer[2] = APF_IPV6_DNS_TAG;

            SendBuffer[3] = dns_set_flag;

            byte[] pPrimaryAddrBuf = IPAddress.Parse(primary_addr).GetAddressBytes();
            for (int i = 0; i < 16; i++)
            {
                SendBuffer[4 + i] = pPrimaryAddrBuf[i];
            }

            byte[] pSecondaryAddrBuf = IPAddress.Parse(secondary_addr).GetAddressBytes();
            for (int i = 0; i < 16; i++)
            {
                SendBuffer[20 + i] = pSecondaryAddrBuf[i];
            }

            return SendBuffer;
        }

        /// <summary>
        /// Builds the tag every Send method appends under Ver.2: header 00 05, tag 5, then the port
        /// big-endian, so 50000 (0xC350) gives C3 50 in bytes 3..4.
        /// </summary>
        private byte[] MakeClientPortPayloadTag(ushort ClientPortNumber)
        {
            byte[] SendBuffer = new byte[CLIENT_PORT_PAYLOAD_SIZE];

            for (int i = 0; i < SendBuffer.Length; i++)
            {
                SendBuffer[i] = 0;
            }

            // payload length will be sent in the order of Host to Network
            SendBuffer[0] = BitConverter.GetBytes((ushort)IPAddress.HostToNetworkOrder((short)CLIENT_PORT_PAYLOAD_SIZE))[0];
            SendBuffer[1] = BitConverter.GetBytes((ushort)IPAddress.HostToNetworkOrder((short)CLIENT_PORT_PAYLOAD_SIZE))[1];

            SendBuffer[2] = APF_CLIENT_PORT_TAG;

            // client port number will be sent in the order of Host to Network
            SendBuffer[3] = BitConverter.GetBytes((ushort)IPAddress.HostToNetworkOrder((short)ClientPortNumber))[0];
            SendBuffer[4] = BitConverter.GetBytes((ushort)IPAddress.HostToNetworkOrder((short)ClientPortNumber))[1];

            return SendBuffer;
        }
    }
}

/*
 * Listens on a UDP port for device reply packets, decodes each one into an APFPStruct and buffers
 * it until a caller collects it. OpenSocket binds the socket (IPv4, or IPv6 with the all-nodes
 * multicast group joined when IPv6Support is set) and starts a background task that loops on
 * Receive and hands each packet of at least 132 bytes to SetAPFPStructList. That method drops
 * request opcodes and reads the fixed 132-byte layout. For longer packets it also walks the
 * trailing length-tag records through AnalyzeProtocolV2 and its per-tag readers. The buffer is
 * shared with callers under one lock: getAPFPStructList removes and returns one kind of reply, and
 * Dispose stops the loop, leaves the group, closes the socket and clears the buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MagicalFinderLib.Shared
{
    /// <summary>
    /// ワーキンググループ設定 送受信構造体
    /// </summary>
    public class APFPStruct
    {
        /// <summary>
        /// Filled by SetAPFPStructList from the fixed part of a reply: op at byte 0, xid at bytes
        /// 1-4, auth status at 5 and flags at 6-7; multi-byte integers arrive in network byte order
        /// and are stored in host order.
        /// </summary>
        public byte apfp_op;
        public uint apfp_xid;
        public byte apfp_authstatus;
        public ushort apfp_flags;
        public string apfp_app_mac;
        public string apfp_dev_addr;
        public string apfp_dev_mask;
        public string apfp_dev_gw;
        public ushort apfp_httppt;
        public string apfp_mac;
        /// <summary>
        /// Holds bytes 99-114 of the packet as 32 upper-case hex digits, not as decoded text.
        /// </summary>
        public string apfp_password;
        /// <summary>
        /// Set only for replies other than APF_REPLY_ADVANCED_DATA; the advanced-data fields below
        /// are set only for that opcode, so one of the two groups always stays null or zero.
        /// </summary>
        public string apfp_dev_name;
        /// <summary>
        /// These capability bytes, the product name and the firmware and category values come only
        /// from a device-capability tag, and they stay zero or null when the packet has none.
        /// </summary>
        public byte apfp_ipv4_cfg;
        public byte apfp_ipv4_dns_cfg;
        public byte apfp_ipv6_cfg;
        public byte apfp_ipv6_dns_cfg;
        public byte apfp_name_cfg;
        public string apfp_product_name;
        public ushort apfp_fw_major_ver;
        public ushort apfp_fw_minor_ver;
        public ushort apfp_fw_build_num;
        public ushort apfp_dev_category;
        public ushort apfp_dev_structure;
        /// <summary>
        /// The link-local and global address strings carry a "/prefix" suffix, but the gateway
        /// string does not.
        /// </summary>
        public byte apfp_ipv6_set_flag;
        public string apfp_ipv6_link_local_addr;
        public string apfp_ipv6_global_addr;
        public string apfp_ipv6_gateway_addr;
        /// <summary>
        /// Each *_on flag is true only when its tag was present and parsed, which tells callers
        /// whether the neighbouring address fields hold data.
        /// </summary>
        public bool apfp_ipv6_on;
        public byte apfp_ipv4_dns_set_flag;
        public string apfp_ipv4_dns_primary_dns_addr;
        public string apfp_ipv4_dns_secondary_dns_addr;
        public bool apfp_ipv4_dns_on;
        public byte apfp_ipv6_dns_set_flag;
        public string apfp_ipv6_dns_primary_dns_addr;
        public string apfp_ipv6_dns_secondary_dns_addr;
        public bool apfp_ipv6_dns_on;
        public ushort apfp_adv_method;
        public byte apfp_adv_mode;
        /// <summary>
        /// Holds the 62 bytes at offsets 37-98 of an advanced-data reply.
        /// </summary>
        public byte[] apfp_adv_data;  
        /// <summary>
        /// Holds the ASCII text of a digest-auth nonce tag; it stays null when the reply carries
        /// none.
        /// </summary>
        public string apfp_digestauth_nonce;
    }

    /// <summary>
    /// 受信プロトコル定義
    /// </summary>
    class APFValue
    {
        /// <summary>
        /// SetAPFPStructList discards packets with opcodes 0-4, 8 and 9 and keeps every other
        /// opcode, including values that have no constant here.
        /// </summary>
        public const byte APF_DISCOVERY = 0;
        public const byte APF_REPLY = 1;
        public const byte APF_SETUP = 2;
        public const byte APF_AUTH = 3;
        public const byte APF_UNLOCK = 4;
        public const byte APF_RR_REPLY = 5;
        public const byte APF_RA_REPLY = 6;
        public const byte APF_LANDISK_REPLY = 7;
        public const byte APF_QUERY_ADVANCED_DATA = 8;
        public const byte APF_SET_ADVANCED_DATA = 9;
        public const byte APF_REPLY_ADVANCED_DATA = 10;
       
        public const byte APF_WAP_REPLY = 16;
        public const byte APF_WRT_REPLY = 17;
        public const byte APF_WCB_REPLY = 18;
        public const byte APF_WRP_REPLY = 19;
        public const byte APF_RT_REPLY = 20;
        public const byte APF_NAS_REPLY = 21;
        public const byte APF_IPCAM_REPLY = 22;
        public const byte APF_STB_REPLY = 23;
        public const byte APF_IPTUNER_REPLY = 24;
        public const byte APF_VPNBOX_REPLY = 25;
        public const byte APF_WIRED_DEVICE_REPLY = 26;
        public const byte APF_WIFIODD_REPLY = 27;
        public const byte APF_WSS_REPLY = 28;

        /// <summary>
        /// These identify the records that follow the fixed 132-byte part; ReceivePacket keeps
        /// private copies with the same values for its tag switch.
        /// </summary>
        public const byte APF_DEVICE_CAPABILITY_TAG = 0x01;
        public const byte APF_IPV6_TAG = 0x02;
        public const byte APF_IPV4_DNS_TAG = 0x03;
        public const byte APF_IPV6_DNS_TAG = 0x04;
        public const byte APF_CLIENT_PORT_TAG = 0x05;
        public const byte APF_DIGEST_AUTH_NONCE_TAG = 0x06;

        public const String APFP_SIGNATURE = "DRALENO";
        public const String APFP_SEND_DEV_NAME = "FROM-PC";
        
        public const int APF_INTERVAL = 250;

        /// <summary>
        /// The fixed-part length, followed by the total length of each tag record including its
        /// 3-byte header: IPv6 is 3+1+16+1+16+1+16 = 54, IPv4 DNS is 3+1+4+4 = 12 and IPv6 DNS is
        /// 3+1+16+16 = 36.
        /// </summary>
        public const int IPV4_PAYLOAD_SIZE = 132;
        public const UInt16 IPV6_PAYLOAD_SIZE = 54; 
        public const UInt16 IPV4_DNS_PAYLOAD_SIZE = 12;
        public const UInt16 IPV6_DNS_PAYLOAD_SIZE = 36;
        public const UInt16 CLIENT_PORT_PAYLOAD_SIZE = 5;
    }
    /// <summary>
    /// パスワードエンコード、デコードクラス
    /// </summary>
    public class APPassword
    {
        /// <summary>
        /// エンコード
        /// </summary>
        /// <param name="str"></param>
        /// <returns>エンコードした文字列</returns>
        public string Encode(string str)
        {
            // The ASCII encoder turns characters outside ASCII into '?', so such characters do not
            // survive a round trip; for example, "abc" gives "YWJj".
            Byte[] data = System.Text.Encoding.ASCII.GetBytes(str);
            return Convert.ToBase64String(data);
        }
        /// <summary>
        /// デコード
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string Decode(string str)
        {
            // FromBase64String throws FormatException on text that is not valid Base64, and the
            // ASCII decoder turns bytes above 0x7F into '?'.
            byte[] data = Convert.FromBase64String(str);
            return System.Text.Encoding.ASCII.GetString(data, 0, data.Length);
        }
    }

    #region "ReceivePacket関連"
    /// <summary>
    /// ReceivePacket
    /// </summary>
    public class ReceivePacket : IDisposable
    {
        /// <summary>
        /// The receive task drops packets shorter than this, and the tag records of a longer packet
        /// start at this offset.
        /// </summary>
        private const int IPV4_PAYLOAD_SIZE = 132;
        private const byte APF_DISCOVERY = 0;
        private const byte APF_SETUP = 2;
        private const byte APF_AUTH = 3;
        private const byte APF_UNLOCK = 4;
        private const byte APF_QUERY_ADVANCED_DATA = 8;
        private const byte APF_SET_ADVANCED_DATA = 9;
        private bool _IPv6Support;
        /// <summary>
        /// Must be set before OpenSocket, because it picks the address family, the wildcard bind
        /// address and whether the multicast group is joined; Dispose reads it again to decide
        /// whether to leave the group.
        /// </summary>
        public bool IPv6Support
        {
            get
            {
                return _IPv6Support;
            }
            set
            {
                _IPv6Support = value;
            }
        }
        private bool _ProtocolVer2;
        public bool ProtocolVer2
        {
            get
            {
                return _ProtocolVer2;
            }
            set
            {
                _ProtocolVer2 = value;
            }
        }
        private const byte APF_DEVICE_CAPABILITY_TAG = 0x01;
        private const byte APF_IPV6_TAG = 0x02;
        private const byte APF_IPV4_DNS_TAG = 0x03;
        private const byte APF_IPV6_DNS_TAG = 0x04;
        private const byte APF_CLIENT_PORT_TAG = 0x05;
        private const byte APF_DIGEST_AUTH_NONCE_TAG = 0x06;

        /// <summary>
        /// Guards APFPStructList, which the receive task appends to while callers take entries out
        /// and Dispose clears it.
        /// </summary>
        private object LockObject = new object();

        private UdpClient client;
        private List<APFPStruct> APFPStructList = new List<APFPStruct>();

        /// <summary>
        /// The receive task tests this on every pass of its loop; OpenSocket sets it and Dispose
        /// clears it to end the task.
        /// </summary>
        private bool ReceiveLoop;

        /// <summary>
        /// Moves matching replies out of the buffer, so each reply is returned once. With
        /// bDiscoveryPacket true it takes the entries whose apfp_app_mac is the all-zero MAC, and
        /// otherwise it takes all the others. It returns null when the buffer is empty, and an
        /// empty list when entries exist but none match.
        /// </summary>
        public List<APFPStruct> getAPFPStructList(bool bDiscoveryPacket)
        {
            List<APFPStruct> Value = null;
            lock (LockObject)
            {
                if (APFPStructList.Count !=0)
                {
                    if (bDiscoveryPacket)
                    {
                        Value = new List<APFPStruct>(APFPStructList.Where(APFPData => APFPData.apfp_app_mac == "00:00:00:00:00:00"));
                        // RemoveAll uses the same predicate inside the same lock, so no entry
                        // added by the receive task can slip in between the copy and the removal.
                        APFPStructList.RemoveAll(delegate (APFPStruct APFPData) { return (APFPData.apfp_app_mac == "00:00:00:00:00:00"); });
                    }
                    else
                    {
                        Value = new List<APFPStruct>(APFPStructList.Where(APFPData => APFPData.apfp_app_mac != "00:00:00:00:00:00"));
                        APFPStructList.RemoveAll(delegate (APFPStruct APFPData) { return (APFPData.apfp_app_mac != "00:00:00:00:00:00"); });
                    }
                }
            }

            return Value;
        }
        /// <summary>
        /// 受信データリストを初期化する
        /// </summary>
        private void clearAPFPStructList()
        {
            // Takes the same lock as the receive task, so clearing cannot interleave with an Add.
            lock (LockObject)
            {
                APFPStructList.Clear();
            }
        }
        /// <summary>
        /// ポートをオープンして、データを受信する
        /// </summary>
        /// <param name="PortNumber"></param>
        public void OpenSocket(UInt16 PortNumber)
        {
            // FF02::1 is the IPv6 link-local all-nodes multicast address.
            IPAddress mcastIPv6Address = IPAddress.Parse("FF02::1");

            try
            {
                //ポートオープン
                IPEndPoint iep = new IPEndPoint(IPv6Support ? IPAddress.IPv6Any : IPAddress.Any, PortNumber);
                // The endpoint uses the wildcard address of the chosen family, so the socket
                // receives on every local address; Receive later overwrites the same iep variable
                // with each sender's endpoint.
                client = new UdpClient(IPv6Support ? System.Net.Sockets.AddressFamily.InterNetworkV6 : System.Net.Sockets.AddressFamily.InterNetwork);
                // ReuseAddress must be set before Bind; it lets this socket bind a port that
                // another socket already uses.
                client.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, true);
                client.Client.Bind(iep);

                // The socket joins the all-nodes group FF02::1 on every interface that supports
                // IPv6 (GetIPv6Properties throws for the others), so replies sent to that group are
                // received whichever interface they arrive on.
                if (IPv6Support)
                {
                    //グループ参加
                    foreach (System.Net.NetworkInformation.NetworkInterface ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (!ni.Supports(System.Net.NetworkInformation.NetworkInterfaceComponent.IPv6)) continue;
                        System.Net.NetworkInformation.IPv6InterfaceProperties p = ni.GetIPProperties().GetIPv6Properties();
                        if (p != null)
                        {
                            // JoinMulticastGroup(int, IPAddress) takes the interface index first,
                            // whereas DropMulticastGroup takes the address first.
                            this.client.JoinMulticastGroup(p.Index, mcastIPv6Address);
                        }
                    }
                }

                // The flag is set before the task starts, so a Dispose that runs before the task
                // begins is not undone and the task ends at once.
                ReceiveLoop = true;

                // データ受信用のタスクを作成
                Task.Run(() =>
                {
                    // Receive blocks until a datagram arrives. When Dispose closes the socket, the
                    // blocked call throws, the empty catch swallows the exception and the next
                    // test of ReceiveLoop ends the task. An exception thrown while parsing one
                    // packet drops only that packet.
                    while (ReceiveLoop)
                    {
                        try
                        {
                            //データ受信
                            byte[] data = client.Receive(ref iep);

                            //固定長未満のパケットは受け付けない
                            if (data.Length < IPV4_PAYLOAD_SIZE)
                            {
                                // A packet of exactly 132 bytes passes this check and is parsed
                                // without tag records.
                                continue;
                            }

                            //受信データをセット
                            SetAPFPStructList(data);
                        }
                        catch (Exception ex)
                        {  
                        }

                    }
                });
            }
            catch (Exception ex)
            {
                // On failure after the client was created, the multicast groups are dropped
                // interface by interface (each error is ignored), the socket is closed and client
                // is reset to null before the original exception is rethrown.
                if (client != null)
                {
                    foreach (System.Net.NetworkInformation.NetworkInterface ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (!ni.Supports(System.Net.NetworkInformation.NetworkInterfaceComponent.IPv6)) continue;
                        System.Net.NetworkInformation.IPv6InterfaceProperties p = ni.GetIPProperties().GetIPv6Properties();
                        if (p != null)
                        {
                            try
                            {
                                this.client.DropMulticastGroup(mcastIPv6Address, p.Index);
                            }
                            catch (Exception ex2)
                            {
                            }
                        }
                    }

                    client.Close();
                    client = null;
                }
                // A bare throw keeps the original exception's stack trace for the caller.
                throw;
            }
        }
        /// <summary>
        /// エレメントにデータをセットする
        /// </summary>
        /// <param name="data">受信データ</param>
        private void SetAPFPStructList(byte[] data)
        {

            //オペレーションコード
            byte op_code = data[0];

            //受信データオペレーションチェック
            switch (op_code)
            {
                // Any opcode not listed here, including values that have no constant, falls
                // through to parsing as a reply.
                case APFValue.APF_DISCOVERY:
                case APFValue.APF_SETUP:
                case APFValue.APF_AUTH:
                case APFValue.APF_UNLOCK:
                case APFValue.APF_QUERY_ADVANCED_DATA:
                case APFValue.APF_SET_ADVANCED_DATA:
                    {
                        //要求パケットは破棄
                        return;
                    }
                default:
                    {
                        break;
                    }
            }

            APFPStruct APFPValue = new APFPStruct();

            APFPValue.apfp_op = op_code;
            // BitConverter reads integers in host order, and NetworkToHostOrder then swaps the
            // bytes on little-endian hosts, so the stored value matches the big-endian wire value.
            APFPValue.apfp_xid = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 1));
            APFPValue.apfp_authstatus = data[5];
            APFPValue.apfp_flags = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, 6));
            // Each MAC byte becomes two lower-case hex digits; for example, 0x0A gives "0a".
            APFPValue.apfp_app_mac = string.Format("{0:x2}:{1:x2}:{2:x2}:{3:x2}:{4:x2}:{5:x2}", data[8], data[9], data[10], data[11], data[12], data[13]);
            APFPValue.apfp_dev_addr = string.Format("{0}.{1}.{2}.{3}", data[14], data[15], data[16], data[17]);
            APFPValue.apfp_dev_mask = string.Format("{0}.{1}.{2}.{3}", data[18], data[19], data[20], data[21]);
            APFPValue.apfp_dev_gw = string.Format("{0}.{1}.{2}.{3}", data[22], data[23], data[24], data[25]);
            // For example, port bytes 0x1F 0x90 at offsets 26-27 read as 0x901F on a little-endian
            // host, and the swap turns this into 0x1F90 = 8080.
            APFPValue.apfp_httppt = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, 26));
            APFPValue.apfp_mac = string.Format("{0:x2}:{1:x2}:{2:x2}:{3:x2}:{4:x2}:{5:x2}", data[28], data[29], data[30], data[31], data[32], data[33]);

            // An advanced-data answer carries method, mode and data where other replies carry the
            // device name.
            if (op_code == APFValue.APF_REPLY_ADVANCED_DATA)
            {
                APFPValue.apfp_adv_method = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, 34));
                APFPValue.apfp_adv_mode = data[36];
                // Skip and Take copy bytes 37-98, which end where the password field begins at
                // offset 99.
                APFPValue.apfp_adv_data = data.Skip(37).Take(62).ToArray();
            }
            else
            {
                //デバイス名
                APFPValue.apfp_dev_name = System.Text.Encoding.UTF8.GetString(data, 34, 65).TrimEnd('\0');
            }

            // All three flags start false, and only the matching tag readers set them to true.
            APFPValue.apfp_ipv6_on = false;         // IPv6 DATA関連 
            APFPValue.apfp_ipv4_dns_on = false;     // IPv4 DNS DATA関連
            APFPValue.apfp_ipv6_dns_on = false;     // IPv6 DNS DATA関連

            //pasword

            string passwordvalue = null;

            // Bytes 99-114 (16 bytes) become 32 hex characters; passwordvalue starts null, and the
            // first += treats it as an empty string.
            for (int i = 99; i < 115; i++)
            { 
                passwordvalue += data[i].ToString("X2");
            }

            APFPValue.apfp_password = passwordvalue;

            //受信データ解析
            if (data.Length > IPV4_PAYLOAD_SIZE)
            {
                // Only packets longer than the fixed part carry tag records, and parsing them
                // fills further fields of the same APFPValue.
                AnalyzeProtocolV2(data, ref APFPValue);
            }

            // The entry is added only after it is fully filled, so a caller of getAPFPStructList
            // never sees a partly parsed reply.
            lock (LockObject)
            {
                //受信データを追加する。
                APFPStructList.Add(APFPValue);
            }
        }

        #region インスタンス破棄時の処理

        /// <summary>
        /// Clears ReceiveLoop before closing the socket, so the receive task, woken by the close,
        /// stops instead of looping again. A second call finds client null and only clears the
        /// buffer, and every exception during cleanup is swallowed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (client != null)
                    {
                        //受信スレッドを終了させる
                        ReceiveLoop = false;


                        if (IPv6Support)
                        {
                            //グループ離脱
                            foreach (System.Net.NetworkInformation.NetworkInterface ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                            {
                                if (!ni.Supports(System.Net.NetworkInformation.NetworkInterfaceComponent.IPv6)) continue;
                                System.Net.NetworkInformation.IPv6InterfaceProperties p = ni.GetIPProperties().GetIPv6Properties();
                                if (p != null)
                                {
                                    try
                                    {
                                        // Each interface is left in its own try, so a failure on
                                        // one interface does not stop the others.
                                        this.client.DropMulticastGroup(System.Net.IPAddress.Parse("FF02::1"), p.Index);
                                    }
                                    catch (Exception ex2)
                                    {
                                    }
                                }
                            }
                        }
                        client.Close();
                        client = null;
                    }
                    // Discards buffered replies that no caller has collected.
                    clearAPFPStructList();
                }
                catch (Exception ex)
                {
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
        /// <summary>
        /// 拡張プロトコルの解析
        /// </summary>
        /// <param name="data"></param>
        private void AnalyzeProtocolV2(byte[] data,ref APFPStruct Value)
        {
            int index;
            byte tag;

            // Each record starts with a 2-byte big-endian length that counts the 3-byte header,
            // followed by a 1-byte tag, and index advances by that length to reach the next
            // record. For example, bytes 00 0C 03 at offset 132 mark a 12-byte IPv4 DNS record, so
            // the next record starts at 144.
            index = IPV4_PAYLOAD_SIZE;

            while (data.Length > index)
            {
                //タグヘッダ(長さ2バイト+タグ1バイト)が収まらない場合は終了
                if (data.Length < index + 3)
                {
                    return;
                }

                UInt16 length;
                length = (UInt16)(data[index + 0] << 8 | data[index + 1]);

                //ヘッダ長未満の長さは不正として終了
                if (length < 3)
                {
                    // A length below 3 would not move index past the header, so the same record
                    // would be read again on every pass.
                    return;
                }

                tag = data[index + 2];

                switch (tag)
                {
                // Every reader except the nonce reader uses fixed offsets from index and ignores
                // length. A record too short for its reader makes an out-of-range read throw, and
                // the receive loop's catch then drops the whole packet.
                case APF_DEVICE_CAPABILITY_TAG: AnalyzeDeviceCapabilityTag(data, index, ref Value); break;
                case APF_IPV6_TAG: AnalyzeIpv6Tag(data, index, ref Value); ; break;
                case APF_IPV4_DNS_TAG: AnalyzeIpv4DNSTag(data, index, ref Value); break;
                case APF_IPV6_DNS_TAG: AnalyzeIpv6DNSTag(data, index, ref Value); ; break;
                // A client-port record is skipped without being read, and its length still
                // advances index.
                case APF_CLIENT_PORT_TAG: break;
                case APF_DIGEST_AUTH_NONCE_TAG: AnalyzeDigestAuthNonceTag(data, index, length, ref Value); break;
                // An unknown tag ends parsing, and the fields set from earlier records keep their
                // values.
                default: return;
                }

                index += length;
            }
        }
        #region "Analyzeタグ関連"
        /// <summary>
        /// デバイスケーパビリティタグ単位の解析
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        private void AnalyzeDeviceCapabilityTag(byte[] data, int index, ref APFPStruct Value)
        {
            // Offsets are relative to the record start: bytes 3-7 are the five config bytes, 8-39
            // the NUL-padded ASCII product name and 40-49 five big-endian 16-bit values, so the
            // record spans 50 bytes.
            Value.apfp_ipv4_cfg = data[index + 3];
            Value.apfp_ipv4_dns_cfg = data[index + 4];
            Value.apfp_ipv6_cfg = data[index + 5];
            Value.apfp_ipv6_dns_cfg = data[index + 6];
            Value.apfp_name_cfg = data[index + 7];
            Value.apfp_product_name = Encoding.ASCII.GetString(data, index + 8, 32).TrimEnd('\0');
            Value.apfp_fw_major_ver = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, index + 40));
            Value.apfp_fw_minor_ver = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, index + 42));
            Value.apfp_fw_build_num = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, index + 44));
            Value.apfp_dev_category = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, index + 46));
            Value.apfp_dev_structure = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, index + 48));
        }
        /// <summary>
        /// IPv6アドレスタグ単位の解析
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        private void AnalyzeIpv6Tag(byte[] data, int index, ref APFPStruct Value)
        {
            // After the header come the flag at +3, the link-local address at +4..+19 with its
            // prefix length at +20, the global address at +21..+36 with its prefix at +37 and the
            // gateway at +38..+53, which matches the 54-byte record size.
            Value.apfp_ipv6_set_flag = data[index + 3];

            byte[] LinkLocalAddr = new byte[16];
            Array.Copy(data, (index + 4), LinkLocalAddr, 0, LinkLocalAddr.Length);
            // For example, an address of fe80 followed by zeros and ending in 01, with prefix byte
            // 64, gives "fe80::1/64".
            Value.apfp_ipv6_link_local_addr = ConvertBytestoIPAddress(LinkLocalAddr) + string.Format("/{0}", data[index + 20]);

            byte[] GlobalAddr = new byte[16];
            Array.Copy(data, (index + 21), GlobalAddr, 0, GlobalAddr.Length);
            Value.apfp_ipv6_global_addr = ConvertBytestoIPAddress(GlobalAddr) + string.Format("/{0}", data[index + 37]);

            byte[] GwAddr = new byte[16];
            Array.Copy(data, (index + 38), GwAddr, 0, GwAddr.Length);
            Value.apfp_ipv6_gateway_addr = ConvertBytestoIPAddress(GwAddr);

            Value.apfp_ipv6_on = true;
        }
        /// <summary>
        /// IPv4-DNSアドレスタグ単位の解析
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        private void AnalyzeIpv4DNSTag(byte[] data, int index, ref APFPStruct Value)
        {
            // The flag is at +3, the primary address at +4..+7 and the secondary address at
            // +8..+11.
            Value.apfp_ipv4_dns_set_flag = data[index + 3];

            byte[] PrimaryDNSAddr = new byte[4];
            Array.Copy(data, (index + 4), PrimaryDNSAddr, 0, PrimaryDNSAddr.Length);
            Value.apfp_ipv4_dns_primary_dns_addr = ConvertBytestoIPAddress(PrimaryDNSAddr);

            byte[] SecondaryDNSAddr = new byte[4];
            Array.Copy(data, (index + 8), SecondaryDNSAddr, 0, SecondaryDNSAddr.Length);
            Value.apfp_ipv4_dns_secondary_dns_addr = ConvertBytestoIPAddress(SecondaryDNSAddr);

            Value.apfp_ipv4_dns_on = true;  
        }
        /// <summary>
        /// IPv6-DNSアドレスタグ単位の解析
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        private void AnalyzeIpv6DNSTag(byte[] data, int index, ref APFPStruct Value)
        {
            // The flag is at +3, the primary address at +4..+19 and the secondary address at
            // +20..+35.
            Value.apfp_ipv6_dns_set_flag = data[index + 3];

            byte[] PrimaryDnsAddr = new byte[16];
            Array.Copy(data, (index + 4), PrimaryDnsAddr, 0, PrimaryDnsAddr.Length);
            Value.apfp_ipv6_dns_primary_dns_addr = ConvertBytestoIPAddress(PrimaryDnsAddr);

            byte[] SecondaryDnsAddr = new byte[16];
            Array.Copy(data, (index + 20), SecondaryDnsAddr, 0, SecondaryDnsAddr.Length);
            Value.apfp_ipv6_dns_secondary_dns_addr = ConvertBytestoIPAddress(SecondaryDnsAddr);

            Value.apfp_ipv6_dns_on = true; 
        }
        /// <summary>
        /// Digest認証NONCEタグ単位の解析
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        /// <param name="length">タグ長(ヘッダ3バイトを含む)</param>
        private void AnalyzeDigestAuthNonceTag(byte[] data, int index, int length, ref APFPStruct Value)
        {
            // The nonce is the ASCII text after the three-byte tag header.
            Value.apfp_digestauth_nonce = Encoding.ASCII.GetString(data, index + 3, length - 3);
        }
        /// <summary>
        /// IPアドレスを文字列化する
        /// </summary>
        /// <param name="ipaddr"></param>
        /// <returns></returns>
        private string ConvertBytestoIPAddress(byte[] ipaddr)
        {
            return new System.Net.IPAddress(ipaddr).ToString();
        }
        #endregion
    }
    #endregion
}

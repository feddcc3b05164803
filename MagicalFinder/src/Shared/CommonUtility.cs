/*
 * Validates user-entered device names, workgroups, IPv4 and IPv6 settings before they are applied
 * to a device. It also supplies two host-side helpers: a cryptographic random number and the
 * machine's Ethernet and Wi-Fi MAC addresses. The byte-returning Check methods first run
 * SimpleIPv4AddressCheck or SimpleIPv6AddressCheck, then compare raw bytes or masked 32-bit
 * values. Their non-zero codes line up with one of the ERRCODE enums, and each returns 0xFF for an
 * exception caught by its general handler. CheckDeviceIPv4Address has no try block, so its parse
 * failures reach the caller. The class holds no fields, so calls can come in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows;
using System.Text.RegularExpressions;
using System.Text;
using System.Diagnostics;

namespace MagicalFinder.Shared
{
    /// <summary>
    /// 共通ユーティリティ
    /// </summary>
    class CommonUtility
    {
        #region エラーコード

        /// <summary>
        /// CheckDeviceNameの戻り値
        /// </summary>
        public enum ERRCODE_DEVNAME
        {
            /// <summary>
            /// The Check methods return plain bytes rather than these members. CheckDeviceName's
            /// 0x00–0x03 equal these values, with an empty name also reported as 0x01, and 0xFF
            /// from a caught exception has no member here.
            /// </summary>
            NONE = 0,
            HEADINVCHAR = 1,
            INVCHAR = 2,
            CHARLENOVR = 3,
        }

        /// <summary>
        /// CheckWorkGroupの戻り値
        /// </summary>
        public enum ERRCODE_WORKGROUP
        {
            /// <summary>
            /// CheckWorkGroup reports 0x01 only for a leading hyphen, 0x02 for a disallowed
            /// character, and 0x03 when the UTF-8 length exceeds 15 bytes.
            /// </summary>
            NONE = 0,
            HEADINVCHAR = 1,
            INVCHAR = 2,
            CHARLENOVR = 3,
        }

        /// <summary>
        /// CheckIPAddressの戻り値
        /// </summary>
        public enum ERRCODE_IPV4ADDR
        {
            /// <summary>
            /// Values follow the order in which CheckIPAddress runs its tests, so an address that
            /// breaks several rules reports the earliest one.
            /// </summary>
            NONE = 0,
            INPUTFAILED = 1,
            INVALIDADDR = 2,
            SAMESENDADDR = 3,
            SAMEGATEWAY = 4,
            SAMENETADDR = 5,
            SAMEBROADCASTADDR = 6,
            DIFFERENTGATEWAYNETWORK = 7,
        }

        /// <summary>
        /// CheckSubnetMaskの戻り値
        /// </summary>
        public enum ERRCODE_IPV4SUBNET
        {
            /// <summary>
            /// CheckSubnetMask returns 0x01 for text that is not a dotted IPv4 address, and 0x02
            /// for a well-formed mask that is not accepted.
            /// </summary>
            NONE = 0,
            INPUTFAILED = 1,
            INVALIDADDR = 2,
        }

        /// <summary>
        /// CheckDefaultGatewayの戻り値
        /// </summary>
        public enum ERRCODE_IPV4GATEWAY
        {
            /// <summary>
            /// CheckDefaultGateway has no code for a gateway outside the device's network;
            /// CheckIPAddress reports that case as DIFFERENTGATEWAYNETWORK.
            /// </summary>
            NONE = 0,
            INPUTFAILED = 1,
            SAMENETADDR = 2,
            SAMEBROADCASTADDR = 3,
        }

        /// <summary>
        /// CheckDNSの戻り値
        /// </summary>
        public enum ERRCODE_IPV4DNS
        {
            NONE = 0,
            INPUTFAILED = 1,
            INVALIDADDR = 2,
            SAMEBROADCASTADDR = 3,
        }

        /// <summary>
        /// CheckIPv6Addressの戻り値
        /// </summary>
        public enum ERRCODE_IPV6ADDR
        {
            /// <summary>
            /// CheckIPv6Address compares parsed bytes for SAMESENDADDR, SAMEGATEWAY and SAMEDNS, so
            /// differently written forms of one address still match.
            /// </summary>
            NONE = 0,
            INPUTFAILED = 1,
            INVALIDADDR = 2,
            SAMESENDADDR = 3,
            SAMEGATEWAY = 4,
            SAMEDNS = 5,
        }

        /// <summary>
        /// CheckIPv6AddressPrefixの戻り値
        /// </summary>
        public enum ERRCODE_IPV6ADDRPREFIX
        {
            NONE = 0,
            INVALIDPREFIX = 1,
        }

        /// <summary>
        /// CheckIPv6DefaultGatewayの戻り値
        /// </summary>
        public enum ERRCODE_IPV6GATEWAY
        {
            NONE = 0,
            INPUTFAILED = 1,
            INVALIDADDR = 2,
        }

        /// <summary>
        /// CheckIPv6DNSの戻り値
        /// </summary>
        public enum ERRCODE_IPV6DNS
        {
            NONE = 0,
            INPUTFAILED = 1,
            INVALIDADDR = 2,
        }

        #endregion

        #region 乱数生成

        /// <summary>
        /// Fills four bytes from the cryptographic generator and reads them as one uint, so any
        /// value from 0 to 4,294,967,295 can come back, including 0.
        /// </summary>
        public uint GenerateRandomNumber()
        {
            byte[] result = new byte[4];
            using (var rnd = new RNGCryptoServiceProvider())
            {
                rnd.GetBytes(result);
            }
            return BitConverter.ToUInt32(result, 0);
        }

        #endregion

        #region ネットワーク情報取得

        /// <summary>
        /// Networkインターフェースから、物理アドレスを取得する。
        /// コンピュータに有線/無線付いていない場合があるが、それを判定せずにデータは取得する。
        /// </summary>
        /// <returns>物理アドレスの情報</returns>
        public IEnumerable<string> GetMacAddresses()
        {
            // Keeps only Wi-Fi and Ethernet adapters, whether or not they are up, and formats each
            // MAC as lower-case hyphenated hex such as 00-1a-2b-3c-4d-5e. The query is deferred,
            // so the adapters are read again each time the result is enumerated.
            return from address in NetworkInterface.GetAllNetworkInterfaces()
                   where address.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || address.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                   select BitConverter.ToString(address.GetPhysicalAddress().GetAddressBytes()).ToLower();
        }

        /// <summary>
        /// 簡易IPv4アドレスチェック
        /// </summary>
        /// <param name="ipaddr">チェック対象のIPv4Address</param>
        /// <returns>正常の場合はtrue</returns>
        private bool SimpleIPv4AddressCheck(string ipaddr)
        {
            if (ipaddr.Count(c => c == '.') != 3)
            {
                return false;
            }
            IPAddress ip = null;
            if (!IPAddress.TryParse(ipaddr, out ip))
            {
                return false;
            }
            return ip.AddressFamily == AddressFamily.InterNetwork;
        }
        #endregion

        #region AirStationのデバイス名の確認

        private bool ZenkakuCharCheck(Char TargetChar)
        {
            // Any character whose UTF-8 form is longer than one byte counts, which means every
            // non-ASCII character, such as a full-width letter.
            return (1 != Encoding.UTF8.GetByteCount(TargetChar.ToString()));
        }

        /// <summary>
        /// AirStationのデバイス名をチェック
        /// </summary>
        /// <param name="devicename">変更後デバイス名</param>
        /// <returns>正常の場合は0x00、異常の場合はそれ以外</returns>
        public byte CheckDeviceName(string devicename, bool windows)
        {
            try
            {
                // デバイス名を入力しないといけない
                if (string.IsNullOrEmpty(devicename))
                {
                    // An empty or null name is reported with the same 0x01 as a bad first
                    // character.
                    return 0x01;
                }
                bool first = false;
                // Character rules run before the length check, so a name that is both too long and
                // has a bad character returns 0x01 or 0x02, never 0x03.
                foreach (char c in devicename)
                {
                    // With windows set, wide characters skip every character rule. A wide first
                    // character also ends first-character handling, so the next ASCII character is
                    // judged by the later-character rule.
                    if (windows && ZenkakuCharCheck(c))
                    {
                        if (!first)
                        {
                            first = true;
                        }
                    }
                    else if (!first)
                    {
                        // 1文字目は a-z, A-Z, 0-9, _ 以外は使えない
                        first = true;
                        // The first ASCII character may be a letter, digit or underscore but not a
                        // hyphen, while later characters may use a hyphen but not an underscore.
                        // So "_ab-1" passes and "a_b" returns 0x02. Without windows, a wide first
                        // character fails here with 0x01.
                        if (Regex.IsMatch(c.ToString(), "[^a-zA-Z0-9_]"))
                        {
                            return 0x01;
                        }
                    }
                    else
                    {
                        // 2文字以上目は -, a-z, A-Z, 0-9 以外は使えない
                        if (Regex.IsMatch(c.ToString(), "[^-a-zA-Z0-9]"))
                        {
                            return 0x02;
                        }
                    }
                }
                // Length counts UTF-8 bytes, not characters. With windows, five three-byte
                // characters make 15 bytes and pass, while a sixteenth byte returns 0x03; without
                // windows the limit is 14.
                if (Encoding.UTF8.GetByteCount(devicename) > (windows ? 15 : 14))
                {
                    return 0x03;
                }

                return 0x00;
            }
            catch (Exception ec)
            {
                Debug.WriteLine(ec.ToString());
                return 0xFF;
            }
        }

        /// <summary>
        /// AirStationのワークグループ名をチェック
        /// </summary>
        /// <param name="workgroup">変更後ワークグループ名</param>
        /// <returns>正常の場合は0x00、異常の場合はそれ以外</returns>
        public byte CheckWorkGroup(string workgroup, bool windows)
        {
            try
            {
                // 未入力は許可する
                if (string.IsNullOrEmpty(workgroup))
                {
                    // Unlike device names, an empty or null workgroup is accepted.
                    return 0x00;
                }
                bool first = false;
                foreach (char c in workgroup)
                {
                    if (!first)
                    {
                        // 先頭文字はハイフンは使えない
                        first = true;
                        // A leading hyphen is the only first-character rule; the first character
                        // then goes through the same checks as every other character.
                        if (c == '-')
                        {
                            return 0x01;
                        }
                    }
                    // Wide characters are accepted only in Windows mode and return 0x02 otherwise.
                    if (ZenkakuCharCheck(c))
                    {
                        if (windows)
                        {
                            continue;
                        }
                        return 0x02;
                    }
                    // Windows mode takes only ASCII letters and digits, so a hyphen after the
                    // first position returns 0x02 there. The other mode rejects only the listed
                    // punctuation, so characters such as "_", "-", "!" and "@" pass.
                    if (windows)
                    {
                        //英数字のみ使える
                        if (Regex.IsMatch(c.ToString(), "[^a-zA-Z0-9]"))
                        {
                            return 0x02;
                        }
                    }
                    else
                    {
                        switch (c)
                        {
                            case ' ':
                            case '"':
                            case '$':
                            case '\'':
                            case '*':
                            case '+':
                            case '.':
                            case '/':
                            case ':':
                            case ';':
                            case '<':
                            case '=':
                            case '>':
                            case '?':
                            case '[':
                            case '\\':
                            case ']':
                            case '`':
                            case '|':
                            case '~':
                                // 使用できない
                                return 0x02;
                            default:
                                break;
                        }
                    }
                }
                // The 15-byte limit is the same in both modes and counts UTF-8 bytes; for example,
                // five three-byte characters reach exactly 15.
                if (Encoding.UTF8.GetByteCount(workgroup) > 15)
                {
                    return 0x03;
                }

                return 0x00;
            }
            catch (Exception ec)
            {
                Debug.WriteLine(ec.ToString());
                return 0xFF;
            }
        }

        #endregion

        #region IPv4アドレスの確認
        /// <summary>
        /// IPv4アドレス確認用のメソッド
        /// </summary>
        /// <param name="ipaddr">変更後のIPv4アドレス</param>
        /// <param name="app_ipaddr">変更後のIPv4アドレスのリスト</param>
        /// <param name="subnetmask">サブネットマスク</param>
        /// <param name="gateway">デフォルトゲートウェイ</param>
        /// <returns>正常の場合は0x00、異常の場合はそれ以外</returns>
        public byte CheckIPAddress(string ipaddr, List<string> app_ipaddr, string subnetmask, string gateway)
        {
            try
            {
                if (!SimpleIPv4AddressCheck(ipaddr))
                {
                    return 0x01;
                }

                IPAddress ip = IPAddress.Parse(ipaddr);
                byte[] ip_bytes = ip.GetAddressBytes();
                if ((ip_bytes[0] == 0x00 && ip_bytes[1] == 0x00 && ip_bytes[2] == 0x00 && ip_bytes[3] == 0x00) ||
                    (ip_bytes[0] == 0xF0 && ip_bytes[1] == 0x00 && ip_bytes[2] == 0x00 && ip_bytes[3] == 0x00) ||
                    (ip_bytes[0] == 0xE0 && ip_bytes[1] == 0x00 && ip_bytes[2] == 0x00 && ip_bytes[3] == 0x00))
                {
                    // 使用できないアドレス
                    return 0x02;
                }

                // 同じ監視対象に対して IPアドレスが重複している
                foreach (string address in app_ipaddr)
                {
                    // Duplicates, like the gateway comparison that follows, are found by comparing
                    // text rather than parsed addresses. A null list throws and the call returns
                    // 0xFF.
                    if (ipaddr.CompareTo(address) == 0)
                    {
                        return 0x03;
                    }
                }

                // デフォルトゲートウエイ、サブネットマスク関連のエラー判定
                if (ipaddr.CompareTo(gateway) == 0)
                {
                    // デフォルトゲートウエイと同じIPアドレスを入力する
                    return 0x04;
                }

                // An invalid mask or gateway does not fail the address here. It only skips the
                // network, broadcast and same-network tests that need it; CheckSubnetMask and
                // CheckDefaultGateway report those fields themselves.
                bool subnetvalid = SimpleIPv4AddressCheck(subnetmask);
                if (subnetvalid)
                {
                    UInt32 subnet_bytes = BitConverter.ToUInt32(IPAddress.Parse(subnetmask).GetAddressBytes(), 0);
                    UInt32 ip_addr_bytes = BitConverter.ToUInt32(ip.GetAddressBytes(), 0);
                    if ((ip_addr_bytes & (subnet_bytes)) == ip_addr_bytes)
                    {
                        // ネットワークアドレス
                        return 0x05;
                    }
                    else if ((ip_addr_bytes & ~(subnet_bytes)) == ~(subnet_bytes))
                    {
                        // ブロードキャストアドレス
                        return 0x06;
                    }
                }
                bool defaultgatewayvalid = SimpleIPv4AddressCheck(gateway);
                if (subnetvalid && defaultgatewayvalid)
                {
                    UInt32 ui_mask = BitConverter.ToUInt32(IPAddress.Parse(subnetmask).GetAddressBytes(), 0);
                    UInt32 ui_ipaddr = BitConverter.ToUInt32(ip.GetAddressBytes(), 0);
                    UInt32 ui_gateway = BitConverter.ToUInt32(IPAddress.Parse(gateway).GetAddressBytes(), 0);
                    if (ui_gateway != 0x00 && (ui_gateway & ui_mask) != (ui_ipaddr & ui_mask))
                    {
                        // サブネットが違います
                        return 0x07;
                    }
                }
                return 0x00;
            }
            catch (Exception ec)
            {
                Debug.WriteLine(ec.ToString());
                return 0xFF;
            }
        }

        /// <summary>
        /// サブネットマスクの確認用のメソッド
        /// </summary>
        /// <param name="subnetmask">サブネットマスク</param>
        /// <returns>正常の場合は0x00、異常の場合はそれ以外</returns>
        public byte CheckSubnetMask(string subnetmask)
        {
            try
            {
                if (!SimpleIPv4AddressCheck(subnetmask))
                {
                    return 0x01;
                }
                // 255.255.255.252~
                // 128.0.0.0
                byte[] mask_bytes = IPAddress.Parse(subnetmask).GetAddressBytes();
                if ((mask_bytes[0] == 0xFF && mask_bytes[1] == 0xFF && mask_bytes[2] == 0xFF && mask_bytes[3] == 0xFC) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xFF && mask_bytes[2] == 0xFF && mask_bytes[3] == 0xF8) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xFF && mask_bytes[2] == 0xFF && mask_bytes[3] == 0xF0) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xFF && mask_bytes[2] == 0xFF && mask_bytes[3] == 0xE0) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xFF && mask_bytes[2] == 0xFF && mask_bytes[3] == 0xC0) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xFF && mask_bytes[2] == 0xFF && mask_bytes[3] == 0x80) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xFF && mask_bytes[2] == 0xFF && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xFF && mask_bytes[2] == 0xFE && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xFF && mask_bytes[2] == 0xFC && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xFF && mask_bytes[2] == 0xF8 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xFF && mask_bytes[2] == 0xF0 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xFF && mask_bytes[2] == 0xE0 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xFF && mask_bytes[2] == 0xC0 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xFF && mask_bytes[2] == 0x80 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xFF && mask_bytes[2] == 0x00 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xFE && mask_bytes[2] == 0x00 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xFC && mask_bytes[2] == 0x00 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xF8 && mask_bytes[2] == 0x00 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xF0 && mask_bytes[2] == 0x00 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xE0 && mask_bytes[2] == 0x00 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0xC0 && mask_bytes[2] == 0x00 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0x80 && mask_bytes[2] == 0x00 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFF && mask_bytes[1] == 0x00 && mask_bytes[2] == 0x00 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFE && mask_bytes[1] == 0x00 && mask_bytes[2] == 0x00 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xFC && mask_bytes[1] == 0x00 && mask_bytes[2] == 0x00 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xF8 && mask_bytes[1] == 0x00 && mask_bytes[2] == 0x00 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xF0 && mask_bytes[1] == 0x00 && mask_bytes[2] == 0x00 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xE0 && mask_bytes[1] == 0x00 && mask_bytes[2] == 0x00 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0xC0 && mask_bytes[1] == 0x00 && mask_bytes[2] == 0x00 && mask_bytes[3] == 0x00) ||
                     (mask_bytes[0] == 0x80 && mask_bytes[1] == 0x00 && mask_bytes[2] == 0x00 && mask_bytes[3] == 0x00))
                {
                    return 0x00;
                }
                return 0x02;
            }
            catch (Exception ec)
            {
                Debug.WriteLine(ec.ToString());
                return 0xFF;
            }

        }

        /// <summary>
        /// デフォルトゲートウェイの確認用のメソッド
        /// </summary>
        /// <param name="gateway">デフォルトゲートウェイ</param>
        /// <param name="subnetmask">サブネットマスク</param>
        /// <returns>正常の場合は0x00、異常の場合はそれ以外</returns>
        public byte CheckDefaultGateway(string gateway, string subnetmask)
        {
            try
            {
                if (!SimpleIPv4AddressCheck(gateway))
                {
                    return 0x01;
                }

                IPAddress gw = IPAddress.Parse(gateway);
                // The mask is parsed without a prior format check, so an invalid mask throws and
                // returns 0xFF rather than 0x01.
                IPAddress mask = IPAddress.Parse(subnetmask);
                UInt32 ui_gateway = BitConverter.ToUInt32(gw.GetAddressBytes(), 0);
                UInt32 ui_mask = BitConverter.ToUInt32(mask.GetAddressBytes(), 0);
                if (ui_gateway == 0x00000000)
                {
                    return 0x00;
                }
                else if ((ui_gateway & (ui_mask)) == ui_gateway)
                {
                    // ネットワークアドレス
                    return 0x02;
                }
                else if ((ui_gateway & ~(ui_mask)) == ~(ui_mask))
                {
                    // ブロードキャストアドレス
                    return 0x03;
                }
                return 0x00;
            }
            catch (Exception ec)
            {
                Debug.WriteLine(ec.ToString());
                return 0xFF;
            }
        }

        /// <summary>
        /// DNSの確認用のメソッド
        /// </summary>
        /// <param name="dnsaddr">変更後のDNSの情報</param>
        /// <param name="subnetmask">サブネットマスク</param>
        /// <param name="primary"></param>
        /// <returns>正常の場合は0x00、異常の場合はそれ以外</returns>
        public byte CheckDNS(string dnsaddr, string subnetmask, bool primary)
        {
            try
            {
                if (!SimpleIPv4AddressCheck(dnsaddr))
                {
                    return 0x01;
                }

                IPAddress dns = IPAddress.Parse(dnsaddr);
                byte[] dns_bytes = dns.GetAddressBytes();

                // Primaryは0.0.0.0を許可しない
                if (dns_bytes[0] == 0x00 && dns_bytes[1] == 0x00 &&
                     dns_bytes[2] == 0x00 && dns_bytes[3] == 0x00)
                {
                    return primary ? (byte)0x02 : (byte)0x00;
                }

                IPAddress mask = IPAddress.Parse(subnetmask);
                UInt32 ui_dns = BitConverter.ToUInt32(dns.GetAddressBytes(), 0);
                UInt32 ui_mask = BitConverter.ToUInt32(mask.GetAddressBytes(), 0);
                // Only the broadcast form is rejected, so a DNS address whose host bits are zero,
                // or one on another network, is accepted. An unparsable mask throws and returns
                // 0xFF.
                if ((ui_dns & ~(ui_mask)) == ~(ui_mask))
                {
                    // ブロードキャストアドレス
                    return 0x03;
                }
                return 0x00;
            }
            catch (Exception ec)
            {
                Debug.WriteLine(ec.ToString());
                return 0xFF;
            }
        }

        #endregion

        #region IPv6アドレス確認

        private bool SimpleIPv6AddressCheck(string ipaddr)
        {
            IPAddress ip = null;
            if (!IPAddress.TryParse(ipaddr, out ip))
            {
                return false;
            }
            // TryParse also accepts IPv4 text, so the family check is what limits this to
            // InterNetworkV6.
            return ip.AddressFamily == AddressFamily.InterNetworkV6;
        }

        /// <summary>
        /// IPv6アドレス確認用のメソッド
        /// </summary>
        /// <param name="ipaddr">変更後のIPv6アドレス</param>
        /// <param name="app_ipaddr">変更後のIPv6アドレスのリスト</param>
        /// <param name="gateway">デフォルトゲートウェイ</param>
        /// <param name="dns">DNSの情報リスト</param>
        /// <returns>正常の場合は0x00、異常の場合はそれ以外</returns>
        public byte CheckIPv6Address(string ipaddr, List<string> app_ipaddr, string gateway, List<string> dns)
        {
            try
            {
                if (!SimpleIPv6AddressCheck(ipaddr))
                {
                    return 0x01;
                }

                byte[] ip_bytes = IPAddress.Parse(ipaddr).GetAddressBytes();
                // CheckInvalidIPv6Address returns true for acceptable addresses, so false here
                // means the address is outside the allowed ranges.
                if (!CheckInvalidIPv6Address(ip_bytes))
                {
                    return 0x02;
                }

                // 同じ監視対象に対して IPアドレスが重複している
                foreach (string address in app_ipaddr)
                {
                    // List entries are parsed without a format check, so one unparsable entry
                    // makes the whole call return 0xFF.
                    byte[] address_bytes = IPAddress.Parse(address).GetAddressBytes();
                    bool result = true;
                    for (int i = 0; i < ip_bytes.Length; i++)
                    {
                        if (ip_bytes[i] != address_bytes[i])
                        {
                            result = false;
                            break;
                        }
                    }
                    if (result)
                    {
                        return 0x03;
                    }
                }

                // デフォルトゲートウエイ関連のエラー判定
                if (SimpleIPv6AddressCheck(gateway))
                {
                    // The gateway here, and each DNS entry below, is compared only when it is
                    // valid IPv6 text; blank or invalid values are skipped rather than failing
                    // this address.
                    byte[] gateway_bytes = IPAddress.Parse(gateway).GetAddressBytes();
                    bool gateway_result = true;
                    for (int i = 0; i < ip_bytes.Length; i++)
                    {
                        if (ip_bytes[i] != gateway_bytes[i])
                        {
                            gateway_result = false;
                            break;
                        }
                    }
                    if (gateway_result)
                    {
                        // デフォルトゲートウエイと同じIPアドレスを入力する
                        return 0x04;
                    }
                }

                // DNS関連のエラー判定
                foreach (string dnsentry in dns)
                {
                    if (SimpleIPv6AddressCheck(dnsentry))
                    {
                        byte[] dns_bytes = IPAddress.Parse(dnsentry).GetAddressBytes();
                        bool dns_result = true;
                        for (int i = 0; i < ip_bytes.Length; i++)
                        {
                            if (ip_bytes[i] != dns_bytes[i])
                            {
                                dns_result = false;
                                break;
                            }
                        }
                        if (dns_result)
                        {
                            return 0x05;
                        }
                    }
                }

                return 0x00;
            }
            catch (Exception ec)
            {
                Debug.WriteLine(ec.ToString());
                return 0xFF;
            }
        }

        /// <summary>
        /// IPv6プレフィックスの確認用のメソッド
        /// </summary>
        /// <param name="prefix">IPv6アドレスのプレフィックス</param>
        /// <returns>正常の場合は0x00、異常の場合はそれ以外</returns>
        public byte CheckIPv6AddressPrefix(string prefix)
        {
            try
            {
                // byte.Parse throws OverflowException above 255 and FormatException for
                // non-numeric text, and both map to 0x01. Values from 129 to 255 parse but fail
                // the range test, so "64" gives 0x00 while "129" and "300" give 0x01. Null reaches
                // the general handler and gives 0xFF.
                byte b = byte.Parse(prefix);
                if (0 > b || 128 < b)
                {
                    return 0x01;
                }
                return 0x00;
            }
            catch (OverflowException ec)
            {
                Debug.WriteLine(ec.ToString());
                return 0x01;
            }
            catch (FormatException ec)
            {
                Debug.WriteLine(ec.ToString());
                return 0x01;
            }
            catch (Exception ec)
            {
                Debug.WriteLine(ec.ToString());
                return 0xFF;
            }
        }

        /// <summary>
        /// IPv6デフォルトゲートウェイの確認用のメソッド
        /// </summary>
        /// <param name="gateway">デフォルトゲートウェイ</param>
        /// <returns>正常の場合は0x00、異常の場合はそれ以外</returns>
        public byte CheckIPv6DefaultGateway(string gateway)
        {
            try
            {
                if (!SimpleIPv6AddressCheck(gateway))
                {
                    return 0x01;
                }

                byte[] ip_bytes = IPAddress.Parse(gateway).GetAddressBytes();
                // Gateways get a wider range than host addresses, because link-local fe80::/10 is
                // also allowed.
                return CheckInvalidIPv6DefaultGateway(ip_bytes) ? (byte)0x00 : (byte)0x02;
            }
            catch (Exception ec)
            {
                Debug.WriteLine(ec.ToString());
                return 0xFF;
            }
        }

        /// <summary>
        /// IPv6のDNSの確認用のメソッド
        /// </summary>
        /// <param name="dnsaddr">変更後のDNSの情報</param>
        /// <param name="primary"></param>
        /// <returns>正常の場合は0x00、異常の場合はそれ以外</returns>
        public byte CheckIPv6DNS(string dnsaddr, bool primary)
        {
            try
            {
                if (!SimpleIPv6AddressCheck(dnsaddr))
                {
                    return 0x01;
                }

                // An all-zero address (::) is allowed only for a secondary server. For the primary
                // it falls through to the range check and returns 0x02.
                byte[] ip_bytes = IPAddress.Parse(dnsaddr).GetAddressBytes();
                // プライマリ以外は0::0を許可する
                if (!primary && ip_bytes.All(b => b == 0x00))
                {
                    return 0x00;
                }
                if (!CheckInvalidIPv6Address(ip_bytes))
                {
                    return 0x02;
                }

                return 0x00;
            }
            catch (Exception ec)
            {
                Debug.WriteLine(ec.ToString());
                return 0xFF;
            }
        }

        /// <summary>
        /// IPv6のデフォルトゲートウェイに設定できない値をチェックする
        /// </summary>
        /// <param name="IPv6Bytes">IPv6アドレス</param>
        /// <returns>正常の場合はtrue、それ以外はfalse。</returns>
        private bool CheckInvalidIPv6DefaultGateway(byte[] IPv6Bytes)
        {
            // Joins the first two bytes into a 16-bit value, and 0xfe80 to 0xfebf covers
            // fe80::/10. For example, fe80::1 gives 0xfe80 and passes, while fec0::1 goes on to
            // the general check and fails.
            ushort linklocaladdr = (ushort)(IPv6Bytes[0] << 8);
            linklocaladdr += IPv6Bytes[1];
            if (0xfe80 <= linklocaladdr && linklocaladdr <= 0xfebf)
            {
                return true;
            }
            return CheckInvalidIPv6Address(IPv6Bytes);
        }

        /// <summary>
        /// IPv6に設定できない値をチェックする
        /// </summary>
        /// <param name="IPv6Bytes">IPv6アドレス</param>
        /// <returns>正常の場合はtrue、それ以外はfalse。</returns>
        private bool CheckInvalidIPv6Address(byte[] IPv6Bytes)
        {
            // True means usable: a first byte of 0x20–0x3F (2000::/3) except the 2001:db8::/32
            // documentation prefix, or a first byte of 0xFC or 0xFD. Loopback, ::, link-local and
            // multicast all fall through to the final false. For example, 2001:db8::1 and fe80::1
            // give false, while 2400::1 and fd00::1 give true.
            if (0x20 <= IPv6Bytes[0] && IPv6Bytes[0] <= 0x3F)
            {
                if (IPv6Bytes[0] == 0x20 && IPv6Bytes[1] == 0x01 &&
                    IPv6Bytes[2] == 0x0D && IPv6Bytes[3] == 0xB8)
                {
                    // 2001:0db8:
                    return false;
                }

                return true;
            }

            if (IPv6Bytes[0] == 0xFC)
            {
                return true;
            }

            if (IPv6Bytes[0] == 0xFD)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region デバイスのIPv4アドレスが正しいサブネットマスク内にいるかどうかを確認
        public bool CheckDeviceIPv4Address(string ipaddr, string subnetmask, string dev_ipaddr)
        {
            IPAddress ipAddress_win = IPAddress.Parse(ipaddr);
            IPAddress subnetMask = IPAddress.Parse(subnetmask);
            IPAddress ipAddress_air = IPAddress.Parse(dev_ipaddr);

            UInt32 win_ipaddr = BitConverter.ToUInt32(ipAddress_win.GetAddressBytes(), 0);
            UInt32 subnet_mask = BitConverter.ToUInt32(subnetMask.GetAddressBytes(), 0);
            UInt32 air_ipaddr = BitConverter.ToUInt32(ipAddress_air.GetAddressBytes(), 0);

            if ((win_ipaddr & subnet_mask) != (air_ipaddr & subnet_mask))
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}

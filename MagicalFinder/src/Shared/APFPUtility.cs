/*
 * Turns fields of an APFP reply into display decisions. Each method takes raw bytes, such as the
 * reply's operation code, authentication status, or IPv4/IPv6 configuration and set flags. It
 * returns an image path, a visibility or enable flag, or an index, by comparing against the
 * constants in APFValue. The class keeps no state, so the methods can be called in any order and
 * on any instance. Only GetIPv6AddressIndex calls another member, GetAutoIPv6Only.
 */
namespace MagicalFinder.Shared
{
    /// <summary>
    /// APFPに関するユーティリティメソッドを持つクラス
    /// </summary>
    public class APFPUtility
    {
        /// <summary>
        /// APFPの種別をファイル名に変換
        /// </summary>
        /// <param name="apfp_op">APFPの種別</param>
        /// <returns>画像ファイルのパス</returns>
        public string ConvertOpCodeToImageFile(byte apfp_op)
        {
            // Stays empty for any code not listed below, such as APF_WIFIODD_REPLY (0x1B), so
            // callers get an empty string rather than a path or an exception.
            string path = "";

            switch (apfp_op)
            {
                // The four groups pick one of four relative image paths, and several reply codes
                // share one icon; for example, 0x11 and 0x13 both give accesspoint.png.
                case APFValue.APF_REPLY:
                case APFValue.APF_RR_REPLY:
                case APFValue.APF_RA_REPLY:
                case APFValue.APF_WAP_REPLY:
                case APFValue.APF_WRT_REPLY:
                case APFValue.APF_WCB_REPLY:
                case APFValue.APF_WRP_REPLY:
                    path = "./Resources/accesspoint.png";
                    break;
                case APFValue.APF_LANDISK_REPLY:
                case APFValue.APF_NAS_REPLY:
                case APFValue.APF_WSS_REPLY:
                    path = "./Resources/storage.png";
                    break;
                case APFValue.APF_IPCAM_REPLY:
                    path = "./Resources/ipcam.png";
                    break;
                case APFValue.APF_RT_REPLY:
                case APFValue.APF_STB_REPLY:
                case APFValue.APF_IPTUNER_REPLY:
                case APFValue.APF_VPNBOX_REPLY:
                case APFValue.APF_WIRED_DEVICE_REPLY:
                    path = "./Resources/wired_dev.png";
                    break;
            }

            return path;
        }

        /// <summary>
        /// 認証結果が成功かどうかを返す
        /// </summary>
        /// <param name="apfp_authstatus">認証結果</param>
        /// <returns>成功であればtrue</returns>
        public bool IsSuccessAuthStatus(byte apfp_authstatus)
        {
            // Only APF_SUCCESS (0x00) counts, and every error code, including APF_ERR_BUSY, gives
            // false; use IsBusyAuthStatus to tell busy apart from other failures.
            if (apfp_authstatus == APFValue.APF_SUCCESS)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 認証結果がビジーかどうかを返す
        /// </summary>
        /// <param name="apfp_authstatus">認証結果</param>
        /// <returns>認証がビジーであればtrue</returns>
        public bool IsBusyAuthStatus(byte apfp_authstatus)
        {
            // True only for APF_ERR_BUSY (0x04); wrong password, timeout and locked all give
            // false.
            if (apfp_authstatus == APFValue.APF_ERR_BUSY)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Authenticationエンコードが正しいかどうかを返す
        /// </summary>
        /// <param name="apfp_op">APFPの種別</param>
        /// <param name="apfp_base64">パスワード</param>
        /// <returns>正しければtrue</returns>
        public bool CheckEncodeAuthentication(byte apfp_op, bool apfp_base64)
        {
            // LANDISK and WSS replies pass whatever the flag says, and any other code passes only
            // when apfp_base64 is true. For example, op 0x11 with false gives false, while op 0x07
            // with false gives true.
            if (!(apfp_op == APFValue.APF_LANDISK_REPLY || apfp_op == APFValue.APF_WSS_REPLY) && !apfp_base64)
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// WSSかどうかを返す
        /// </summary>
        /// <param name="apfp_op">APFPの種別</param>
        /// <returns>WSSであればtrue</returns>
        public bool IsWSSOperationCode(byte apfp_op)
        {
            if (apfp_op == APFValue.APF_WSS_REPLY)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// IPv4の表示可否を返す
        /// </summary>
        /// <param name="ProtocolVer2">プロトコルバージョン2かどうかを判定</param>
        /// <param name="apfp_ipv4_cfg">apfp_ipv4_cfgの情報</param>
        /// <returns>表示するならばtrue</returns>
        public bool GetIPv4Visible(bool ProtocolVer2, byte apfp_ipv4_cfg)
        {
            // Before protocol version 2 the config byte is ignored and IPv4 is always shown; from
            // version 2 on, any non-zero apfp_ipv4_cfg shows it.
            if (ProtocolVer2)
            {
                if (apfp_ipv4_cfg != 0x00)
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// IPv6の表示可否を返す
        /// </summary>
        /// <param name="ProtocolVer2">プロトコルバージョン2かどうかを判定</param>
        /// <param name="apfp_ipv6_cfg">apfp_ipv6_cfgの情報</param>
        /// <returns>表示するならばtrue</returns>
        public bool GetIPv6Visible(bool ProtocolVer2, byte apfp_ipv6_cfg)
        {
            // Unlike IPv4, IPv6 is hidden for every pre-version-2 reply, whatever the config byte
            // holds.
            if (!ProtocolVer2)
            {
                return false;
            }
            if (apfp_ipv6_cfg != 0x00)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 表示するかどうかを返す
        /// </summary>
        /// <param name="apfp_op">APFPの種別</param>
        /// <returns>表示するならばtrue</returns>
        public bool GetDHCPVisible(byte apfp_op)
        {
            bool ret = true;

            // The same four codes (0x05, 0x11, 0x14, 0x19) are excluded here and in
            // GetDefaultGatewayEnable, and every other code, including unknown ones, gives true.
            switch (apfp_op)
            {
                case APFValue.APF_RR_REPLY:
                case APFValue.APF_WRT_REPLY:
                case APFValue.APF_RT_REPLY:
                case APFValue.APF_VPNBOX_REPLY:
                    ret = false;
                    break;
                default:
                    ret = true;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// デフォルトゲートウェイのEnable情報を返す
        /// </summary>
        /// <param name="apfp_op">APFPの種別</param>
        /// <returns>Enableであればtrue</returns>
        public bool GetDefaultGatewayEnable(byte apfp_op)
        {
            bool ret = true;
            // Keep this list in step with GetDHCPVisible, which switches on the same four codes.
            switch (apfp_op)
            {
                case APFValue.APF_RR_REPLY:
                case APFValue.APF_WRT_REPLY:
                case APFValue.APF_RT_REPLY:
                case APFValue.APF_VPNBOX_REPLY:
                    ret = false;
                    break;
                default:
                    ret = true;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// デバイス名のEnable情報を返す
        /// </summary>
        /// <param name="apfp_op">APFPの種別</param>
        /// <returns>Enableであればtrue</returns>
        public bool GetDeviceNameEnable(byte apfp_op)
        {
            bool ret;

            // Only LANDISK, NAS and WSS replies allow the device name, and every other code,
            // including unknown ones, gives false.
            if ((apfp_op == APFValue.APF_LANDISK_REPLY) ||
                 (apfp_op == APFValue.APF_NAS_REPLY) ||
                 (apfp_op == APFValue.APF_WSS_REPLY))
            {
                ret = true;
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// IPv6のアドレスをセットするインデックスを返す
        /// </summary>
        /// <param name="apfp_ipv6_cfg">apfp_ipv6_cfgの情報</param>
        /// <param name="apfp_ipv6_set_flag">apfp_ipv6_set_flagの情報</param>
        /// <returns>インデックス</returns>
        public int GetIPv6AddressIndex(byte apfp_ipv6_cfg, byte apfp_ipv6_set_flag, byte apfp_op)
        {
            // Every branch below assigns index, so -1 is never returned.
            int index = -1;
            switch (apfp_ipv6_cfg)
            {
                // With cfg 0x02, only flag 1 selects slot 1, and any other flag falls back to slot
                // 0.
                case 0x02:
                    // IPv6 (Auto IPv6)
                    index = (apfp_ipv6_set_flag == 1) ? 1 : 0;
                    break;
                // With cfg 0x03, flag 2 maps to slot 2, and flags other than 1 and 2 give 0.
                case 0x03:
                    // IPv6 (Auto IPv6 and stateful)
                    if (apfp_ipv6_set_flag == 1)
                    {
                        index = 1;
                    }
                    else if (apfp_ipv6_set_flag == 2)
                    {
                        index = 2;
                    }
                    else
                    {
                        index = 0;
                    }
                    break;
                // With cfg 0x04, it is flag 3 (not 2) that maps to slot 2; for example, cfg 0x04
                // with flag 2 gives 0, while cfg 0x03 with flag 2 gives 2.
                case 0x04:
                    // IPv6 (Auto IPv6 and stateless)
                    if (apfp_ipv6_set_flag == 1)
                    {
                        index = 1;
                    }
                    else if (apfp_ipv6_set_flag == 3)
                    {
                        index = 2;
                    }
                    else
                    {
                        index = 0;
                    }
                    break;
                // Any cfg other than 0x02–0x04 lands here, including 0x05, which
                // GetIPv6AddressEnable treats as enabled. Flag 255 gives 0, flag 3 gives 2 only
                // for LANDISK or WSS, and flag 4 gives 2. Every other flag is returned unchanged,
                // so flag 3 from a router gives 3 and flag 5 gives 5, and the result can exceed 2.
                default:
                    // IPv6 is disabled
                    if (apfp_ipv6_set_flag == 255)
                    {
                        // IPv6 disabled device.
                        index = 0;
                    }
                    else if (GetAutoIPv6Only(apfp_op) && apfp_ipv6_set_flag == 3)
                    {
                        index = 2;
                    }
                    else if (apfp_ipv6_set_flag == 4)
                    {
                        index = 2;
                    }
                    else
                    {
                        index = apfp_ipv6_set_flag;
                    }
                    break;
            }

            return index;
        }

        /// <summary>
        /// IPv6のアドレスのEnableを返す
        /// </summary>
        /// <param name="apfp_ipv6_cfg">apfp_ipv6_cfgの情報</param>
        /// <param name="apfp_ipv6_set_flag">apfp_ipv6_set_flagの情報</param>
        /// <returns>Enableであればtrue</returns>
        public bool GetIPv6AddressEnable(byte apfp_ipv6_cfg, byte apfp_ipv6_set_flag)
        {
            // Enabled only when cfg is 0x02–0x05 and the set flag is exactly 1. For example, cfg
            // 0x03 with flag 2 gives false, even though GetIPv6AddressIndex maps that pair to slot
            // 2.
            bool ret = false;
            switch (apfp_ipv6_cfg)
            {
                case 0x02:
                case 0x03:
                case 0x04:
                case 0x05:
                    ret = (apfp_ipv6_set_flag == 1) ? true : false;
                    break;
                default:
                    // IPv6の未使用
                    ret = false;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// IPv4のDNSのインデックスを返す
        /// </summary>
        /// <param name="apfp_ipv4_dns_cfg">apfp_ipv4_dns_cfgの情報</param>
        /// <param name="apfp_ipv4_dns_set_flag">apfp_ipv4_dns_set_flagの情報</param>
        /// <returns>インデックス</returns>
        public int GetIPv4DNSIndex(byte apfp_ipv4_dns_cfg, byte apfp_ipv4_dns_set_flag)
        {
            int index = -1;
            // Only cfg 0x02 with flag 0x01 yields index 1. Manual DNS, flag 0x02, any other flag
            // and any other cfg all yield 0.
            switch (apfp_ipv4_dns_cfg)
            {
                case 0x01:
                    // DNS Manual
                    index = 0;
                    break;
                case 0x02:
                    // DNS Auto
                    if (apfp_ipv4_dns_set_flag == 0x02)
                    {
                        index = 0;
                    }
                    else if (apfp_ipv4_dns_set_flag == 0x01)
                    {
                        index = 1;
                    }
                    else
                    {
                        index = 0;
                    }
                    break;
                default:
                    index = 0;
                    break;
            }

            return index;
        }

        /// <summary>
        /// IPv6のDNSのインデックスを返す
        /// </summary>
        /// <param name="apfp_ipv6_dns_cfg">apfp_ipv6_dns_cfgの情報</param>
        /// <param name="apfp_ipv6_dns_set_flag">apfp_ipv6_dns_set_flagの情報</param>
        /// <returns>インデックス</returns>
        public int GetIPv6DNSIndex(byte apfp_ipv6_dns_cfg, byte apfp_ipv6_dns_set_flag)
        {
            int index = -1;

            // Manual DNS can reach only slots 0 and 1. Slot 2 comes only from the non-manual path
            // with flag 0x02, and any flag other than 1 or 2 gives 0.
            if (apfp_ipv6_dns_cfg == 0x01)
            {
                // DNS Manual
                if (apfp_ipv6_dns_set_flag == 1)
                {
                    // GetDNSIPv6 Success
                    index = 1;
                }
                else
                {
                    index = 0;
                }
            }
            // DNS Auto
            else if (apfp_ipv6_dns_set_flag == 0x02)
            {
                // GetDNS(dhcpc6) Success
                index = 2;
            }
            else if (apfp_ipv6_dns_set_flag == 1)
            {
                // GetDNSIPv6 Success
                index = 1;
            }
            else
            {
                index = 0;
            }

            return index;
        }

        /// <summary>
        /// Auto IPv6 Onlyかどうかを返す
        /// </summary>
        /// <param name="apfp_op">APFPの種別</param>
        /// <returns>Auto IPv6 Onlyであればtrue</returns>
        public bool GetAutoIPv6Only(byte apfp_op)
        {
            // LANDISK and WSS are the only codes treated as auto-IPv6-only. GetIPv6AddressIndex
            // relies on this to map flag 3 to slot 2 when cfg is outside 0x02–0x04.
            bool ret = false;
            if (apfp_op == APFValue.APF_LANDISK_REPLY || apfp_op == APFValue.APF_WSS_REPLY)
                ret = true;
            else
                ret = false;

            return ret;
        }
    }
}

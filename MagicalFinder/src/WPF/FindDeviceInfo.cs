/*
 * Wraps one discovered device record for data binding. The constructor takes the local connection
 * settings (addresses, IPv6 and protocol-version support, send and receive ports) and a device
 * record. It copies the record's fields into this object's inherited fields and derives display
 * values from them. Those values are the device name and workgroup split out of the raw name, an
 * icon file chosen from the opcode, a BASE64 password flag, and IPv4/IPv6 visibility flags from
 * APFPUtility. The class has no other members, so later changes to the inherited fields do not
 * update the derived fields.
 */
using System;
using MagicalFinder.Shared;

namespace MagicalFinder.WPF
{
    /// <summary>
    /// 検出パラメータ情報
    /// 検出パラメータ(データバインディング用)
    /// </summary>
    public class FindDeviceInfo : MagicalFinderLib.Shared.APFPStruct
    {
        /// <summary>
        /// IPv4アドレス
        /// </summary>
        public string IPv4Address;

        /// <summary>
        /// IPv6アドレス
        /// </summary>
        public string IPv6Address;

        /// <summary>
        /// IPv6サポートフラグ
        /// </summary>
        public bool IPv6Support;

        /// <summary>
        /// プロトコルver2サポートフラグ
        /// </summary>
        public bool ProtocolVer2;

        /// <summary>
        /// 送信ポート番号
        /// </summary>
        public ushort SendPortNumber;

        /// <summary>
        /// 受信ポート番号
        /// </summary>
        public ushort RecvPortNumber;

        /// <summary>
        /// 機器名
        /// </summary>
        public string APFP_DeviceName;

        /// <summary>
        /// WORKGROUP
        /// </summary>
        public string APFP_DeviceWorkGroup;

        /// <summary>
        /// 機器アイコン
        /// </summary>
        public string APFP_DeviceIconFile;

        /// <summary>
        /// ワークグループ対応機器であるか
        /// </summary>
        public Nullable<bool> APFP_WorkGroup;

        /// <summary>
        /// パスワードBASE64暗号化対応であるか
        /// </summary>
        public bool APFP_BASE64;

        /// <summary>
        /// IPv4アドレス表示の有無
        /// </summary>
        public bool APFP_IPv4Visible;

        /// <summary>
        /// IPv6アドレス表示の有無
        /// </summary>
        public bool APFP_IPv6Visible;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="IPv4Address"></param>
        /// <param name="IPv6Address"></param>
        /// <param name="IPv6Support"></param>
        /// <param name="ProtocolVer2"></param>
        /// <param name="SendPortNumber"></param>
        /// <param name="RecvPortNumber"></param>
        /// <param name="DeviceData"></param>
        public FindDeviceInfo(string IPv4Address, string IPv6Address, bool IPv6Support, bool ProtocolVer2, ushort SendPortNumber, ushort RecvPortNumber,
            MagicalFinderLib.Shared.APFPStruct DeviceData)
        {
            // Start and end entries bracket the constructor in the application log; the debug
            // entry records the connection arguments but none of the device record.
            App.Log.Info("START", this.GetType().Name, ".ctor");

            App.Log.Debug(string.Format("IPv4Address={0}, IPv6Address={1}, IPv6Support={2}, ProtocolVer2={3} " +
                "SendPortNumber={4} RecvPortNumber={5}",
                IPv4Address, IPv6Address, IPv6Support, ProtocolVer2,
                SendPortNumber, RecvPortNumber), this.GetType().Name, ".ctor");

            // 値を格納
            this.IPv4Address = IPv4Address;
            this.IPv6Address = IPv6Address;
            this.IPv6Support = IPv6Support;
            this.ProtocolVer2 = ProtocolVer2;
            this.SendPortNumber = SendPortNumber;
            this.RecvPortNumber = RecvPortNumber;

            // privateメンバ
            this.APFP_DeviceName = DeviceData.apfp_dev_name;
            // These are the defaults for a raw name with neither separator: the whole name is the
            // device name, the workgroup is empty and APFP_WorkGroup stays null. Null therefore
            // means "no workgroup information", as distinct from true or false.
            this.APFP_DeviceWorkGroup = "";
            this.APFP_WorkGroup = null;
            // '@' is tested before '?', so a name containing both is split on '@'. Example:
            // "PRN01@OFFICE" gives APFP_DeviceName "PRN01", APFP_DeviceWorkGroup "OFFICE" and
            // APFP_WorkGroup true; only the first two split parts are used, so "A@B@C" yields "A"
            // and "B".
            if (DeviceData.apfp_dev_name.IndexOf('@') != -1)
            {
                string[] apfp_dev_name = DeviceData.apfp_dev_name.Split('@');
                this.APFP_DeviceName = apfp_dev_name[0];
                this.APFP_DeviceWorkGroup = apfp_dev_name[1];
                this.APFP_WorkGroup = true;
            }
            else if (DeviceData.apfp_dev_name.IndexOf('?') != -1)
            {
                // '?' uses the same name/workgroup layout but sets APFP_WorkGroup to false, e.g.
                // "PRN01?OFFICE" gives "PRN01", "OFFICE" and false.
                string[] apfp_dev_name = DeviceData.apfp_dev_name.Split('?');
                this.APFP_DeviceName = apfp_dev_name[0];
                this.APFP_DeviceWorkGroup = apfp_dev_name[1];
                this.APFP_WorkGroup = false;
            }

            // The icon file is chosen from the record's opcode alone; the same opcode is also
            // copied into apfp_op below.
            Shared.APFPUtility APFPUtility = new Shared.APFPUtility();
            this.APFP_DeviceIconFile = APFPUtility.ConvertOpCodeToImageFile(DeviceData.apfp_op);

            // BASE64暗号化対応機器
            this.APFP_BASE64 = false;
            // Only an exact match of the password field with this fixed marker value sets the
            // flag; any other content leaves APFP_BASE64 false.
            if (DeviceData.apfp_password == "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF")
            {
                this.APFP_BASE64 = true;
            }

            // IPv4,IPv6アドレス表示
            this.APFP_IPv4Visible = APFPUtility.GetIPv4Visible(ProtocolVer2, DeviceData.apfp_ipv4_cfg);
            // Both flags depend on the ProtocolVer2 argument as well as the record, so the same
            // record can show different addresses depending on the protocol version passed in.
            this.APFP_IPv6Visible = APFPUtility.GetIPv6Visible(ProtocolVer2, DeviceData.apfp_ipv6_cfg);

            // publicメンバ
            this.apfp_op = DeviceData.apfp_op;
            // The record is copied field by field into the inherited fields, so this instance can
            // be used wherever the record type is expected while also carrying the derived display
            // fields.
            this.apfp_authstatus = DeviceData.apfp_authstatus;
            this.apfp_flags = DeviceData.apfp_flags;
            this.apfp_app_mac = DeviceData.apfp_app_mac;
            this.apfp_dev_addr = DeviceData.apfp_dev_addr;
            this.apfp_dev_mask = DeviceData.apfp_dev_mask;
            this.apfp_dev_gw = DeviceData.apfp_dev_gw;
            this.apfp_httppt = DeviceData.apfp_httppt;
            this.apfp_mac = DeviceData.apfp_mac;
            // apfp_dev_name keeps the raw name including any '@' or '?' part, whereas
            // APFP_DeviceName above holds only the part before the separator.
            this.apfp_dev_name = DeviceData.apfp_dev_name;
            this.apfp_password = DeviceData.apfp_password;
            this.apfp_ipv4_cfg = DeviceData.apfp_ipv4_cfg;
            this.apfp_ipv4_dns_cfg = DeviceData.apfp_ipv4_dns_cfg;
            this.apfp_ipv6_cfg = DeviceData.apfp_ipv6_cfg;
            this.apfp_ipv6_dns_cfg = DeviceData.apfp_ipv6_dns_cfg;
            this.apfp_name_cfg = DeviceData.apfp_name_cfg;
            this.apfp_product_name = DeviceData.apfp_product_name;
            this.apfp_fw_major_ver = DeviceData.apfp_fw_major_ver;
            this.apfp_fw_minor_ver = DeviceData.apfp_fw_minor_ver;
            this.apfp_fw_build_num = DeviceData.apfp_fw_build_num;
            this.apfp_dev_category = DeviceData.apfp_dev_category;
            this.apfp_dev_structure = DeviceData.apfp_dev_structure;
            this.apfp_ipv6_set_flag = DeviceData.apfp_ipv6_set_flag;
            this.apfp_ipv6_link_local_addr = DeviceData.apfp_ipv6_link_local_addr;
            this.apfp_ipv6_global_addr = DeviceData.apfp_ipv6_global_addr;
            this.apfp_ipv6_gateway_addr = DeviceData.apfp_ipv6_gateway_addr;
            this.apfp_ipv6_on = DeviceData.apfp_ipv6_on;
            this.apfp_ipv4_dns_set_flag = DeviceData.apfp_ipv4_dns_set_flag;
            this.apfp_ipv4_dns_primary_dns_addr = DeviceData.apfp_ipv4_dns_primary_dns_addr;
            this.apfp_ipv4_dns_secondary_dns_addr = DeviceData.apfp_ipv4_dns_secondary_dns_addr;
            this.apfp_ipv4_dns_on = DeviceData.apfp_ipv4_dns_on;
            this.apfp_ipv6_dns_set_flag = DeviceData.apfp_ipv6_dns_set_flag;
            this.apfp_ipv6_dns_primary_dns_addr = DeviceData.apfp_ipv6_dns_primary_dns_addr;
            this.apfp_ipv6_dns_secondary_dns_addr = DeviceData.apfp_ipv6_dns_secondary_dns_addr;
            this.apfp_ipv6_dns_on = DeviceData.apfp_ipv6_dns_on;

            App.Log.Info("END", this.GetType().Name, ".ctor");
        }
    }
}

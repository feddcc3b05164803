/*
 * Collects Windows-specific helpers for the WPF front end: reading local adapter settings,
 * building paths next to the executable or to the bundled manuals, filtering keystrokes in address
 * boxes, opening the help page and turning an authentication status byte into a resource message.
 * Every adapter lookup here enumerates only Ethernet and Wi-Fi interfaces whose status is Up, so
 * loopback, tunnel and disconnected adapters never contribute. The key checks build on each other:
 * the IPv4 check adds period keys to the decimal check, and the IPv6 check adds three separator
 * keys to the hexadecimal check, which adds A–F to the decimal check. All members are static and
 * keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Input;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Windows;
using MagicalFinder.WPF.Properties;
using System.Globalization;

namespace MagicalFinder.WPF
{
    /// <summary>
    /// GetIPv4Address and GetIPv6Address return every unicast address of one family across all
    /// selected adapters, in adapter order, with duplicates kept and no prefix attached.
    /// GetNicInformation instead returns one NICParameter per selected adapter that has at least
    /// one unicast address.
    /// </summary>
    internal class PlatformUniqueUtility
    {
        /// <summary>
        /// NIC情報 取得
        /// </summary>
        /// <returns>NIC情報</returns>
        public static List<NICParameter> GetNicInformation()
        {
            // NIC情報 列挙体変数
            List<NICParameter> result = new List<NICParameter>();

            // 有線NICもしくは無線NICが動作しているネットワークインターフェース分処理を実行する
            foreach (NetworkInterface NIC in
                    NetworkInterface.GetAllNetworkInterfaces()
                    .Where(ni => (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                    ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet) && 
                    (ni.OperationalStatus == OperationalStatus.Up)))
            {

                // ネットワークアダプター毎の情報
                IPInterfaceProperties Properties = NIC.GetIPProperties();

                // 割り当て対象のIPアドレスが存在する場合
                if (0 < Properties.UnicastAddresses.Count)
                {
                    // NIC情報 構造体変数
                    NICParameter nicParam = new NICParameter();

                    // NIC名の設定
                    nicParam.NICName = NIC.Name + " " + NIC.Description;

                    // IPAddress分ループ処理
                    for (int UICount = 0; Properties.UnicastAddresses.Count > UICount; UICount++)
                    {
                        // IPv4
                        if (Properties.UnicastAddresses[UICount].Address.AddressFamily ==
                            AddressFamily.InterNetwork)
                        {
                            // IPアドレスの設定
                            nicParam.IPv4Address = Properties.UnicastAddresses[UICount].Address.ToString();

                            // サブネットマスクの設定
                            nicParam.IPv4SubnetMask = Properties.UnicastAddresses[UICount].IPv4Mask.ToString();
                        }

                        // IPv6
                        else if (Properties.UnicastAddresses[UICount].Address.AddressFamily ==
                            AddressFamily.InterNetworkV6)
                        {
                            // リンクローカルアドレス
                            if (Properties.UnicastAddresses[UICount].Address.IsIPv6LinkLocal)
                            {
                                // Link-local addresses are stored without a prefix length; when an
                                // adapter has several, each overwrites the previous one, so the
                                // last in the list is kept, as with the IPv4 address and mask
                                // above.
                                nicParam.IPv6LinkLocalAddress =
                                    Properties.UnicastAddresses[UICount].Address.ToString();
                            }

                            // グローバル/ユニークローカルアドレス
                            else
                            { 
                                // Each non-link-local IPv6 address, global or unique local, is
                                // stored as the address, '/', then the prefix length, so a /64
                                // address ends in "/64". A later one overwrites an earlier one,
                                // and the gateway loop below follows the same last-wins rule per
                                // family.
                                nicParam.IPv6GlobalAddress =
                                    Properties.UnicastAddresses[UICount].Address.ToString() + "/" +
                                    Properties.UnicastAddresses[UICount].PrefixLength.ToString();
                            }
                        }
                    }

                    // GatewayAddress分ループ処理
                    for (int GWCount = 0; Properties.GatewayAddresses.Count > GWCount; GWCount++)
                    {
                        // IPv4のデフォルトゲートウェイ
                        if (Properties.GatewayAddresses[GWCount].Address.AddressFamily ==
                            AddressFamily.InterNetwork)
                        {
                            // デフォルトゲートウェイの設定
                            nicParam.IPv4DefaultGateway = Properties.GatewayAddresses[GWCount].Address.ToString();
                        }
                        // IPv6のデフォルトゲートウェイ
                        else if (Properties.GatewayAddresses[GWCount].Address.AddressFamily ==
                            AddressFamily.InterNetworkV6)
                        {
                            // デフォルトゲートウェイの設定
                            nicParam.IPv6DefaultGateway = Properties.GatewayAddresses[GWCount].Address.ToString();
                        }
                    }

                    // DnsAddress分ループ処理
                    for (int DnsCount = 0; Properties.DnsAddresses.Count > DnsCount; DnsCount++)
                    {
                        // IPv4のDNS
                        if (Properties.DnsAddresses[DnsCount].AddressFamily == AddressFamily.InterNetwork)
                        {
                            // プライマリDNSの設定
                            if (nicParam.IPv4PrimaryDNS == null)
                            {
                                // The primary slot takes the first IPv4 DNS server in list order,
                                // because it is filled only while still null.
                                nicParam.IPv4PrimaryDNS = Properties.DnsAddresses[DnsCount].ToString();
                            }

                            // セカンダリDNSの設定
                            else
                            {
                                // Each later IPv4 server overwrites the secondary slot, so with
                                // three servers the first is primary and the third, not the
                                // second, ends up as secondary.
                                nicParam.IPv4SecondaryDNS = Properties.DnsAddresses[DnsCount].ToString();
                            }
                        }
                        // IPv6のDNS
                        else if (Properties.DnsAddresses[DnsCount].AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            // プライマリDNSの設定
                            if (nicParam.IPv6PrimaryDNS == null && Properties.DnsAddresses[DnsCount].IsIPv6SiteLocal == false)
                            {
                                // Site-local IPv6 DNS addresses fail both conditions and are
                                // skipped, so an adapter listing only site-local servers leaves
                                // both IPv6 DNS fields null.
                                nicParam.IPv6PrimaryDNS = Properties.DnsAddresses[DnsCount].ToString();
                            }

                            // セカンダリDNSの設定
                            else if (nicParam.IPv6PrimaryDNS != null && Properties.DnsAddresses[DnsCount].IsIPv6SiteLocal == false)
                            {
                                // This follows the same scheme as IPv4: the first non-site-local
                                // server is primary and the last later one is secondary.
                                nicParam.IPv6SecondaryDNS = Properties.DnsAddresses[DnsCount].ToString();
                            }
                        }
                    }

                    // NIC情報 列挙体に構造体変数情報を格納する
                    result.Add(nicParam);
                }
            }

            // NIC情報 列挙体変数
            return result;
        }

        /// <summary>
        /// IPv4アドレス 取得
        /// </summary>
        /// <returns>IPv4アドレス</returns>
        public static List<string> GetIPv4Address()
        {
            // IPv4アドレス 列挙体変数
            List<string> result = new List<string>();

            // 有線NICもしくは無線NICが動作しているネットワークインターフェース分処理を実行する
            foreach (NetworkInterface NIC in 
                NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet) &&
                (ni.OperationalStatus == OperationalStatus.Up)))
            {
                // ネットワークアダプター毎の情報
                IPInterfaceProperties Properties = NIC.GetIPProperties();

                // IPAddress分ループ処理
                for(int UICount = 0; Properties.UnicastAddresses.Count > UICount; UICount++)
                {                    
                    // IPアドレスの設定
                    if (Properties.UnicastAddresses[UICount].Address.AddressFamily ==
                        AddressFamily.InterNetwork)
                    {
                        // IPv4アドレス 列挙体に構造体変数情報を格納する
                        result.Add(Properties.UnicastAddresses[UICount].Address.ToString());
                    }
                }
            }

            // IPv4アドレス 列挙体変数
            return result;
        }

        /// <summary>
        /// IPv6アドレス 取得
        /// </summary>
        /// <returns>IPv6アドレス</returns>
        public static List<string> GetIPv6Address()
        {
            // IPv6アドレス 列挙体変数
            List<string> result = new List<string>();

            // 有線NICもしくは無線NICが動作しているネットワークインターフェース分処理を実行する
            foreach (NetworkInterface NIC in
                NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet) &&
                (ni.OperationalStatus == OperationalStatus.Up)))
            {
                // ネットワークアダプター毎の情報
                IPInterfaceProperties Properties = NIC.GetIPProperties();

                // IPAddress分ループ処理
                for (int UICount = 0; Properties.UnicastAddresses.Count > UICount; UICount++)
                {
                    // IPアドレスの設定
                    if (Properties.UnicastAddresses[UICount].Address.AddressFamily ==
                        AddressFamily.InterNetworkV6)
                    {
                        // IPv6アドレス 列挙体に構造体変数情報を格納する
                        result.Add(Properties.UnicastAddresses[UICount].Address.ToString());
                    }
                }
            }

            // IPv6アドレス 列挙体変数
            return result;
        }

        /// <summary>
        /// 端末上のサブネットマスク 取得
        /// </summary>
        /// <param name="TerminalIPv4Address">端末に設定されているIPv4アドレス</param>
        /// <returns>端末上のサブネットマスク</returns>
        public static string GetTerminalSubnetMask(string TerminalIPv4Address)
        {
            // 有線NICもしくは無線NICが動作しているネットワークインターフェース分処理を実行する
            foreach (NetworkInterface NIC in
                NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet) &&
                (ni.OperationalStatus == OperationalStatus.Up)))
            {
                // ネットワークアダプター毎の情報
                IPInterfaceProperties Properties = NIC.GetIPProperties();

                // 割り当て対象のIPアドレスが存在する場合
                if (0 < Properties.UnicastAddresses.Count)
                {
                    // IPAddress分ループ処理
                    for (int UICount = 0; Properties.UnicastAddresses.Count > UICount; UICount++)
                    {
                        // IPアドレスの設定
                        if (Properties.UnicastAddresses[UICount].Address.AddressFamily == AddressFamily.InterNetwork && 
                            TerminalIPv4Address == Properties.UnicastAddresses[UICount].Address.ToString())
                        {
                            return Properties.UnicastAddresses[UICount].IPv4Mask.ToString();
                        }
                    }
                }
            }

            // 端末に設定されているIPv4アドレスが存在しない場合
            return "";
        }

        /// <summary>
        /// ローカル上のパス 取得
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns>ローカル上のパス</returns>
        /// <remarks>
        /// リソースのファイル名を指定することで、
        /// exeと同じフォルダ上のパス情報を取得することができる。
        /// </remarks>
        public static string GetLocalFilePath(string filename)
        {
            // ファイルパス作成用
            string[] pathParam = { Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), filename };

            // Joins the directory of the executing assembly's file with the given name without
            // checking that the file exists; a rooted name replaces the directory, as Path.Combine
            // does.
            return Path.Combine(pathParam);
        }

        /// <summary>
        /// 機能の種類により変化するキーコード判定（IPv4アドレス）
        /// </summary>
        /// <param name="InputKey">入力されたキー</param>
        /// <returns>判定結果</returns>
        /// <remarks>引数のキーを画面の機能により判別</remarks>
        public static bool CheckIPv4AddressKey(Key InputKey)
        {
            //シフトが押下された場合、入力を許可しない
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                // Shift combinations are refused before the key itself is examined, so shifted
                // digits never pass. Otherwise the main-keyboard period, the numpad decimal key,
                // digits and Backspace are accepted.
                return false;
            }

            // 引数のキーが機能によって使用できるキーか判定
            return (InputKey == Key.OemPeriod || InputKey == Key.Decimal || PlatformUniqueUtility.CheckDecimalKey(InputKey));
        }

        /// <summary>
        /// 機能の種類により変化するキーコード判定（IPv6アドレス）
        /// </summary>
        /// <param name="InputKey">入力されたキー</param>
        /// <returns>判定結果</returns>
        /// <remarks>引数のキーを画面の機能により判別</remarks>
        public static bool CheckIPv6AddressKey(Key InputKey)
        {
            //シフトが押下された場合、入力を許可しない
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                // The same Shift rule as the IPv4 check applies; beyond it, Oem1, Oem2 and the
                // numpad divide key are accepted on top of the hexadecimal set.
                return false;
            }

            // 引数のキーが機能によって使用できるキーか判定
            return (InputKey == Key.Oem1 || InputKey == Key.Divide || InputKey == Key.Oem2 ||
                PlatformUniqueUtility.CheckHexadecimalKey(InputKey));
        }

        /// <summary>
        /// 16進数キー判定
        /// </summary>
        /// <param name="InputKey">入力されたキー</param>
        /// <returns>判定結果</returns>
        public static bool CheckHexadecimalKey(Key InputKey)
        {
        // && binds tighter than ||, so this reads as (A to F) or a decimal key; A through F are
        // consecutive values in the Key enumeration. Shift is not checked here, only in the two
        // address checks.
        return (InputKey >= Key.A && InputKey <= Key.F ||
            PlatformUniqueUtility.CheckDecimalKey(InputKey));
        }

        /// <summary>
        /// 10進数キー判定
        /// </summary>
        /// <param name="InputKey">入力されたキー</param>
        /// <returns>判定結果</returns>
        public static bool CheckDecimalKey(Key InputKey)
        {
            // The method reaches true for D0–D9, NumPad0–NumPad9 and Backspace; every other key
            // hits the innermost return false. Backspace is let through so text can still be
            // deleted in filtered boxes.
            if (InputKey < Key.D0 || InputKey > Key.D9)
            {
                if (InputKey < Key.NumPad0 || InputKey > Key.NumPad9)
                {
                    //BackSpaceは使用できるようにする
                    if (InputKey != Key.Back)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// ヘルプファイル表示
        /// </summary>
        public static void ShowHelpFile()
        {
            // Process.Start opens the path with the shell's default handler. A Win32Exception with
            // native code 2 shows a message box, any other native code is rethrown, and exceptions
            // of other types are not caught here.
            try
            {
                // プロセスを実行する
                System.Diagnostics.Process.Start(PlatformUniqueUtility.GetHelpFilePath());
            }
            catch (Win32Exception ex)
            {
                // ファイルが存在しない場合
                if (ex.NativeErrorCode == 2)
                {
                    // メッセージ
                    MessageBox.Show(Resources.HelpNotExistMessage, Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    // ↑以外の例外発生の場合、処理を終了する
                    throw;
                }
            }
        }

        /// <summary>
        /// ヘルプファイルパス取得
        /// </summary>
        /// <returns>ヘルプファイルパス</returns>
        private static string GetHelpFilePath()
        {
            // The base directory comes from the assembly's CodeBase, not from Location as in
            // GetLocalFilePath. Only a current culture whose LCID equals ja-JP's selects the
            // Japanese manual; every other culture, including neutral Japanese, gets the English
            // one.
            string paramPath = "";

            // ドキュメント配置場所
            string helppath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);

            // 日本語の場合
            if (CultureInfo.CurrentCulture.LCID == CultureInfo.GetCultureInfo("ja-JP").LCID)
            {
                paramPath = System.IO.Path.Combine(helppath,"Manual/magicalfinder-help/index.html");
            }
            else
            {
                paramPath = System.IO.Path.Combine(helppath, "Manual/magicalfinder-en-help/index.html");
            }

            return paramPath;
        }

        /// <summary>
        /// ソフトウェア使用許諾書表示
        /// </summary>
        /// <returns>ソフトウェア使用許諾書表示パス</returns>
        public static string GetSoftwareLicensePath()
        {
            // This uses the same directory and culture rule as the help path; both licence screens
            // in this program navigate to the result.
            string paramPath = "";

            // ドキュメント配置場所
            string helppath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);

            // 日本語の場合
            if (CultureInfo.CurrentCulture.LCID == CultureInfo.GetCultureInfo("ja-JP").LCID)
            {
                paramPath = System.IO.Path.Combine(helppath,"Manual/SOFTWARE_LICENSE.html");
            }
            else
            {
                paramPath = System.IO.Path.Combine(helppath, "Manual/SOFTWARE_LICENSE_EN.html");
            }

            return paramPath;
        }

        /// <summary>
        /// Maps the three listed status codes to their messages; every other byte value falls to
        /// the device-not-found message.
        /// </summary>
        public static string ConvertAuthStatusString(byte apfp_authstatus)
        {
            string retval = "";
            switch(apfp_authstatus)
            {
                case (byte)AuthStatusCode.PW_WRONG: retval = Resources.AuthStatusPasswordWrongMessage; break;
				case (byte)AuthStatusCode.TIMEOUT:	retval = Resources.AuthStatusDeviceTimeoutMessage; break;
				case (byte)AuthStatusCode.LOGIN:	retval = Resources.AuthStatusUserLoginMessage; break;
				default:	retval = Resources.AuthStatusDeviceNotFoundMessage; break;
            }
            return retval;
        }

        #region NIC情報 構造体
        /// <summary>
        /// GetNicInformation fills this value type, and any field the adapter reported nothing for
        /// stays null, e.g. IPv6SecondaryDNS when fewer than two usable IPv6 DNS servers exist.
        /// </summary>
        public struct NICParameter
        {
            /// <summary>
            /// NIC名
            /// </summary>
            public string NICName;

            /// <summary>
            /// IPv4アドレス
            /// </summary>
            public string IPv4Address;

            /// <summary>
            /// サブネットマスク
            /// </summary>
            public string IPv4SubnetMask;

            /// <summary>
            /// デフォルトゲートウェイ
            /// </summary>
            public string IPv4DefaultGateway;

            /// <summary>
            /// プライマリDNS
            /// </summary>
            public string IPv4PrimaryDNS;

            /// <summary>
            /// セカンダリDNS
            /// </summary>
            public string IPv4SecondaryDNS;

            /// <summary>
            /// IPv6リンクローカルアドレス
            /// </summary>
            public string IPv6LinkLocalAddress;

            /// <summary>
            /// IPv6グローバルアドレス
            /// </summary>
            public string IPv6GlobalAddress;

            /// <summary>
            /// IPv6デフォルトゲートウェイ
            /// </summary>
            public string IPv6DefaultGateway;

            /// <summary>
            /// IPv6プライマリDNS
            /// </summary>
            public string IPv6PrimaryDNS;

            /// <summary>
            /// IPv6セカンダリDNS
            /// </summary>
            public string IPv6SecondaryDNS;
        }
        #endregion
    }
}

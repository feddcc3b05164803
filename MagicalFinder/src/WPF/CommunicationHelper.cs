/*
 * Runs the three request/reply exchanges this app has with a found device: network setup, password
 * authentication and unlock. The public methods turn every failure into a default result instead
 * of letting it escape, so callers check result fields rather than catching exceptions. All of
 * them share the static MacAddr, which the static constructor sets once before any call runs.
 * PasswordCheck is the only two-phase exchange: a probe learns whether the device wants digest or
 * plain authentication, and a second request with a new transaction id carries the password.
 * DeviceUnlock is synchronous and reads nothing from the reply, while the other two are async and
 * poll until a match or timeout.
 */
namespace MagicalFinder.WPF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using MagicalFinder.Shared;
    using MagicalFinderLib.Shared;
    using SendPacket = MagicalFinder.Shared.SendPacket;
    using ReceivePacket = MagicalFinder.Shared.ReceivePacket;

    /// <summary>
    /// Each exchange opens its own receive socket, sends one request and polls for a reply that
    /// matches the transaction id, the device MAC and this PC's MAC. The socket is closed in
    /// finally on every path.
    /// </summary>
    internal class CommunicationHelper
    {
        /// <summary>
        /// SetupSuccess becomes true only when a matching reply arrives; AuthStatus is then copied
        /// from that reply, and both stay at their defaults (false, 0) on send failure, timeout or
        /// exception.
        /// </summary>
        public struct NetworkSetupResult
        {
            public byte AuthStatus;
            public bool SetupSuccess;
        }

        /// <summary>
        /// Unlike the setup result, AuthStatus starts at 255 so "no answer" can be told apart from
        /// any status the device sends; Password is only filled from a reply.
        /// </summary>
        public struct PasswordCheckResult
        {
            public byte AuthStatus;
            public string Password;
        }

        /// <summary>
        /// Setup waits up to 150 × 100 ms, about 15 s. Each authentication phase waits up to 100 ×
        /// 100 ms, about 10 s. Unlock waits a fixed 1 s.
        /// </summary>
        private const int RECV_SETUP_WAIT_COUNT = 150;
        private const int RECV_SETUP_WAIT_TIME = 100;
        private const int RECV_AUTH_WAIT_COUNT = 100;
        private const int RECV_AUTH_WAIT_TIME = 100;
        /// <summary>
        /// Unlike the other two values, this one is a single blocking wait and not a poll interval.
        /// </summary>
        private const int RECV_UNLOCK_WAIT_TIME = 1000;

        /// <summary>
        /// Shared by every request as the app_mac field sent and as the filter value for replies;
        /// being readonly, it is set only in the static constructor, so a failed lookup is not
        /// retried for the life of the process.
        /// </summary>
        private static readonly string MacAddr;
        private const string classname = "CommunicationHelper";

        /// <summary>
        /// Runs once, before the first use of any member, so MacAddr is fixed before any exchange
        /// starts.
        /// </summary>
        static CommunicationHelper()
        {
            App.Log.Info("START", classname, ".cctor");
            try
            {
                CommonUtility util = new CommonUtility();
                // The first adapter MAC is used, with dashes turned into colons:
                // "00-11-22-33-44-55" becomes "00:11:22:33:44:55". This is the form compared
                // against apfp_app_mac in replies. If the lookup throws, MacAddr stays null and is
                // sent and compared as null.
                MacAddr = util.GetMacAddresses().First().Replace(@"-", @":");
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so type initialization does not fail and
                // the public methods stay callable with a null MacAddr.
                App.Log.Error(ex.ToString(), classname, ".cctor");
            }

            App.Log.Info("END", classname, ".cctor");
        }

        /// <summary>
        /// サイト情報設定パケットを送信する
        /// </summary>
        /// <param name="SelectedDevice">デバイス情報</param>
        /// <param name="AUTHPassword">認証用パスワード</param>
        /// <param name="apfp_flags">フラグ</param>
        /// <param name="apfp_dev_addr">IPv4アドレス</param>
        /// <param name="apfp_dev_mask">サブネットマスク</param>
        /// <param name="apfp_dev_gw">IPv4ゲートウェイアドレス</param>
        /// <param name="apfp_dev_name">機器名</param>
        /// <param name="apfp_ipv6_set_flag">IPv6アドレス設定</param>
        /// <param name="apfp_ipv6_global_addr">IPv6アドレス</param>
        /// <param name="apfp_ipv6_gateway_addr">IPv6ゲートウェイアドレス</param>
        /// <param name="apfp_ipv4_dns_set_flag">IPv4プライドリ/セカンダリサーバアドレス設定</param>
        /// <param name="apfp_ipv4_primary_addr">IPv4プライマリサーバアドレス</param>
        /// <param name="apfp_ipv4_secondary_addr">IPv4セカンダリサーバアドレス</param>
        /// <param name="apfp_ipv6_dns_set_flag">IPv6プライドリ/セカンダリサーバアドレス設定</param>
        /// <param name="apfp_ipv6_primary_addr">IPv6プライマリサーバアドレス</param>
        /// <param name="apfp_ipv6_secondary_addr">IPv6セカンダリサーバアドレス</param>
        /// <returns>
        /// サイト情報設定の結果と認証ステータス
        /// </returns>
        public static async Task<NetworkSetupResult> NetworkSetup(
            FindDeviceInfo SelectedDevice,
            string AUTHPassword,
            byte apfp_flags,
            string apfp_dev_addr,
            string apfp_dev_mask,
            string apfp_dev_gw,
            string apfp_dev_name,
            byte apfp_ipv6_set_flag,
            string apfp_ipv6_global_addr,
            string apfp_ipv6_gateway_addr,
            byte apfp_ipv4_dns_set_flag,
            string apfp_ipv4_primary_addr,
            string apfp_ipv4_secondary_addr,
            byte apfp_ipv6_dns_set_flag,
            string apfp_ipv6_primary_addr,
            string apfp_ipv6_secondary_addr)
        {
            App.Log.Info("START", classname, "NetworkSetup");

            // Starting at null lets the finally block skip CloseSocket when the exception comes
            // before OpenRecvSocket has returned.
            ReceivePacket rp = null;
            // These defaults are what every failure path returns: no success and status 0.
            NetworkSetupResult result = new NetworkSetupResult();
            result.SetupSuccess = false;
            result.AuthStatus = 0;

            // Used here only to generate the transaction id.
            CommonUtility util = new CommonUtility();

            try
            {

                // A fresh random xid per request keeps replies to earlier requests from matching.
                uint apfp_xid = util.GenerateRandomNumber();

                // 受信ソケットの取得
                rp = OpenRecvSocket(SelectedDevice.RecvPortNumber, SelectedDevice.IPv6Support, SelectedDevice.ProtocolVer2);

                // 送信ソケットの確立
                SendPacket sp = new SendPacket();
                // The request goes to the device's address on its SendPortNumber, while the reply
                // is read from the separate socket opened on RecvPortNumber.
                sp.IPv4Address = SelectedDevice.IPv4Address;
                sp.IPv6Address = SelectedDevice.IPv6Address;
                sp.PortNumber = SelectedDevice.SendPortNumber;
                sp.IPv6Support = SelectedDevice.IPv6Support;
                sp.ProtocolVer2 = SelectedDevice.ProtocolVer2;
                // Only protocol v2 carries the client port. Older devices reply to the fixed
                // receive port.
                if (sp.ProtocolVer2)
                {
                    sp.ClientPortNumber = rp.RecvPortNumber;
                }

                // LAN情報を送信
                if (!sp.SendSetupPacket(
                        apfp_xid,
                        apfp_flags,
                        MacAddr,                    /* app_mac */
                        apfp_dev_addr,
                        apfp_dev_mask,
                        apfp_dev_gw,
                        SelectedDevice.apfp_httppt,    // apfp_httppt
                        SelectedDevice.apfp_mac,
                        apfp_dev_name,
                        AUTHPassword,
                        apfp_ipv6_set_flag,
                        SelectedDevice.apfp_ipv6_link_local_addr,
                        apfp_ipv6_global_addr,
                        apfp_ipv6_gateway_addr,
                        SelectedDevice.apfp_ipv6_on,
                        apfp_ipv4_dns_set_flag,
                        apfp_ipv4_primary_addr,
                        apfp_ipv4_secondary_addr,
                        SelectedDevice.apfp_ipv4_dns_on,
                        apfp_ipv6_dns_set_flag,
                        apfp_ipv6_primary_addr,
                        apfp_ipv6_secondary_addr,
                        SelectedDevice.apfp_ipv6_dns_on))
                {
                    // Returning here still runs the finally block, so the receive socket opened
                    // above is closed.
                    App.Log.Error("SendPacket.SendSetupPacket Failed", classname, "NetworkSetup");
                    App.Log.Info("END false", classname, "NetworkSetup");
                    return result;
                }

                // 返事が来るまでwait
                for (int i = 0; i < RECV_SETUP_WAIT_COUNT; i++)
                {
                    // The first check happens only after a full 100 ms delay, and awaiting keeps
                    // the caller's thread free between checks.
                    await Task.Delay(RECV_SETUP_WAIT_TIME);

                    List<APFPStruct> APFPStructList = rp.getAPFPStructList(false);
                    // A null list is treated the same as a list with no match: the loop simply
                    // waits for the next tick.
                    if (APFPStructList != null)
                    {
                        // 自分のMACアドレスかどうか
                        var query = APFPStructList.Where(APFPData => ((APFPData.apfp_xid == apfp_xid && APFPData.apfp_mac == SelectedDevice.apfp_mac && APFPData.apfp_app_mac == MacAddr)));

                        // query is a deferred LINQ sequence, so Count and Last each walk the list
                        // again; if several matching replies are present, the last one in list
                        // order supplies the status.
                        if (query.Count() != 0)
                        {
                            result.SetupSuccess = true;
                            // 認証ステータスを返します
                            result.AuthStatus = query.Last().apfp_authstatus;

                            // SetupSuccess means a matching reply was seen, not that the device
                            // accepted the settings; the device's verdict is in AuthStatus.
                            App.Log.Info("END true", classname, "NetworkSetup");
                            return result;
                        }
                    }
                }

                // This is reached when no matching reply arrived in time, not only when the list
                // was null.
                App.Log.Error("IReceivePacket.getAPFPStructList = null", classname, "NetworkSetup");
                App.Log.Info("END false", classname, "NetworkSetup");
                return result;
            }
            catch (Exception ex)
            {
                // Covers failures anywhere in the exchange, including opening the socket and
                // building the packet, and returns the same defaults as a timeout.
                App.Log.Error(ex.ToString(), classname, "NetworkSetup");
                App.Log.Info("END false", classname, "NetworkSetup");
                return result;
            }
            finally
            {
                // The socket is released on the early returns and after exceptions as well.
                if (rp != null)
                {
                    // Skipped only when the exception came before rp was assigned.
                    rp.CloseSocket();
                }
            }
        }

        /// <summary>
        /// パスワードリクエストを送信する
        /// </summary>
        /// <param name="SelectedDevice">機器情報</param>
        /// <param name="Password">認証用パスワード</param>
        /// <returns>認証結果</returns>
        public static async Task<PasswordCheckResult> PasswordCheck(FindDeviceInfo SelectedDevice, string Password, bool EncodeAuthentication)
        {
            // Same socket setup and polling pattern as NetworkSetup, run up to twice with
            // different requests.
            App.Log.Info("START", classname, "PasswordCheck");
            App.Log.Debug(string.Format("EncodeAuthentication={0}", EncodeAuthentication.ToString()), classname, "PasswordCheck");

            ReceivePacket rp = null;
            PasswordCheckResult result = new PasswordCheckResult();
            // 255 is returned when the device never answers. Any reply overwrites it with the
            // device's status.
            result.AuthStatus = 255;
            // Stays null on every failure path, so a null Password with status 255 means no reply
            // was matched.
            result.Password = null;

            CommonUtility Util = new CommonUtility();

            try
            {
                // These two locals carry the probe's outcome to the second phase: useDigest is set
                // only when a nonce was received.
                bool useDigest = false;
                string nonce = null;

                // This xid matches only the probe's reply; a new one is generated before the
                // second request.
                uint apfp_xid = Util.GenerateRandomNumber();

                // 受信ソケットの取得
                rp = OpenRecvSocket(SelectedDevice.RecvPortNumber, SelectedDevice.IPv6Support, SelectedDevice.ProtocolVer2);

                // 送信ソケットの確立
                SendPacket sp = new SendPacket();
                sp.IPv4Address = SelectedDevice.IPv4Address;
                sp.IPv6Address = SelectedDevice.IPv6Address;
                sp.PortNumber = SelectedDevice.SendPortNumber;
                sp.IPv6Support = SelectedDevice.IPv6Support;
                sp.ProtocolVer2 = SelectedDevice.ProtocolVer2;
                // Identical to the setup path; the client port is only filled in for protocol v2
                // devices.
                if (sp.ProtocolVer2)
                {
                    sp.ClientPortNumber = rp.RecvPortNumber;
                }

                // 認証要求を送信
                bool AuthPacketSendComplete = sp.SendAuthPacket(
                    apfp_xid,
                    MacAddr,
                    SelectedDevice.apfp_mac,
                    "",
                    "",
                    false);

                // The request just sent is a probe with an empty device name and password and
                // encoding off; its reply decides between returning directly, digest, or plain
                // authentication.
                if (!AuthPacketSendComplete)
                {
                    App.Log.Error("SendPacket.SendAuthPacket Failed", classname, "PasswordCheck");
                    App.Log.Info("END", classname, "PasswordCheck");
                    return result;
                }

                // 100msでリトライして応答が来るまでwait
                for (int i = 0; i < RECV_AUTH_WAIT_COUNT; i++)
                {
                    // Worst case for this loop is 100 × 100 ms, after which the plain path is
                    // taken.
                    await Task.Delay(RECV_AUTH_WAIT_TIME);
                    List<APFPStruct> APFPStructList = rp.getAPFPStructList(false);
                    if (APFPStructList != null)
                    {
                        // 自分のMACアドレスかどうか
                        var query = APFPStructList.Where(APFPData => ((APFPData.apfp_xid == apfp_xid && APFPData.apfp_mac == SelectedDevice.apfp_mac && APFPData.apfp_app_mac == MacAddr)));

                        // Reaching here means a reply for this xid, device and app MAC arrived, so
                        // the loop ends in this tick through a break or a return.
                        if (query.Count() != 0)
                        {
                            // Status 1 with a nonce switches to digest. Status 1 without a nonce,
                            // or no reply at all, falls through to the plain path. Any other
                            // status is returned as is.
                            if (query.Last().apfp_authstatus == APFValue.APF_ERR_PASSWORD_WRONG)
                            {
                                // 認証ステータスが1で認証要求(NONCE有り)の場合はDigest認証パケットを送信
                                nonce = query.Last().apfp_digestauth_nonce;
                                // For example, status 1 with a null or empty nonce leaves
                                // useDigest false, so the code goes to the plain path with its 2 s
                                // pause.
                                if ( string.IsNullOrEmpty(nonce) )
                                {
                                    // だめだったぽ
                                    break;
                                }
                                // nonce is non-empty at this point and is passed unchanged to
                                // SendDigestAuthPacket below.
                                useDigest = true;
                                // ダイジェスト認証へ
                                break;
                            }

                            // 認証ステータスを返します
                            result.AuthStatus = query.Last().apfp_authstatus;
                            // The password is taken from the device's reply, not from the
                            // argument.
                            result.Password = query.Last().apfp_password;

                            // Returns from the probe phase without a second request; the finally
                            // block still closes the socket.
                            App.Log.Info("END", classname, "PasswordCheck");
                            return result;
                        }
                    }
                }


                // 認証用のxid再生成
                apfp_xid = Util.GenerateRandomNumber();

                // The regenerated xid means a late reply to the probe still on the socket cannot
                // be taken as the answer to the second request.
                if (useDigest)
                {
                    // Digest認証パケットを送信
                    if (!sp.SendDigestAuthPacket(
                                apfp_xid,
                                MacAddr,                    /* app_mac */
                                SelectedDevice.apfp_mac,
                                SelectedDevice.apfp_dev_name,
                                nonce,
                                Password,
                                EncodeAuthentication))
                    {
                        // Status stays 255 because nothing has overwritten it on this path.
                        App.Log.Error("SendPacket.SendDigestAuthPacket Failed", classname, "PasswordCheck");
                        App.Log.Info("END", classname, "PasswordCheck");
                        return result;
                    }

                    // 規定時間内に応答があるかチェック
                    for (int i = 0; i < RECV_AUTH_WAIT_COUNT; i++)
                    {
                        // The same socket rp serves both phases, so replies are read from the port
                        // announced in the probe.
                        await Task.Delay(RECV_AUTH_WAIT_TIME);
                        List<APFPStruct> APFPStructList = rp.getAPFPStructList(false);
                        if (APFPStructList != null)
                        {
                            // 自分のMACアドレスかどうか
                            var query = APFPStructList.Where(APFPData => ((APFPData.apfp_xid == apfp_xid && APFPData.apfp_mac == SelectedDevice.apfp_mac && APFPData.apfp_app_mac == MacAddr)));

                            if (query.Count() != 0)
                            {
                                // 認証ステータスを返します
                                result.AuthStatus = query.Last().apfp_authstatus;
                                // As in the probe phase, the returned password is the one the
                                // device reports.
                                result.Password = query.Last().apfp_password;

                                App.Log.Info("END", classname, "PasswordCheck");
                                return result;
                            }
                        }
                    }
                }
                else
                {
                    // 認証パケットを送信(返信を待つ)
                    // 何故か300ms程度でNONCE付きを返してくるデバイスがいる。
                    // ADAM2.0Fw2.01MainisEncryptionAuth()にて、RunStateが変わる前に認証要求を送信してしまっているのが原因かも
                    Task.Delay(2000).Wait();

                    // Plain authentication resends with the device name and the user's password.
                    // EncodeAuthentication selects how the password is encoded.
                    if (!sp.SendAuthPacket(
                            apfp_xid,
                            MacAddr,                    /* app_mac */
                            SelectedDevice.apfp_mac,
                            SelectedDevice.apfp_dev_name,
                            Password,
                            EncodeAuthentication))
                    {
                        // Leaves with status 255; the finally block closes the socket.
                        App.Log.Error("SendPacket.SendDigestAuthPacket Failed", classname, "PasswordCheck");
                        App.Log.Info("END", classname, "PasswordCheck");
                        return result;
                    }

                    // 規定時間内に応答があるかチェック
                    for (int i = 0; i < RECV_AUTH_WAIT_COUNT; i++)
                    {
                        // This loop starts only after the fixed 2 s wait, so the plain path can
                        // take about 12 s on top of the probe phase.
                        await Task.Delay(RECV_AUTH_WAIT_TIME);
                        List<APFPStruct> APFPStructList = rp.getAPFPStructList(false);
                        if (APFPStructList != null)
                        {
                            // 自分のMACアドレスかどうか
                            var query = APFPStructList.Where(APFPData => ((APFPData.apfp_xid == apfp_xid && APFPData.apfp_mac == SelectedDevice.apfp_mac && APFPData.apfp_app_mac == MacAddr)));

                            if (query.Count() != 0)
                            {
                                // 認証ステータスを返します
                                result.AuthStatus = query.Last().apfp_authstatus;
                                // Whatever status the device sends, including a wrong-password
                                // status, is handed back unchanged for the caller to read.
                                result.Password = query.Last().apfp_password;

                                App.Log.Info("END", classname, "PasswordCheck");
                                return result;
                            }
                        }
                    }
                }

                // Reached when the second phase got no matching reply in time. The status then
                // stays 255.
                App.Log.Error("IReceivePacket.getAPFPStructList = null", classname, "PasswordCheck");
                // Reached after the digest loop or the plain loop times out.
                App.Log.Info("END", classname, "PasswordCheck");
                return result;
            }
            catch (Exception ex)
            {
                // Any exception returns the result as it stands, normally status 255 and a null
                // password.
                App.Log.Error(ex.ToString(), classname, "PasswordCheck");
                App.Log.Info("END", classname, "PasswordCheck");
                return result;
            }
            finally
            {
                // Runs on every return above, in both phases.
                if (rp != null)
                {
                    rp.CloseSocket();
                }
            }
        }

        /// <summary>
        /// ロック解除要求を送信する
        /// </summary>
        /// <param name="SelectedDevice">機器情報</param>
        /// <returns>解除成功かどうか</returns>
        public static bool DeviceUnlock(FindDeviceInfo SelectedDevice)
        {
            // Unlike the other two exchanges this method is synchronous and blocks its caller for
            // the whole wait.
            App.Log.Info("START", classname, "DeviceUnlock");
            ReceivePacket rp = null;

            CommonUtility Util = new CommonUtility();

            try
            {
                // Generated even though no reply is ever matched against it here.
                uint apfp_xid = Util.GenerateRandomNumber();

                // 受信ソケットの取得
                rp = OpenRecvSocket(SelectedDevice.RecvPortNumber, SelectedDevice.IPv6Support, SelectedDevice.ProtocolVer2);

                // 送信ソケットの確立
                SendPacket sp = new SendPacket();
                sp.IPv4Address = SelectedDevice.IPv4Address;
                sp.IPv6Address = SelectedDevice.IPv6Address;
                sp.PortNumber = SelectedDevice.SendPortNumber;
                sp.IPv6Support = SelectedDevice.IPv6Support;
                sp.ProtocolVer2 = SelectedDevice.ProtocolVer2;
                // The client port is still sent for v2 devices so the device replies to this
                // socket.
                if (sp.ProtocolVer2)
                {
                    sp.ClientPortNumber = rp.RecvPortNumber;
                }

                // WEBインタフェース制御開始問い合わせ要求を送信
                if (!sp.SendUnlockPacket(apfp_xid, MacAddr, SelectedDevice.apfp_mac, SelectedDevice.apfp_password))
                {
                    // Send failure is the only case, besides an exception, that makes this method
                    // return false.
                    App.Log.Error("SendPacket.SendUnlockPacket Failed", classname, "DeviceUnlock");
                    App.Log.Info("END false", classname, "DeviceUnlock");
                    return false;
                }

                // 応答は特に見ない
                Task.Delay(RECV_UNLOCK_WAIT_TIME).Wait();
                // After a blocking 1 s wait the received list is fetched once and discarded, so
                // success depends only on the send.
                rp.getAPFPStructList(false);

                App.Log.Info("END true", classname, "DeviceUnlock");
                // true means the unlock request was sent, not that the device confirmed it.
                return true;
            }
            catch (Exception ex)
            {
                // An exception while opening the socket or sending ends here with false, and the
                // finally block closes rp if it was assigned.
                App.Log.Error(ex.ToString(), classname, "DeviceUnlock");
                App.Log.Info("END false", classname, "DeviceUnlock");
                return false;
            }
            finally
            {
                if (rp != null)
                {
                    rp.CloseSocket();
                }
            }
        }

        /// <summary>受信用のソケットを取得する</summary>
        /// <param name="RecvPortNumber">受信ポート番号</param>
        /// <returns>
        /// 受信用ソケットのインスタンスを返します
        /// </returns>
        private static ReceivePacket OpenRecvSocket(ushort RecvPortNumber, bool IPv6Support, bool ProtocolVer2)
        {
            // Shared by all three exchanges so each gets a receive socket with the device's IPv6
            // and protocol v2 flags.
            App.Log.Debug("START", classname, "OpenRecvSocket");
            App.Log.Debug(string.Format("RecvPortNumber={0}, IPv6Support={1}, ProtocolVer2={2}", RecvPortNumber, IPv6Support, ProtocolVer2), classname, "OpenRecvSocket");

            // 受信ソケットの取得
            var rp = new ReceivePacket()
            {
                IPv6Support = IPv6Support,
                ProtocolVer2 = ProtocolVer2,
            };
            // The instance is returned whether or not OpenSocket succeeded; callers go on to send
            // and poll with it either way.
            if (!rp.OpenSocket(RecvPortNumber))
            {
                App.Log.Error(" Shared.ReceivePacket.OpenSocket Failed", classname, "OpenRecvSocket");
            }

            App.Log.Debug("END", classname, "OpenRecvSocket");
            // Ownership passes to the caller, whose finally block closes the socket.
            return rp;
        }
    }
}

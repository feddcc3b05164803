/*
 * Runs the WPF application's process-wide setup and holds the helpers that exchange packets with a
 * found device. App owns one shared logger, a named mutex that limits the program to one running
 * instance, and static state for the device search and the authenticated device; on exit it sends
 * an unlock to that device. For each request, CommunicationHelper opens a receive socket, sends
 * one packet stamped with a fresh random transaction id and this computer's MAC address, waits for
 * replies with the same id, device MAC and app MAC, and closes the socket in finally. Failures are
 * logged and returned as a default result rather than thrown.
 */
using MagicalFinder.Shared;
using MagicalFinder.WPF.Properties;
using MagicalFinderLib.Shared;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace MagicalFinder.WPF
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        #region Define

        private const string classname = "App";

        #endregion Define

        #region Variable

        //Singleton Pattern
        private static LoggingService _Log = null;
        /// <summary>
        /// Static so that pages and OnExit share the same search flag and authenticated device
        /// without holding a reference to App.
        /// </summary>
        public static bool FindingDevice { get; set; }
        public static FindDeviceInfo AuthenticatedDevice { get; set; }
        /// <summary>
        /// The logger is created on first access and reused afterwards; the constructor touches it
        /// first and calls Initialize before anything else logs.
        /// </summary>
        public static LoggingService Log
        {
            get
            {
                if (_Log == null)
                {
                    _Log = new LoggingService();
                }
                return _Log;
            }
        }

        /// <summary>
        /// Mutex-Object
        /// </summary>
        private System.Threading.Mutex mutex = new System.Threading.Mutex(false, "MagicalFinder.WPF");

        #endregion Variable

        #region Constructors

        /// <summary>
        /// .ctor
        /// </summary>
        public App()
        {
            // Reset on each construction so OnExit sees no device to unlock until a page sets
            // AuthenticatedDevice after a successful authentication.
            FindingDevice = false;
            AuthenticatedDevice = null;
            Log.Initialize();

            // The handler only logs. Subscribing to this event records the failure but does not
            // stop the process from terminating.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomainOnUnhandledException);
        }

        #endregion Constructors

        #region Eventhandler

        /// <summary>
        /// UnhandledException Eventhandler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">UnhandledExceptionEventArgs</param>
        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            Log.Error(ex.ToString(), this.GetType().Name, "CurrentDomainOnUnhandledException");
        }

        /// <summary>
        /// Application Exit Eventhandler
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            // OnExit runs the unlock before calling the base method, so the device is released
            // while logging and the network are still usable.
            Log.Info("START", this.GetType().Name, "OnExit");

            try
            {
                // The unlock runs only when some code has stored an authenticated device.
                // DeviceUnlock blocks for about one second waiting for a reply, which delays
                // shutdown by that much.
                if (AuthenticatedDevice != null)
                {
                    CommunicationHelper.DeviceUnlock(AuthenticatedDevice);
                }
            }
            catch (Exception ex)
            {
                // An unlock failure at exit is logged at debug level and swallowed so that
                // shutdown continues.
                Log.Debug(ex.ToString(), this.GetType().Name, "OnExit");
            }

            base.OnExit(e);

            Log.Info("END", this.GetType().Name, "OnExit");
        }

        //起動時の処理
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //2重起動しているか調べる
            if (mutex.WaitOne(0, false) == false)
            {
                //2重起動時の処理
                MessageBox.Show(
                    MagicalFinder.WPF.Properties.Resources.ApplicationAlreadyRunningMessage,
                    MagicalFinder.WPF.Properties.Resources.ApplicationName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                // The mutex is closed and nulled because this instance never acquired it.
                // Application_Exit then skips ReleaseMutex, which throws when called by a thread
                // that does not own the mutex.
                mutex.Close();
                mutex = null;

                // Shutdown still raises the exit events, and the return keeps the rest of startup
                // from running.
                this.Shutdown();
                return;
            }
        }

        //終了時の処理
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            //Mutexを解放する
            if (mutex != null)
            {
                // This releases the ownership taken by WaitOne at startup so another instance can
                // start. Close then frees the handle.
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }

        #endregion Eventhandler
    }

    /// <summary>
    /// All members are static and share MacAddr, so every exchange identifies this computer with
    /// the same address string.
    /// </summary>
    internal class CommunicationHelper
    {
        /// <summary>
        /// Set once in the static constructor. If getting the address throws, it stays null and
        /// that null is sent in packets and compared against replies.
        /// </summary>
        static readonly string MacAddr;
        /// <summary>
        /// Timing for the poll loops: setup polls 150 times at 100 ms, about 15 seconds.
        /// Authentication polls 100 times at 100 ms, about 10 seconds. Unlock makes a single 1000
        /// ms wait.
        /// </summary>
        private const int RECV_SETUP_WAIT_COUNT = 150;
        private const int RECV_SETUP_WAIT_TIME = 100;
        private const int RECV_AUTH_WAIT_COUNT = 100;
        private const int RECV_AUTH_WAIT_TIME = 100;
        private const int RECV_UNLOCK_WAIT_TIME = 1000;

        private const string classname = "CommunicationHelper";

        /// <summary>
        /// Runs before the first use of any member, logging through App.Log, so the App logger must
        /// be usable by then.
        /// </summary>
        static CommunicationHelper()
        {
            App.Log.Info("START", classname, ".cctor");

            try
            {
                CommonUtility cu = new CommonUtility();
                // Uses the first adapter address and turns dashes into colons. For example,
                // AA-BB-CC-DD-EE-FF becomes AA:BB:CC:DD:EE:FF, the form compared with apfp_app_mac
                // in replies. First throws on an empty list, and that exception is logged by the
                // catch.
                MacAddr = cu.GetMacAddresses().First().Replace("-", ":");
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), classname, ".cctor");
            }

            App.Log.Info("END", classname, ".cctor");
        }

        /// <summary>
        /// AuthStatus is copied unchanged from the matching reply. It stays 0 when SetupSuccess is
        /// false.
        /// </summary>
        public struct NetworkSetupResult
        {
            public byte AuthStatus;
            public bool SetupSuccess;
        }

        /// <summary>
        ///  Network-Setting
        /// </summary>
        /// <param name="SelectedDevice"></param>
        /// <param name="AUTHPassword"></param>
        /// <param name="apfp_flags"></param>
        /// <param name="apfp_dev_addr"></param>
        /// <param name="apfp_dev_mask"></param>
        /// <param name="apfp_dev_gw"></param>
        /// <param name="apfp_dev_name"></param>
        /// <param name="apfp_ipv6_set_flag"></param>
        /// <param name="apfp_ipv6_global_addr"></param>
        /// <param name="apfp_ipv6_gateway_addr"></param>
        /// <param name="apfp_ipv4_dns_set_flag"></param>
        /// <param name="apfp_ipv4_primary_addr"></param>
        /// <param name="apfp_ipv4_secondary_addr"></param>
        /// <param name="apfp_ipv6_dns_set_flag"></param>
        /// <param name="apfp_ipv6_primary_addr"></param>
        /// <param name="apfp_ipv6_secondary_addr"></param>
        /// <returns></returns>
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
            // Sends the caller's IPv4, IPv6 and DNS settings along with values stored on the found
            // device, such as its MAC, HTTP port and link-local address. It reports success as
            // soon as a matching reply arrives.
            App.Log.Info("START", classname, "NetworkSetup");

            ReceivePacket rp = null;
            var result = new NetworkSetupResult();
            result.SetupSuccess = false;
            result.AuthStatus = 0;
            CommonUtility cu = new CommonUtility();

            try
            {
                uint apfp_xid = cu.GenerateRandomNumber();
                // The receive socket is opened before sending so that a reply arriving immediately
                // after the send is not missed.
                rp = OpenRecvSocket(SelectedDevice.RecvPortNumber, SelectedDevice.IPv6Support, SelectedDevice.ProtocolVer2);

                var sp = new SendPacket();
                sp.IPv4Address = SelectedDevice.IPv4Address;
                sp.IPv6Address = SelectedDevice.IPv6Address;
                sp.PortNumber = SelectedDevice.SendPortNumber;
                sp.IPv6Support = SelectedDevice.IPv6Support;
                sp.ProtocolVer2 = SelectedDevice.ProtocolVer2;
                if (sp.ProtocolVer2)
                {
                    // Only for protocol version 2, the packet carries the port number the receiver
                    // reports.
                    sp.ClientPortNumber = rp.RecvPortNumber;
                }

                bool SendResult = sp.SendSetupPacket(
                    apfp_xid,
                    apfp_flags,
                    MacAddr,
                    apfp_dev_addr,
                    apfp_dev_mask,
                    apfp_dev_gw,
                    SelectedDevice.apfp_httppt,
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
                    SelectedDevice.apfp_ipv6_dns_on);
                // On a send failure it returns the default result at once. The finally block still
                // closes the receive socket.
                if (!SendResult)
                {
                    App.Log.Error("SendPacket.SendSetupPacket Failed", classname, "NetworkSetup");

                    App.Log.Info("END false", classname, "NetworkSetup");
                    return result;
                }

                // The loop waits first and then reads, so the first check comes 100 ms after
                // sending. Between checks the await frees the calling thread.
                for (int i = 0; i < RECV_SETUP_WAIT_COUNT; i++)
                {
                    //wait for receive
                    await Task.Delay(RECV_SETUP_WAIT_TIME);

                    //receive
                    var rcvDatas = rp.getAPFPStructList(false);
                    if (rcvDatas == null)
                    {
                        continue;
                    }

                    // A reply counts only if it matches this transaction id, the selected device's
                    // MAC and this computer's MAC. Replies to other requests or from other devices
                    // are ignored.
                    var rcvData = rcvDatas.Where(APFPData => (APFPData.apfp_xid == apfp_xid) && (APFPData.apfp_mac == SelectedDevice.apfp_mac) && (APFPData.apfp_app_mac == MacAddr));
                    if (rcvData.Count() != 0)
                    {
                        result.SetupSuccess = true;
                        // When several replies match within one read, the status comes from the
                        // last one.
                        result.AuthStatus = rcvData.Last().apfp_authstatus;
                        App.Log.Info("END true", classname, "NetworkSetup");
                        return result;
                    }
                }
                // This point is reached after all polls pass without a matching reply, and the
                // result still has SetupSuccess false.
                App.Log.Error("IReceivePacket.getAPFPStructList = null", classname, "NetworkSetup");

                App.Log.Info("END false", classname, "NetworkSetup");
                return result;
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), classname, "NetworkSetup");

                App.Log.Info("END false", classname, "NetworkSetup");
                return result;
            }
            finally
            {
                // rp is null only if OpenRecvSocket itself threw, so the socket is closed on every
                // path where one was created.
                if (rp != null)
                {
                    rp.CloseSocket();
                }
            }
        }

        /// <summary>
        /// Password is taken from the device's reply and stays null when no matching reply arrives.
        /// </summary>
        public struct PasswordCheckResult
        {
            public byte AuthStatus;
            public string Password;
        }

        /// <summary>
        ///  Password-Checking
        /// </summary>
        /// <param name="SelectedDevice"></param>
        /// <param name="Password"></param>
        /// <returns></returns>
        public static async Task<PasswordCheckResult> PasswordCheck(FindDeviceInfo SelectedDevice, string Password, bool EncodeAuthentication)
        {
            App.Log.Info("START", classname, "PasswordCheck");
            // The password value is masked in the log, and only the encoding flag is written.
            App.Log.Debug($"Password=***, EncodeAuthentication={EncodeAuthentication.ToString()}", classname, "PasswordCheck");

            ReceivePacket rp = null;
            var result = new PasswordCheckResult();
            // 0xff is the status returned whenever no matching reply is received, the send fails
            // or an exception occurs. A caller can tell it apart from a status the device sent.
            result.AuthStatus = (byte)0xff;
            result.Password = null;
            CommonUtility cu = new CommonUtility();

            try
            {
                uint apfp_xid = cu.GenerateRandomNumber();
                rp = OpenRecvSocket(SelectedDevice.RecvPortNumber, SelectedDevice.IPv6Support, SelectedDevice.ProtocolVer2);

                var sp = new SendPacket();
                sp.IPv4Address = SelectedDevice.IPv4Address;
                sp.IPv6Address = SelectedDevice.IPv6Address;
                sp.PortNumber = SelectedDevice.SendPortNumber;
                sp.IPv6Support = SelectedDevice.IPv6Support;
                sp.ProtocolVer2 = SelectedDevice.ProtocolVer2;
                if (sp.ProtocolVer2)
                {
                    sp.ClientPortNumber = rp.RecvPortNumber;
                }

                // The device name from the search result is sent with the password.
                // EncodeAuthentication is passed through to SendAuthPacket.
                bool SendResult = sp.SendAuthPacket(apfp_xid, MacAddr, SelectedDevice.apfp_mac, SelectedDevice.apfp_dev_name, Password, EncodeAuthentication);
                if (!SendResult)
                {
                    App.Log.Error("SendPacket.SendAuthPacket Failed", classname, "PasswordCheck");

                    App.Log.Info("END", classname, "PasswordCheck");
                    return result;
                }

                for (int i = 0; i < RECV_AUTH_WAIT_COUNT; i++)
                {
                    //wait for receive
                    await Task.Delay(RECV_AUTH_WAIT_TIME);

                    //receive
                    var rcvDatas = rp.getAPFPStructList(false);
                    if (rcvDatas == null)
                    {
                        continue;
                    }

                    var rcvData = rcvDatas.Where(APFPData => (APFPData.apfp_xid == apfp_xid) && (APFPData.apfp_mac == SelectedDevice.apfp_mac) && (APFPData.apfp_app_mac == MacAddr));
                    if (rcvData.Count() != 0)
                    {
                        // The status and password both come from the last matching reply in that
                        // read.
                        result.AuthStatus = rcvData.Last().apfp_authstatus;
                        result.Password = rcvData.Last().apfp_password;
                        App.Log.Info("END", classname, "PasswordCheck");
                        return result;
                    }
                }
                App.Log.Error("IReceivePacket.getAPFPStructList = null", classname, "PasswordCheck");

                App.Log.Info("END", classname, "PasswordCheck");
                return result;
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), classname, "PasswordCheck");

                App.Log.Info("END", classname, "PasswordCheck");
                return result;
            }
            finally
            {
                if (rp != null)
                {
                    rp.CloseSocket();
                }
            }
        }

        /// <summary>
        ///  Device-Unlock
        /// </summary>
        /// <param name="SelectedDevice"></param>
        /// <returns></returns>
        public static bool DeviceUnlock(FindDeviceInfo SelectedDevice)
        {
            // This method is synchronous, so it can run from OnExit. It sends the unlock with the
            // password stored on the device object and waits in place.
            App.Log.Info("START", classname, "DeviceUnlock");

            ReceivePacket rp = null;
            CommonUtility cu = new CommonUtility();

            try
            {
                uint apfp_xid = cu.GenerateRandomNumber();
                rp = OpenRecvSocket(SelectedDevice.RecvPortNumber, SelectedDevice.IPv6Support, SelectedDevice.ProtocolVer2);

                var sp = new SendPacket();
                sp.IPv4Address = SelectedDevice.IPv4Address;
                sp.IPv6Address = SelectedDevice.IPv6Address;
                sp.PortNumber = SelectedDevice.SendPortNumber;
                sp.IPv6Support = SelectedDevice.IPv6Support;
                sp.ProtocolVer2 = SelectedDevice.ProtocolVer2;
                if (sp.ProtocolVer2)
                {
                    sp.ClientPortNumber = rp.RecvPortNumber;
                }

                // The unlock uses SelectedDevice.apfp_password, not a value passed in by the
                // caller.
                bool SendResult = sp.SendUnlockPacket(apfp_xid, MacAddr, SelectedDevice.apfp_mac, SelectedDevice.apfp_password);
                if (!SendResult)
                {
                    App.Log.Error("SendPacket.SendUnlockPacket Failed", classname, "DeviceUnlock");
                    App.Log.Info("END false", classname, "DeviceUnlock");
                    return false;
                }

                //wait for receive
                Task.Delay(RECV_UNLOCK_WAIT_TIME).Wait();

                //receive
                rp.getAPFPStructList(false);

                // The method returns true once the send succeeds and the wait ends. It reads the
                // receive queue but does not check the contents of any reply.
                App.Log.Info("END true", classname, "DeviceUnlock");
                return true;
            }
            catch (Exception ex)
            {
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

        /// <summary>
        /// The socket flags are copied from the device so the receiver listens the same way the
        /// device sends.
        /// </summary>
        private static ReceivePacket OpenRecvSocket(ushort RecvPortNumber, bool IPv6Support, bool ProtocolVer2)
        {
            App.Log.Debug("START", classname, "OpenRecvSocket");
            App.Log.Debug($"RecvPortNumber={RecvPortNumber}, IPv6Support={IPv6Support}, ProtocolVer2={ProtocolVer2}", classname, "OpenRecvSocket");

            //Create receive instance
            ReceivePacket rp = new ReceivePacket();
            rp.IPv6Support = IPv6Support;
            rp.ProtocolVer2 = ProtocolVer2;
            //Opening the socket
            bool OpenResult = rp.OpenSocket(RecvPortNumber);
            // A failed open is logged, and the instance is still returned. The caller goes on to
            // send, and its finally block closes the socket.
            if (!OpenResult)
            {
                App.Log.Error(" Shared.ReceivePacket.OpenSocket Failed", classname, "OpenRecvSocket");
            }

            App.Log.Debug("END", classname, "OpenRecvSocket");
            return rp;
        }
    }
}

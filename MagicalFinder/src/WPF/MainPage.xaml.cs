/*
 * Runs the device search page. On first load or on the search button it clears the shared device
 * list, opens four UDP receive sockets (IPv6 and IPv4 for protocol version 2, IPv4 on two ports
 * for version 1), and sends discovery packets for each network adapter with a fresh random xid.
 * Four receive loops poll their sockets for about a minute, match replies to an adapter by xid,
 * merge them into the static FindDeviceList, and add or replace rows on the UI thread through the
 * Dispatcher. A static semaphore lets only one search run at a time, and the static FindingCancel
 * flag makes a running search stop early when a new one starts. Clicking a row, or pressing Enter
 * or Space on it, looks the device up by the MAC address read back from the row and opens its
 * details page.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Linq;
using MagicalFinder.Shared;
using MagicalFinderLib.Shared;
using SendPacket = MagicalFinder.Shared.SendPacket;
using ReceivePacket = MagicalFinder.Shared.ReceivePacket;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace MagicalFinder.WPF
{
    /// <summary>
    /// MainPage.xaml の相互作用ロジック
    /// </summary>
    public partial class MainPage : System.Windows.Controls.Page
    {
        #region "変数定義"
        // Discoveryパケット受信待ちループ回数
        private const int RECV_DISCOVERY_WAIT_COUNT = 600;

        // Discoveryパケット受信待ち時間
        private const int RECV_DISCOVERY_WAIT_TIME = 100;

        // 複数スレッドのため、Lockオブジェクト
        private static object LockObject = new object();

        // IPv6使用V2
        private ReceivePacket IPv6V2_ReceivePacket { get; set; }

        // IPv4使用V2
        private ReceivePacket IPv4V2_ReceivePacket { get; set; }

        // IPv4使用V1New
        private ReceivePacket IPv4V1_New_ReceivePacket { get; set; }

        // IPv4使用V1Old
        private ReceivePacket IPv4V1_Old_ReceivePacket { get; set; }

        // 複数スレッドのため、重複起動を防ぐためのSemaphoreSlim
        private static SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        // 起動時に最初を表示するか
        private static bool ShowFirstPage = true;

        // 検索キャンセル
        private static bool FindingCancel = false;

        // 検出したデバイスリスト
        private static List<FindDeviceInfo> FindDeviceList = new List<FindDeviceInfo>();
        #endregion

        #region "処理"
        /// <summary>
        /// ページ初期化
        /// </summary>
        public MainPage()
        {
            App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

            InitializeComponent();

            App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// メインページ読込み
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainPage_Loaded(object sender, EventArgs e)
        {
            // Loaded runs on first display and again whenever navigation brings this page back.
            // The static fields survive between those visits, so the branches below decide whether
            // to start a search, restart one, or only rebuild the rows.
            App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

            try
            {
                // Only the first load starts a search by itself; clearing the static flag first
                // sends every later load to the other branches.
                if (ShowFirstPage)
                {
                    ShowFirstPage = false;

                    MainPageUpdate();
                }
                else if (App.FindingDevice)
                {
                    // App.FindingDevice is cleared and FindingCancel raised so that receive loops
                    // still running from the earlier search leave at their next poll.
                    // MainPageUpdate then starts a new search, which waits on the semaphore until
                    // the old one has released it.
                    App.FindingDevice = false;

                    // 検索中のため、いったん、あきらめてもらう
                    FindingCancel = true;

                    MainPageUpdate();
                }
                else
                {
                    // With no search to restart, the rows are rebuilt from the devices already
                    // found, under the lock because receive tasks may still write the list. Hidden
                    // IPv4 and IPv6 addresses are passed as empty strings, which makes AddRow
                    // collapse those lines.
                    lock (LockObject)
                    {
                        foreach (FindDeviceInfo find_device in FindDeviceList)
                        {
                            AddRow(find_device.APFP_DeviceIconFile,
                                find_device.APFP_DeviceName,
                                find_device.APFP_DeviceWorkGroup,
                                find_device.apfp_product_name,
                                (find_device.APFP_IPv4Visible) ? find_device.apfp_dev_addr : "",
                                (find_device.APFP_IPv6Visible && find_device.apfp_ipv6_on) ? find_device.apfp_ipv6_global_addr : "",
                                find_device.apfp_mac);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, MethodInfo.GetCurrentMethod().Name);
            }

            App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// マニュアルボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ManualButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

            try
            {
                PlatformUniqueUtility.ShowHelpFile();
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, MethodInfo.GetCurrentMethod().Name);
            }

            App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// 検索ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

            try
            {
                // The flag is raised before MainPageUpdate to stop the loops of a search already
                // running. RecvDiscoveryPackets clears it again only after it holds the semaphore,
                // so the new search is not stopped by its own flag.
                FindingCancel = true;

                MainPageUpdate();
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, MethodInfo.GetCurrentMethod().Name);
            }

            App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// バージョンボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VersionButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

            try
            {
                VersionPage version = new VersionPage();
                NavigationService.Navigate(version);
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, MethodInfo.GetCurrentMethod().Name);
            }

            App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// データグリッドをマウスクリックした場合
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceDataGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

            try
            {
                // sender is the grid AddRow built for one row, and its MAC label identifies the
                // device. UpdateFindDeviceList keeps at most one entry per MAC, so the first match
                // is that device.
                string MACAddress = GetSelectedGridMacAddress((Grid)sender);

                IEnumerable<FindDeviceInfo> result = null;

                lock (LockObject)
                {
                    result =
                       (from DeviceInfo in FindDeviceList
                       where DeviceInfo.apfp_mac == MACAddress
                       select DeviceInfo).ToList();
                }

                // First throws when no entry has that MAC, for example after a new search has
                // cleared the list; the catch below only logs it and the page stays as it is.
                DeviceInformationPage DeviceInformation = new DeviceInformationPage(result.First());

                NavigationService.Navigate(DeviceInformation);
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, MethodInfo.GetCurrentMethod().Name);
            }

            App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// データグリッドをEnterKey,SpaceKyを押下された場合
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceDataGrid_KeyDown(object sender, KeyEventArgs e)
        {
            App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

            try
            {
                // Only Return and Space open the details; any other key is ignored.
                if (!((e.Key == Key.Return) || (e.Key == Key.Space)))
                {
                    App.Log.Info("OTHER KEY END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
                    return;
                }

                // sender is the focusable Border that AddRow wraps around each row grid; the
                // lookup and navigation then follow the same path as the mouse handler.
                string MACAddress = GetSelectedBorderMacAddress((Border)sender);

                IEnumerable<FindDeviceInfo> result = null;

                lock (LockObject)
                {
                    result =
                       (from DeviceInfo in FindDeviceList
                       where DeviceInfo.apfp_mac == MACAddress
                       select DeviceInfo).ToList();
                }

                DeviceInformationPage DeviceInformation = new DeviceInformationPage(result.First());

                NavigationService.Navigate(DeviceInformation);
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, MethodInfo.GetCurrentMethod().Name);
            }

            App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// 指定されたガリッドのLabelのMACAddress取得
        /// </summary>
        /// <param name="DeviceDataGrid"></param>
        /// <returns></returns>
        private string GetSelectedGridMacAddress(Grid DeviceDataGrid)
        {
            // Walks the tree AddRow builds: the row grid's last child is the name StackPanel,
            // whose last child is the address grid. That grid's children were added as three
            // captions and then three values, so index 3 is the MAC value label. Changing the
            // layout in AddRow breaks this lookup and the one in DeleteRow.
            App.Log.Trace("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

            StackPanel DeviceNameStackPanel = (StackPanel)DeviceDataGrid.Children[DeviceDataGrid.Children.Count - 1];
            Grid DeviceAddressGrid = (Grid)DeviceNameStackPanel.Children[DeviceNameStackPanel.Children.Count - 1];
            Label MACAddress = (Label)DeviceAddressGrid.Children[3];
            var result = (string)MACAddress.Content;

            App.Log.Trace("END " + result, GetType().Name, MethodInfo.GetCurrentMethod().Name);

            return result;
        }

        /// <summary>
        /// 指定されたBorderのLabelのMACAddress取得
        /// </summary>
        /// <param name="DeviceDataBorder"></param>
        /// <returns></returns>
        private string GetSelectedBorderMacAddress(Border DeviceDataBorder)
        {
            // Same walk as GetSelectedGridMacAddress, starting one level higher, at the Border
            // that AddRow places around the row grid.
            App.Log.Trace("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

            Grid DeviceDataGrid = (Grid)DeviceDataBorder.Child;
            StackPanel DeviceNameStackPanel = (StackPanel)DeviceDataGrid.Children[DeviceDataGrid.Children.Count - 1];
            Grid DeviceAddressGrid = (Grid)DeviceNameStackPanel.Children[DeviceNameStackPanel.Children.Count - 1];
            Label MACAddress = (Label)DeviceAddressGrid.Children[3];
            var result = (string)MACAddress.Content;

            App.Log.Trace("END " + result, GetType().Name, MethodInfo.GetCurrentMethod().Name);

            return result;
        }

        /// <summary>
        /// Startボタンが押されたときなどにこのページにくる
        /// </summary>
        private void MainPageUpdate()
        {
            // Runs on the UI thread. It clears the rows and the list itself, then hands the search
            // to a pool thread so the page stays responsive while packets are awaited.
            App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

            //************************************************
            // 検索状況のクリア
            //************************************************
            try
            {
                DeviceList.Children.Clear();

                lock (LockObject)
                {
                    // The list is emptied and replaced under the lock so no receive task adds a
                    // device while it is being reset.
                    FindDeviceList.Clear();
                    FindDeviceList = null;
                    FindDeviceList = new List<FindDeviceInfo>();
                }

                // With no adapter there is nothing to send from. The user is told, the spinner is
                // hidden, the search button is enabled again, and no search starts.
                if (PlatformUniqueUtility.GetNicInformation().Count == 0)
                {
                    MessageBox.Show(Properties.Resources.NetworkUnconnect, Properties.Resources.ApplicationName,
                        MessageBoxButton.OK, MessageBoxImage.Error);

                    // ビールグラウンドのスピンアイコン
                    AppSettings.FindViewVisible = false;

                    // 「検索開始」ボタン
                    AppSettings.UpdateButtonEnable = true;

                    return;
                }

                //************************************************
                // Discoveryパケットを複数個所で待ち続ける
                //************************************************
                #pragma warning disable CS4014 // この呼び出しは待機されなかったため、現在のメソッドの実行は、呼び出しが完了するまで続行します
                Task.Run(async () => await RecvDiscoveryPackets());
                #pragma warning restore CS4014 // この呼び出しは待機されなかったため、現在のメソッドの実行は、呼び出しが完了するまで続行します
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, MethodInfo.GetCurrentMethod().Name);
            }

            App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Discoveryパケットを複数個所で待ち続ける
        /// </summary>
        private async Task RecvDiscoveryPackets()
        {
            // The order matters: the sockets open and the receive loops start before any packet is
            // sent, so early replies are not lost. The finally block closes the sockets, resets
            // the UI and releases the semaphore even when a step throws.
            App.Log.Info("START", GetType().Name, "RecvDiscoveryPackets");

            try
            {
                try
                {
                    // 同じページで二重起動させないように順序制御する
                    await semaphore.WaitAsync();

                    // Cleared only once the semaphore is held, that is, after any previous search
                    // has finished and closed its sockets. This way the cancel raised to stop that
                    // search does not also stop this one.
                    FindingCancel = false;
                    // The spinner and button settings are bound to the UI, so they are changed on
                    // the UI thread through the Dispatcher.
                    await Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // ビールグラウンドのスピンアイコン
                        AppSettings.FindViewVisible = true;

                        // 「検索開始」ボタン
                        AppSettings.UpdateButtonEnable = false;
                    }));

                    // Socketを開く（リトライなし）
                    AllOpenRecvSocket();

                    // Discoveryパケット受信待ち
                    var IPv6V2Task = Task.Run(async () => await RecvDiscoveryPacket(IPv6V2_ReceivePacket, 51165));
                    // Each loop gets the destination port its packets are sent to: 51165 for both
                    // version 2 sockets, and 51065 and 65 for the two version 1 sockets. That
                    // value is stored in each FindDeviceInfo built from the replies.
                    var IPv4V2Task = Task.Run(async () => await RecvDiscoveryPacket(IPv4V2_ReceivePacket, 51165));
                    var IPv4V1NewTask = Task.Run(async () => await RecvDiscoveryPacket(IPv4V1_New_ReceivePacket, 51065));
                    // The version 2 packets carry their receive socket's own port as the client
                    // port, so replies come back to those sockets. The search button is enabled
                    // again before the wait, so a new search can be started while the loops still
                    // listen.
                    var IPv4V1OldTask = Task.Run(async () => await RecvDiscoveryPacket(IPv4V1_Old_ReceivePacket, 65));

                    // Discoveryパケット送信
                    SendDiscoveryPacketSetting(IPv6V2_ReceivePacket.RecvPortNumber, IPv4V2_ReceivePacket.RecvPortNumber);

                    // ビールグラウンドのスピンアイコンを消す前に「検索開始」ボタンを使えるようにする
                    await Dispatcher.BeginInvoke(new Action(() =>
                    {
                        //「検索開始」ボタン
                        AppSettings.UpdateButtonEnable = true;
                    }));

                    // すべてのDiscoveryパケット受信処理終了後に呼び出し元に戻る
                    Task.WaitAll(
                        IPv6V2Task,
                        IPv4V2Task,
                        IPv4V1NewTask,
                        IPv4V1OldTask
                    );
                }
                catch (Exception ex)
                {
                    App.Log.Error(ex.ToString(), GetType().Name, "RecvDiscoveryPackets");
                }
            }
            finally
            {
                // Socket閉じる
                AllCloseRecvSocket();

                // ビールグラウンドのスピンアイコンを消す
                await Dispatcher.BeginInvoke(new Action(() =>
                {
                    // ビールグラウンドのスピンアイコン
                    AppSettings.FindViewVisible = false;

                    // 「検索開始」ボタン
                    AppSettings.UpdateButtonEnable = true;
                }));

                // ここの処理が終わるまでは起動させない
                semaphore.Release();
            }

            App.Log.Info("END", GetType().Name, "RecvDiscoveryPackets");
        }

        /// <summary>
        /// Discovery Socketを開いて、パケットを受信する
        /// </summary>
        private async Task RecvDiscoveryPacket(ReceivePacket rp, ushort SendPortNumber)
        {
            // Polls rp every 100 ms for at most 600 rounds, about 60 seconds, or until
            // FindingCancel is raised. Each reply is credited to the adapter whose xid it carries,
            // so a reply carrying an xid from an earlier search matches nothing and is dropped.
            App.Log.Debug("START", GetType().Name, "RecvDiscoveryPacket");

            try
            {
                // 受信した新規デバイス
                List<APFPStruct> APFPDataList = null;

                // パケットを受信するまでくりかえす
                int loop_counter_number = 0;
                while (loop_counter_number < RECV_DISCOVERY_WAIT_COUNT)
                {
                    // Checked at the start of every round, so a cancel takes effect within about
                    // one 100 ms wait.
                    if (FindingCancel)
                    {
                        break;
                    }

                    // 受信時間待ち
                    await Task.Delay(RECV_DISCOVERY_WAIT_TIME);

                    // 受信チェック
                    APFPDataList = rp.getAPFPStructList(true);

                    // 受信した場合
                    if (APFPDataList != null)
                    {
                        // +受信した全てのデータについてチェックする
                        foreach (APFPStruct apfp in APFPDataList)
                        {
                            // +今回送信した全てのデータにマッチングする
                            foreach (var NIC_param in NICInfoParamList)
                            {
                                // xids are random per adapter and per search. This match drops
                                // replies that don't answer this search, and it tells which
                                // adapter's IPv4 and link-local IPv6 address the device was
                                // reached through.
                                if(apfp.apfp_xid != NIC_param.apfp_xid)
                                {
                                    continue;
                                }

                                // リストに追加ができた場合、リストに表示する
                                FindDeviceInfo device_data = new FindDeviceInfo(NIC_param.IPv4Address, NIC_param.IPv6Address, rp.IPv6Support, rp.ProtocolVer2, SendPortNumber, rp.RecvPortNumber, apfp);

                                // 表示対象のみ
                                if(string.IsNullOrEmpty(device_data.APFP_DeviceIconFile)){
                                    // An empty icon file marks a device that is not shown in the
                                    // list, so it is skipped.
                                    continue;
                                }

                                // デバイスリストに表示を試みる
                                bool? list_add_and_update_status = UpdateFindDeviceList(device_data);
                                // falseの場合、デバイスリストのver1をver2で更新している
                                // trueの場合、デバイスリストに新規デバイスを追加している
                                if (list_add_and_update_status == null)
                                {
                                    // nullの場合、更新不要のため何もしない
                                    continue;
                                }

                                // Rows are UI elements, so they change on the UI thread. A result
                                // of false means the device already has a row from a version 1
                                // reply; that row is removed by MAC and rebuilt from the version 2
                                // data, so each MAC keeps one row.
                                await Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    if (list_add_and_update_status == false)
                                    {
                                        DeleteRow(device_data.apfp_mac);
                                    }

                                    AddRow(device_data.APFP_DeviceIconFile,
                                        device_data.APFP_DeviceName,
                                        device_data.APFP_DeviceWorkGroup,
                                        device_data.apfp_product_name,
                                        (device_data.APFP_IPv4Visible) ? device_data.apfp_dev_addr : "",
                                        (device_data.APFP_IPv6Visible && device_data.apfp_ipv6_on) ? device_data.apfp_ipv6_global_addr : "",
                                        device_data.apfp_mac);
                                }));
                            }// Check search packet ID
                        } // Roop receive packets
                    } // Check receive packets

                    // Counted after every round whether or not anything arrived, so the loop
                    // length does not depend on network traffic.
                    loop_counter_number++;
                } // Wait loop

            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, "RecvDiscoveryPacket");
            }

            App.Log.Debug("END", GetType().Name, "RecvDiscoveryPacket");
        }

        /// <summary>
        /// DiscoveryパケットをIPv4Address/IPv6Addressに対して送信する
        /// </summary>
        /// <param name="IPv6V2_RecvPort"></param>
        /// <param name="IPv4V2_RecvPort"></param>
        private void SendDiscoveryPacketSetting(ushort IPv6V2_RecvPort, ushort IPv4V2_RecvPort)
        {
            //************************************************
            // 送信するPPIPv4AddressとPPIPv6Addressを決める
            //************************************************
            List<PlatformUniqueUtility.NICParameter> NICInformation = PlatformUniqueUtility.GetNicInformation();

            // A fresh list, with a new random xid per adapter, replaces the previous search's
            // list, so replies carrying old xids stop matching in RecvDiscoveryPacket.
            NICInfoParamList.Clear();
            NICInfoParamList = null;
            NICInfoParamList = new List<NICInfoParameter>();
            CommonUtility cu = new CommonUtility();
            for (int i = 0; i < NICInformation.Count; i++)
            {
                NICInfoParameter param;
                param.apfp_xid = cu.GenerateRandomNumber();
                param.IPv4Address = NICInformation[i].IPv4Address;
                // The adapter's link-local IPv6 address is recorded here, not a global one.
                param.IPv6Address = NICInformation[i].IPv6LinkLocalAddress;
                NICInfoParamList.Add(param);
            }

            //************************************************
            // DiscoveryパケットをIPv4Address/IPv6Addressに対して送信
            //************************************************
            Task.Run(() =>
            {
                try
                {
                    // Sending runs on its own task, so this method returns to RecvDiscoveryPackets
                    // at once. Packets go out adapter by adapter, four per adapter.
                    for (int i = 0; i < NICInfoParamList.Count; i++)
                    {
                        SendDiscoveryPackets(NICInfoParamList[i].IPv4Address,
                        NICInfoParamList[i].IPv6Address,
                        NICInfoParamList[i].apfp_xid,
                        IPv6V2_RecvPort,
                        IPv4V2_RecvPort);
                    }
                }
                catch (Exception ex)
                {
                    App.Log.Error(ex.ToString(), GetType().Name, "SendDiscoveryPacketSetting");
                }
            });
        }

        private void SendDiscoveryPackets(string IPv4Address, string IPv6Address, uint apfp_xid, ushort IPv6V2_RecvPort, ushort IPv4V2_RecvPort)
        {
            // Sends the same xid four ways for one adapter. Version 2 goes over IPv6 and over IPv4
            // to port 51165, each with its receive socket's port as the client port. Version 1
            // goes over IPv4 to ports 51065 and 65 with 0 as the client port, which
            // SendDiscoveryPacket ignores for version 1.
            App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

            // IPv6使用/Ver2
            SendDiscoveryPacket(IPv4Address, IPv6Address, IPv6V2_RecvPort, 51165, true, true, apfp_xid);

            // IPv4使用/Ver2
            SendDiscoveryPacket(IPv4Address, IPv6Address, IPv4V2_RecvPort, 51165, false, true, apfp_xid);

            // IPv4使用/Ver1(New)
            SendDiscoveryPacket(IPv4Address, IPv6Address, 0, 51065, false, false, apfp_xid);

            // IPv4使用/Ver1(Old)
            SendDiscoveryPacket(IPv4Address, IPv6Address, 0, 65, false, false, apfp_xid);

            App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Discoveryパケットを対象のデバイスに対して送信する
        /// </summary>
        /// <param name="RecvPortNumber">
        /// DiscoveryパケットのUDP送信元ポート番号（ProtocolVer2==trueの場合のみ使用）
        /// </param>
        /// <param name="SendPortNumber">DiscoveryパケットのUDP送信先ポート番号</param>
        /// <param name="IPv6Support">DiscoveryパケットのIPv4/IPv6指定</param>
        /// <param name="ProtocolVer2">falseの場合はVer1、Trueの場合はVer2</param>
        private void SendDiscoveryPacket(string IPv4Address, string IPv6Address, ushort RecvPortNumber, ushort SendPortNumber, bool IPv6Support, bool ProtocolVer2, uint apfp_xid)
        {
            App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

            App.Log.Debug("IPv4Address=" + IPv4Address + ", IPv6Address=" + IPv6Address
                    + ", RecvPortNumber=" + RecvPortNumber + ", SendPortNumber=" + SendPortNumber
                    + " IPv6Support=" + IPv6Support + ", ProtocolVer2=" + ProtocolVer2 + ", apfp_xid=" + apfp_xid,
                    GetType().Name, MethodInfo.GetCurrentMethod().Name);

            // parameter indication
            SendPacket SendPacket = new SendPacket();
            SendPacket.IPv4Address = IPv4Address;
            SendPacket.IPv6Address = IPv6Address;
            SendPacket.PortNumber = SendPortNumber;
            SendPacket.IPv6Support = IPv6Support;

            // ver1,ver2指定
            SendPacket.ProtocolVer2 = ProtocolVer2;
            // Only version 2 packets get a client port; for version 1, ClientPortNumber is left
            // unset.
            if (SendPacket.ProtocolVer2 == true)
            {
                // ver2使用の時のみ送信元ポート番号を指定する
                SendPacket.ClientPortNumber = RecvPortNumber;
            }

            // Send packet of AFPFIND
            if (!SendPacket.SendDiscoveryPacket(apfp_xid))
            {
                // A failed send is only logged. The other packets are still sent, and the receive
                // loops still run their full time.
                App.Log.Error("SendPacket.SendDiscoveryPacket Failed", GetType().Name, MethodInfo.GetCurrentMethod().Name);
            }

            App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// 新規に検出したデバイスをリストに追加する
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool? UpdateFindDeviceList(FindDeviceInfo data)
        {
            // Returns true when the MAC is new and was added, and false when an existing version 1
            // entry for that MAC was replaced by this version 2 one. It returns null when nothing
            // changed: a busy device, or a MAC already listed with no version 1 entry to replace.
            // Example: a version 1 reply adds MAC A (true), a later version 2 reply for A replaces
            // it (false), and any further reply for A gives null.
            App.Log.Debug("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

            // ビジー中のデバイスはリストに表示しない
            APFPUtility au = new APFPUtility();
            // Busy devices are left out even though they answered; null tells the caller not to
            // touch any row.
            if (au.IsBusyAuthStatus(data.apfp_authstatus))
            {
                App.Log.Debug("apfp_authstatus = " + data.apfp_authstatus, GetType().Name, MethodInfo.GetCurrentMethod().Name);
                App.Log.Debug("END false", GetType().Name, MethodInfo.GetCurrentMethod().Name);
                return null;
            }

            bool? result = null;

            // The check and the add share one lock, so two receive loops answering for the same
            // MAC at the same moment cannot both add it.
            lock (LockObject)
            {
                // 新規追加ですか？
                if (FindDeviceList.Where(FindDevice => FindDevice.apfp_mac == data.apfp_mac).Count() == 0)
                {
                    // 追加する
                    FindDeviceList.Add(data);

                    result = true;
                }
                else
                {
                    // v1 protocol delete
                    for (int i = 0; i < FindDeviceList.Count; i++)
                    {
                        // ver2はver1を削除する
                        if ((FindDeviceList[i].apfp_mac == data.apfp_mac) && (FindDeviceList[i].ProtocolVer2 == false) && (data.ProtocolVer2 == true))
                        {
                            // ver1を削除してver2を追加する
                            FindDeviceList[i] = data;

                            result = false;

                            // 終了（更新）
                            break;
                        }
                    }
                }
            }

            App.Log.Debug("END " + result.ToString(), GetType().Name, MethodInfo.GetCurrentMethod().Name);

            return result;
        }

        private void DeleteRow(string macaddress)
        {
            // Finds the row by reading each Border's MAC label along the same path as
            // GetSelectedGridMacAddress, where Children[1] is the name StackPanel after the image
            // at index 0. It removes the first match and stops, so the collection is not
            // enumerated further after it changes.
            App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);
            App.Log.Debug("macaddress=" + macaddress, GetType().Name, MethodInfo.GetCurrentMethod().Name);

            foreach (Border Child in DeviceList.Children)
            {
                StackPanel DeviceNameStackPanel = (StackPanel)((Grid)Child.Child).Children[1];
                Grid DeviceAddressGrid = (Grid)DeviceNameStackPanel.Children[DeviceNameStackPanel.Children.Count - 1];
                Label MACAddress = (Label)DeviceAddressGrid.Children[3];
                var label_text = MACAddress.Content.ToString();

                if (label_text == macaddress)
                {
                    DeviceList.Children.Remove(Child);
                    break;
                }
            }

            App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// データグリッド表示するメソッドにデータを渡す
        /// </summary>
        private void AddRow(string resource, string devicename, string workgroup, string productname, string ipv4address, string ipv6address, string macaddress)
        {
            // Builds one row: a focusable Border with a bottom line holding a two-column grid. The
            // device image sits in the 60-pixel column; the other column holds the name label, an
            // optional workgroup label and a three-row grid of captions and values. The child
            // order here is what GetSelectedGridMacAddress, GetSelectedBorderMacAddress and
            // DeleteRow rely on.
            App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

            App.Log.Debug("resource=" + resource + ", devicename=" + devicename + ", workgroup=" + workgroup + ", productname=" + productname
                         + ", ipv4address=" + ipv4address + ", ipv6address=" + ipv6address + ", macaddress=" + macaddress, GetType().Name, MethodInfo.GetCurrentMethod().Name);

            Border border = new Border()
            {
                BorderBrush = Brushes.Silver,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Focusable = true
            };

            // Keys are handled on the Border because it is the element that can take focus; mouse
            // clicks are handled on the inner grid.
            border.KeyDown += DeviceDataGrid_KeyDown;

            DeviceList.Children.Add(border);

            Grid DeviceDataGrid = new Grid();

            border.Child = DeviceDataGrid;

            DeviceDataGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

            DeviceDataGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            DeviceDataGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            DeviceDataGrid.MouseDown += DeviceDataGrid_MouseDown;

            DeviceDataGrid.Margin = new Thickness(10, 0, 0, 0);

            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri(resource, UriKind.Relative);
            bi.EndInit();

            Image DeviceImage = new Image();
            DeviceImage.Source = bi;
            DeviceImage.HorizontalAlignment = HorizontalAlignment.Right;
            DeviceDataGrid.Children.Add(DeviceImage);
            Grid.SetColumn(DeviceImage, 0);

            StackPanel DeviceNameStackPanel = new StackPanel();
            DeviceNameStackPanel.HorizontalAlignment = HorizontalAlignment.Left;
            DeviceDataGrid.Children.Add(DeviceNameStackPanel);
            Grid.SetColumn(DeviceNameStackPanel, 1);

            if (!string.IsNullOrEmpty(productname))
            {
                // Example: name "dev" with product "model" is shown as "dev(model)"; an empty
                // product leaves the name unchanged.
                devicename = devicename + "(" + productname + ")";
            }

            DeviceNameStackPanel.Children.Add(new Label
            {
                Content = devicename,
                FontSize = 18,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(10, 0, 0, 0),
                FontWeight = FontWeights.Bold,
                Width = 450
            });

            // The workgroup label is added only when there is one, so the address grid is the name
            // StackPanel's second or third child. The lookups therefore take its last child rather
            // than a fixed index.
            if (!string.IsNullOrEmpty(workgroup))
            {
                DeviceNameStackPanel.Children.Add(new Label
                {
                    Content = workgroup,
                    FontSize = 12,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(10, 0, 0, 0),
                    Width = 450
                });
            }

            Label MACAddressLabel = new Label()
            {
                VerticalContentAlignment = VerticalAlignment.Bottom,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(20, 0, 0, 0),
                Content = Properties.Resources.MACAddressLabelText
            };

            Label IPv4AddressLabel = new Label()
            {
                VerticalContentAlignment = VerticalAlignment.Bottom,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(20, 0, 0, 0),
                Content = Properties.Resources.IPv4AddressLabelText
            };

            Label IPv6AddressLabel = new Label()
            {
                VerticalContentAlignment = VerticalAlignment.Bottom,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(20, 0, 0, 0),
                Content = Properties.Resources.IPv6AddressLabelText
            };

            // A null or empty MAC becomes "", so the label content is always a string for the
            // lookups that cast it.
            Label MACAddressLabel2 = new Label
            {
                VerticalContentAlignment = VerticalAlignment.Bottom,
                FontSize = 14,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Content = (!String.IsNullOrEmpty(macaddress)) ? macaddress : ""
            };

            Label IPv4AddressLabel2 = new Label
            {
                VerticalContentAlignment = VerticalAlignment.Bottom,
                FontSize = 14,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Content = (!String.IsNullOrEmpty(ipv4address)) ? ipv4address : ""
            };

            Label IPv6AddressLabel2 = new Label
            {
                VerticalContentAlignment = VerticalAlignment.Bottom,
                FontSize = 14,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Content = (!String.IsNullOrEmpty(ipv6address)) ? ipv6address : ""
            };

            Grid DeviceAddressGrid = new Grid();
            DeviceNameStackPanel.Children.Add(DeviceAddressGrid);
            DeviceAddressGrid.HorizontalAlignment = HorizontalAlignment.Left;
            DeviceAddressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            DeviceAddressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(370, GridUnitType.Pixel) });
            DeviceAddressGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            DeviceAddressGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            DeviceAddressGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // Added in this fixed order: captions at indexes 0 to 2, then values at 3 to 5. The
            // MAC value at index 3 is what the row lookups read, and the collapse steps below use
            // these indexes.
            DeviceAddressGrid.Children.Add(MACAddressLabel);
            DeviceAddressGrid.Children.Add(IPv4AddressLabel);
            DeviceAddressGrid.Children.Add(IPv6AddressLabel);
            DeviceAddressGrid.Children.Add(MACAddressLabel2);
            DeviceAddressGrid.Children.Add(IPv4AddressLabel2);
            DeviceAddressGrid.Children.Add(IPv6AddressLabel2);

            Grid.SetRow(MACAddressLabel, 0);
            Grid.SetColumn(MACAddressLabel, 0);

            Grid.SetRow(IPv4AddressLabel, 1);
            Grid.SetColumn(IPv4AddressLabel, 0);

            Grid.SetRow(IPv6AddressLabel, 2);
            Grid.SetColumn(IPv6AddressLabel, 0);

            Grid.SetRow(MACAddressLabel2, 0);
            Grid.SetColumn(MACAddressLabel2, 1);

            Grid.SetRow(IPv4AddressLabel2, 1);
            Grid.SetColumn(IPv4AddressLabel2, 1);

            Grid.SetRow(IPv6AddressLabel2, 2);
            Grid.SetColumn(IPv6AddressLabel2, 1);

            // An empty address hides both its caption and its value: indexes 1 and 4 for IPv4, 2
            // and 5 for IPv6. Callers pass "" when an address is not to be shown.
            if (string.IsNullOrEmpty(ipv4address))
            {
                DeviceAddressGrid.Children[1].Visibility = Visibility.Collapsed;
                DeviceAddressGrid.Children[4].Visibility = Visibility.Collapsed;
            }

            if (string.IsNullOrEmpty(ipv6address))
            {
                DeviceAddressGrid.Children[2].Visibility = Visibility.Collapsed;
                DeviceAddressGrid.Children[5].Visibility = Visibility.Collapsed;
            }

            App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// 受信Socketを全て開く
        /// </summary>
        public void AllOpenRecvSocket()
        {
            //  created results IPv6 protocol ver2
            if (IPv6V2_ReceivePacket == null)
            {
                // Only sockets whose field is null are opened. AllCloseRecvSocket nulls every
                // field after closing it, so each search starts with a fresh set.
                IPv6V2_ReceivePacket = OpenRecvSocket(51166, true, true);
            }

            // created results IPv4 protocol ver2
            if (IPv4V2_ReceivePacket == null)
            {
                // The IPv4 version 2 socket takes the port after the IPv6 one, for example 51167
                // when the IPv6 socket reports 51166.
                ushort port_number = (IPv6V2_ReceivePacket != null)
                                                                    ? (ushort)(IPv6V2_ReceivePacket.RecvPortNumber + 1)  // 上が生成成功している場合はポート番号+1
                                                                    : (ushort)51166;

                IPv4V2_ReceivePacket = OpenRecvSocket(port_number, false, true);
            }

            // created results IPv4 protocol ver1
            if (IPv4V1_New_ReceivePacket == null)
            {
                // The version 1 sockets listen on the same fixed numbers, 51065 and 65, that
                // version 1 packets are sent to.
                IPv4V1_New_ReceivePacket = OpenRecvSocket(51065, false, false);
            }

            // created results IPv4 protocol ver1
            if (IPv4V1_Old_ReceivePacket == null)
            {
                IPv4V1_Old_ReceivePacket = OpenRecvSocket(65, false, false);
            }
        }

        /// <summary>
        /// Discovery Socketを開く
        /// </summary>
        /// <param name="RecvPortNumber">DiscoveryパケットのUDP受信ポート番号</param>
        /// <param name="IPv6Support">DiscoveryパケットのIPv4/IPv6指定</param>
        /// <param name="ProtocolVer2">falseの場合はVer1、Trueの場合はVer2</param>
        private ReceivePacket OpenRecvSocket(ushort RecvPortNumber, bool IPv6Support, bool ProtocolVer2)
        {
            // A failed OpenSocket is only logged and the ReceivePacket is returned anyway. Callers
            // therefore always get an object, and it still gets its own receive loop.
            App.Log.Debug("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

            App.Log.Debug("RecvPortNumber=" + RecvPortNumber + ", IPv6Support=" + IPv6Support + ", ProtocolVer2=" + ProtocolVer2,
                GetType().Name, MethodInfo.GetCurrentMethod().Name);


            // IPv6使用V2、IPv4使用V2、IPv4使用V1
            ReceivePacket rp = new ReceivePacket();
            rp.IPv6Support = IPv6Support;
            rp.ProtocolVer2 = ProtocolVer2;

            if (!rp.OpenSocket(RecvPortNumber))
            {
                App.Log.Error(" Shared.ReceivePacket.OpenSocket Failed", GetType().Name, MethodInfo.GetCurrentMethod().Name);
            }

            App.Log.Debug("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);

            return rp;
        }


        /// <summary>
        /// Dispose to each result receive and discovery
        /// </summary>
        public void AllCloseRecvSocket()
        {
            // IPv6使用/Ver2
            if (IPv6V2_ReceivePacket != null)
            {
                // Called from the finally block of RecvDiscoveryPackets after all four loops end.
                // Each field is nulled after closing so that AllOpenRecvSocket opens new sockets
                // next time.
                IPv6V2_ReceivePacket.CloseSocket();
                IPv6V2_ReceivePacket = null;
            }

            // IPv4使用/Ver2
            if (IPv4V2_ReceivePacket != null)
            {
                IPv4V2_ReceivePacket.CloseSocket();
                IPv4V2_ReceivePacket = null;
            }

            // IPv4使用/Ver1
            if (IPv4V1_New_ReceivePacket != null)
            {
                IPv4V1_New_ReceivePacket.CloseSocket();
                IPv4V1_New_ReceivePacket = null;
            }

            // IPv4使用/Ver1
            if (IPv4V1_Old_ReceivePacket != null)
            {
                IPv4V1_Old_ReceivePacket.CloseSocket();
                IPv4V1_Old_ReceivePacket = null;
            }
        }
        #endregion
    }
}

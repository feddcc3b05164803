/*
 * Runs the printer-discovery list page. It sends discovery packets from each network interface,
 * polls four receivers for replies, and shows one row per found device; clicking a row or pressing
 * Enter or Space on it opens that device's detail page. MainPageUpdate clears the list and starts
 * RecvDiscoveryPackets in the background. That method holds a one-slot semaphore, opens the
 * receivers, starts one polling loop per receiver, sends the packets and waits for the loops to
 * end. Replies are matched to the sending interface by a random transaction id, merged into a
 * static device list under LockObject and drawn through the Dispatcher. Setting FindingCancel ends
 * a running search so a new one can take the semaphore.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using MagicalFinderLib.Shared;
using MagicalFinder.Shared;

namespace MagicalFinder.WPF
{
    /// <summary>
    /// MainPage.xaml の相互作用ロジック
    /// </summary>
    public partial class MainPage : Page
    {
        /// <summary>
        /// Allows one discovery run at a time. A new RecvDiscoveryPackets waits here until the
        /// previous run has closed its receivers and released the slot. It is static, so every
        /// MainPage instance shares it.
        /// </summary>
        private static SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Number of polling passes per receiver. With the 100 ms delay of
        /// RECV_DISCOVERY_WAIT_TIME, each loop listens for at least 600 × 100 ms = 60 seconds
        /// unless FindingCancel is set.
        /// </summary>
        private const int RECV_DISCOVERY_WAIT_COUNT = 600;
        /// <summary>
        /// Delay in milliseconds between two polls of the same receiver.
        /// </summary>
        private const int RECV_DISCOVERY_WAIT_TIME = 100;
        /// <summary>
        /// Static, so only the first MainPage loaded after start-up starts a search on its own.
        /// Later loads take the other branches of MainPage_Loaded.
        /// </summary>
        private static bool ShowFirstPage = true;
        /// <summary>
        /// Read by every polling loop before each pass. Setting it to true ends a running search;
        /// the next run sets it back to false once it holds the semaphore.
        /// </summary>
        private static bool FindingCancel = false;
        /// <summary>
        /// Devices found so far, one entry per MAC address. It is static, so the list survives
        /// navigating to another page and back. Both the UI thread and the polling tasks use it, so
        /// every access goes through LockObject.
        /// </summary>
        private static List<FindDeviceInfo> FindDeviceList = new List<FindDeviceInfo> { };
        /// <summary>
        /// One entry per network interface, rebuilt before each send, so that a reply can be traced
        /// back to the interface whose transaction id it carries.
        /// </summary>
        private static List<NICInfoParameter> NICInfoParamList = new List<NICInfoParameter> { };
        /// <summary>
        /// Receivers for the four reply kinds, null while closed. AllOpenRecvSocket fills them and
        /// AllCloseRecvSocket closes them and sets them back to null.
        /// </summary>
        private ReceivePacket IPv6V2_ReceivePacket { get; set; }
        private ReceivePacket IPv4V2_ReceivePacket { get; set; }
        private ReceivePacket IPv4V1_New_ReceivePacket { get; set; }
        private ReceivePacket IPv4V1_Old_ReceivePacket { get; set; }
        /// <summary>
        /// Guards FindDeviceList. Locking this separate object keeps the guard the same when
        /// MainPageUpdate swaps in a new list instance.
        /// </summary>
        private static object LockObject = new object();

        public MainPage()
        {
            App.Log.Info("START", GetType().Name, MethodBase.GetCurrentMethod().Name);
            InitializeComponent();
            App.Log.Info("END", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Takes one of three paths. The first load after start-up starts a search. A load while
        /// App.FindingDevice is set clears that flag, stops the running loops and starts a new
        /// search. Any other load only redraws rows from the kept FindDeviceList, with no search.
        /// </summary>
        private void MainPage_Loaded(object sender, EventArgs e)
        {
            App.Log.Info("START", GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                //  アプリケーション起動後の初回表示か
                if (ShowFirstPage)
                {
                    //  初回表示扱い解除
                    ShowFirstPage = false;

                    //  該当プリンタ一覧更新
                    MainPageUpdate();
                }
                //  探索処理をキャンセルし、再表示されたか
                else if (App.FindingDevice)
                {
                    //  探索状態解除
                    App.FindingDevice = false;
                    //  探索停止
                    FindingCancel = true;

                    //  該当プリンタ一覧更新
                    MainPageUpdate();
                }
                else
                {
                    //  画面描画
                    lock (LockObject)
                    {
                        // Held under LockObject so a polling task cannot add or replace entries
                        // while the rows are rebuilt from the list.
                        foreach (var DeviceInfo in FindDeviceList)
                        {
                            // IPv4 text is passed only when the device allows it, and IPv6 only
                            // when it is allowed and also switched on. An empty string makes
                            // AddRow hide that caption and value pair.
                            AddRow(
                            //  デバイスアイコン
                            DeviceInfo.APFP_DeviceIconFile,
                            //  デバイス名
                            DeviceInfo.APFP_DeviceName,
                            //  ワークグループ名
                            DeviceInfo.APFP_DeviceWorkGroup,
                            //  デバイス型番
                            DeviceInfo.apfp_product_name,
                            //  IPv4アドレス
                            DeviceInfo.APFP_IPv4Visible ? DeviceInfo.apfp_dev_addr : "",
                            //  IPv6アドレス
                            (DeviceInfo.APFP_IPv6Visible && DeviceInfo.apfp_ipv6_on ? DeviceInfo.apfp_ipv6_global_addr : ""),
                            //  MACアドレス
                            DeviceInfo.apfp_mac
                            );
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, MethodBase.GetCurrentMethod().Name);
            }

            App.Log.Info("END", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        private void ManualButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                PlatformUniqueUtility.ShowHelpFile();
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, MethodBase.GetCurrentMethod().Name);
            }

            App.Log.Info("END", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                // Stops any running polling loops first. The search started by MainPageUpdate can
                // then get the semaphore without waiting out the old run's 60-second window.
                FindingCancel = true;
                MainPageUpdate();
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, MethodBase.GetCurrentMethod().Name);
            }

            App.Log.Info("END", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        private void VersionButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                //  バージョン情報画面へ
                VersionPage page = new VersionPage();
                this.NavigationService.Navigate(page);
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, MethodBase.GetCurrentMethod().Name);
            }

            App.Log.Info("END", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Handles a click on a row's inner Grid, wired up in AddRow. It reads the MAC label from
        /// the row, looks up the matching entry in FindDeviceList and opens that entry's detail
        /// page.
        /// </summary>
        private void DeviceDataGrid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            App.Log.Info("START", GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                // Here the sender is the row Grid itself, not the Border around it, so the Grid
                // walk is used.
                string MACAddress = GetSelectedGridMacAddress((Grid)sender);

                IEnumerable<FindDeviceInfo> FindDeviceListResult = null;

                lock (LockObject)
                {
                    //  選択した行と同等のデバイス情報を検索する
                    FindDeviceListResult = (from DeviceInfo in FindDeviceList
                                           where DeviceInfo.apfp_mac == MACAddress
                                           select DeviceInfo).ToList();
                }
                // The query runs inside the lock. First throws when no device has that MAC, and the
                // catch below logs it instead of navigating.
                var Device = FindDeviceListResult.First();

                //  プリンタ詳細画面へ
                DeviceInformationPage page = new DeviceInformationPage(Device);

                // Navigating away does not stop a running search. MainPage_Loaded decides what to
                // do when the page is shown again.
                this.NavigationService.Navigate(page);
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, MethodBase.GetCurrentMethod().Name);
            }

            App.Log.Info("END", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Keyboard counterpart of the click handler, wired to the focusable row Border. Only Enter
        /// and Space open the detail page; any other key is logged and the method returns at once.
        /// </summary>
        private void DeviceDataGrid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            App.Log.Info("START", GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                //  キーのチェック
                if ((e.Key != System.Windows.Input.Key.Enter) && (e.Key != System.Windows.Input.Key.Space))
                {
                    App.Log.Info("OTHER KEY END", GetType().Name, MethodBase.GetCurrentMethod().Name);
                    return;
                }

                // The sender is the row Border, so the lookup starts one level above the click
                // case.
                string MACAddress = GetSelectedBorderMacAddress((Border)sender);

                IEnumerable<FindDeviceInfo> FindDeviceListResult = null;

                lock (LockObject)
                {
                    //  選択した行と同等のデバイス情報を検索する
                    FindDeviceListResult = (from DeviceInfo in FindDeviceList
                                           where DeviceInfo.apfp_mac == MACAddress
                                           select DeviceInfo).ToList();
                }
                var Device = FindDeviceListResult.First();

                //  プリンタ詳細画面へ
                DeviceInformationPage page = new DeviceInformationPage(Device);

                this.NavigationService.Navigate(page);
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, MethodBase.GetCurrentMethod().Name);
            }

            App.Log.Info("END", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Walks the row layout built by AddRow. The Grid's last child is the text StackPanel, the
        /// StackPanel's last child is the address Grid, and child 3 of that Grid is the MAC value
        /// label (children 0–2 are the captions). Changing AddRow's child order makes these casts
        /// or indexes fail.
        /// </summary>
        private string GetSelectedGridMacAddress(Grid sender)
        {
            App.Log.Trace("START", GetType().Name, MethodBase.GetCurrentMethod().Name);

            //  MACアドレスのラベルを取得
            var stackPanel = (StackPanel)sender.Children[sender.Children.Count - 1];
            var MACGrid = (Grid)stackPanel.Children[stackPanel.Children.Count - 1];
            string MACAddress = (string)((Label)MACGrid.Children[3]).Content;

            App.Log.Trace("END " + MACAddress, GetType().Name, MethodBase.GetCurrentMethod().Name);

            return MACAddress;
        }

        /// <summary>
        /// Same walk as GetSelectedGridMacAddress, but it starts from the row Border, whose single
        /// child is the row Grid.
        /// </summary>
        private string GetSelectedBorderMacAddress(Border sender)
        {
            App.Log.Trace("START", GetType().Name, MethodBase.GetCurrentMethod().Name);

            //  MACアドレスのラベルを取得
            var child = (Grid)sender.Child;
            var stackPanel = (StackPanel)child.Children[child.Children.Count - 1];
            var MACGrid = (Grid)stackPanel.Children[stackPanel.Children.Count - 1];
            string MACAddress = (string)((Label)MACGrid.Children[3]).Content;

            App.Log.Trace("END " + MACAddress, GetType().Name, MethodBase.GetCurrentMethod().Name);

            return MACAddress;
        }

        /// <summary>
        /// 該当プリンタ一覧更新
        /// </summary>
        private void MainPageUpdate()
        {
            // Clears the shown rows and the device list. If at least one network interface is
            // reported, it starts the search on a thread-pool task and does not wait for it, so
            // control returns to the UI thread at once.
            App.Log.Info("START", GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // Empties the visible rows here on the UI thread; the data entries are dropped
                // next, under the lock.
                DeviceList.Children.Clear();

                //  プリンタデバイスリストの初期化 
                lock (LockObject)
                {
                    // Done under LockObject so a polling task cannot add to the list while it is
                    // emptied and replaced by a new one.
                    FindDeviceList.Clear();
                    FindDeviceList = null;
                    FindDeviceList = new List<FindDeviceInfo> { };
                }

                // With no interface reported, no search starts. An error box is shown, and the
                // view is left idle with the update button enabled.
                if (PlatformUniqueUtility.GetNicInformation().Count == 0)
                {
                    MessageBox.Show(Properties.Resources.NetworkUnconnect,
                        Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);

                    //  プリンタ一覧表示
                    AppSettings.FindViewVisible = false;
                    AppSettings.UpdateButtonEnable = true;
                    return;
                }

                // The task is not awaited. RecvDiscoveryPackets catches and logs its own
                // exceptions.
                Task.Run(async () =>
                {
                    //  nicに割り当てられているIPアドレスの種類だけ探索パケットを送信
                    await RecvDiscoveryPackets();
                });
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
            App.Log.Info("END", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }
        /// <summary>
        /// 探索パケット受信
        /// </summary>
        private async Task RecvDiscoveryPackets()
        {
            // Runs one full search. It waits for the semaphore, switches the UI to its searching
            // state, opens the receivers and starts one polling loop per receiver. It then sends
            // the discovery packets and blocks until all loops end. The finally block closes the
            // receivers, restores the idle UI and releases the semaphore.
            App.Log.Info("START", GetType().Name, nameof(RecvDiscoveryPackets));

            try
            {
                // If an earlier run still holds the semaphore, this waits until that run's loops
                // see FindingCancel and finish. FindingCancel is reset only after this wait, so
                // the cancel set by the caller reaches the old run first.
                await semaphore.WaitAsync();

                //  探索停止フラグをFalse
                FindingCancel = false;

                //  UI上で処理する
                await this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    //  アプリケーションが起動時に探索ビューをアクティブにして、アップデートボタンを押させなくさせる
                    AppSettings.FindViewVisible = true;
                    AppSettings.UpdateButtonEnable = false;
                }));

                //  ソケット開く
                AllOpenRecvSocket();

                //  送信処理
                Task IPv6V2Task = Task.Run(async () =>
                {
                    // Each loop is given the destination port of its matching discovery packet:
                    // 51165 for both version 2 receivers, 51065 and 65 for the version 1 ones.
                    // That port is stored in every FindDeviceInfo built from the loop's replies.
                    await RecvDiscoveryPacket(IPv6V2_ReceivePacket, (ushort)51165);
                });
                Task IPv4V2Task = Task.Run(async () =>
                {
                    await RecvDiscoveryPacket(IPv4V2_ReceivePacket, (ushort)51165);
                });
                Task IPv4V1NewTask = Task.Run(async () =>
                {
                    await RecvDiscoveryPacket(IPv4V1_New_ReceivePacket, (ushort)51065);
                });
                Task IPv4V1OldTask = Task.Run(async () =>
                {
                    await RecvDiscoveryPacket(IPv4V1_Old_ReceivePacket, (ushort)65);
                });

                //  受信用ソケット用意後に送信処理を行う
                SendDiscoveryPacketSetting(IPv6V2_ReceivePacket.RecvPortNumber, IPv4V2_ReceivePacket.RecvPortNumber);

                //  UI上で処理する
                await this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The update button comes back while the loops are still listening, so the
                    // user can restart the search before the window ends.
                    AppSettings.UpdateButtonEnable = true;
                }));

                // Blocks this thread-pool thread until all four loops end, either after their 600
                // passes or once FindingCancel is set.
                Task.WaitAll(new List<Task>
                {
                    IPv6V2Task,
                    IPv4V2Task,
                    IPv4V1NewTask,
                    IPv4V1OldTask
                }.ToArray());
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, nameof(RecvDiscoveryPackets));
            }
            finally
            {
                //  ソケット閉じる
                AllCloseRecvSocket();

                //  UI上で処理する
                await this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    //  プリンタ一覧表示
                    AppSettings.FindViewVisible = false;
                    AppSettings.UpdateButtonEnable = true;
                }));

                // Released last, after the receivers are closed and set to null, so the next run's
                // AllOpenRecvSocket opens new ones.
                semaphore.Release();
            }
            App.Log.Info("END", GetType().Name, nameof(RecvDiscoveryPackets));
        }

        private async Task RecvDiscoveryPacket(ReceivePacket rp, ushort SendPortNumber)
        {
            // Polls one receiver every 100 ms for up to 600 passes. Each reply whose transaction
            // id matches an interface of this run becomes a FindDeviceInfo. It records that
            // interface's addresses plus this receiver's IP version, protocol version and ports.
            // Replies with no matching id are ignored.
            App.Log.Debug("START", GetType().Name, nameof(RecvDiscoveryPacket));
            try
            {
                int retryCount = 0;
                while (retryCount < RECV_DISCOVERY_WAIT_COUNT)
                {
                    //  検索停止
                    if (FindingCancel)
                    {
                        // Checked before the delay, so a cancel is noticed within about one 100 ms
                        // pass.
                        break;
                    }

                    await Task.Delay(RECV_DISCOVERY_WAIT_TIME);

                    //  パケット受信
                    List<APFPStruct> ApfPstructList = rp.getAPFPStructList(true);
                    // A null result means nothing was read in this pass; the pass still counts
                    // toward the 600.
                    if (ApfPstructList != null)
                    {
                        foreach (var apfPstructData in ApfPstructList)
                        {
                            // The static NICInfoParamList is read again on every pass. A list
                            // rebuilt by SendDiscoveryPacketSetting after this loop began is
                            // therefore picked up.
                            foreach (var NICInfo in NICInfoParamList)
                            {
                                if (apfPstructData.apfp_xid == NICInfo.apfp_xid)
                                {
                                    // The addresses come from the interface record, not from the
                                    // reply, so each device keeps which local interface found it.
                                    FindDeviceInfo DeviceData = new FindDeviceInfo(NICInfo.IPv4Address, NICInfo.IPv6Address,
                                        rp.IPv6Support, rp.ProtocolVer2, SendPortNumber, rp.RecvPortNumber, apfPstructData);

                                    // Replies for which no icon file was resolved are dropped and
                                    // never shown.
                                    if (!string.IsNullOrEmpty(DeviceData.APFP_DeviceIconFile))
                                    {
                                        // true means a new device. false means an older version 1
                                        // entry was replaced by a version 2 reply. null means
                                        // nothing changed (busy device or repeat reply), and no
                                        // row is touched.
                                        bool? isAdd = UpdateFindDeviceList(DeviceData);

                                        //  登録更新
                                        if (isAdd != null)
                                        {
                                            // Row changes are posted to the UI thread because
                                            // panel children may only be changed there. For a
                                            // replaced device the old row is removed first, so
                                            // each MAC keeps a single row.
                                            await this.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                //  新規ならば削除をしない
                                                if (!(bool)isAdd)
                                                {
                                                    //  表示を削除
                                                    DeleteRow(DeviceData.apfp_mac);
                                                }

                                                //  表示を追加
                                                AddRow(
                                                //  デバイスアイコン
                                                DeviceData.APFP_DeviceIconFile,
                                                //  デバイス名
                                                DeviceData.APFP_DeviceName,
                                                //  ワークグループ名
                                                DeviceData.APFP_DeviceWorkGroup,
                                                //  デバイス型番
                                                DeviceData.apfp_product_name,
                                                //  IPv4アドレス
                                                DeviceData.APFP_IPv4Visible ? DeviceData.apfp_dev_addr : "",
                                                //  IPv6アドレス
                                                (DeviceData.APFP_IPv6Visible && DeviceData.apfp_ipv6_on ? DeviceData.apfp_ipv6_global_addr : ""),
                                                //  MACアドレス
                                                DeviceData.apfp_mac
                                                );
                                            }));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    retryCount++;
                }
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, nameof(RecvDiscoveryPacket));
            }
            App.Log.Debug("END", GetType().Name, nameof(RecvDiscoveryPacket));
        }
        /// <summary>
        /// 探索パケット送信設定
        /// </summary>
        private void SendDiscoveryPacketSetting(ushort IPv6V2_RecvPort, ushort IPv4V2_RecvPort)
        {
            //  NICのデータを取得
            List<PlatformUniqueUtility.NICParameter> NICInformationList = PlatformUniqueUtility.GetNicInformation();

            // Rebuilds NICInfoParamList with one entry per interface reported now, each with a
            // fresh random transaction id. It then sends the packets for every entry on a
            // background task and returns without waiting for it.
            NICInfoParamList.Clear();
            NICInfoParamList = null;
            NICInfoParamList = new List<NICInfoParameter> { };

            CommonUtility CommonUtility = new CommonUtility();

            //  NICの数だけNICInfoParamListにデータがある
            for (int i = 0; i < NICInformationList.Count; i++)
            {
                //  NICの数だけApfp_xid値のみ異なるレコードを確保
                NICInfoParameter NICInfoParam = new NICInfoParameter();
                // This id is passed to every discovery packet sent from this interface, and
                // RecvDiscoveryPacket matches reply ids against it. The IPv6 side of the record
                // uses the interface's link-local address.
                NICInfoParam.apfp_xid = CommonUtility.GenerateRandomNumber();
                NICInfoParam.IPv4Address = NICInformationList[i].IPv4Address;
                NICInfoParam.IPv6Address = NICInformationList[i].IPv6LinkLocalAddress;
                NICInfoParamList.Add(NICInfoParam);
            }

            //  NICカードの数だけ探索パケット送信処理を行う
            Task.Run(() =>
            {
                try
                {
                    // Interfaces are handled one after another. An exception stops the remaining
                    // ones and is only logged.
                    for (int i = 0; i < NICInfoParamList.Count; i++)
                    {
                        //  NICのIPアドレス毎に探索パケット送信
                        SendDiscoveryPackets(NICInfoParamList[i].IPv4Address, NICInfoParamList[i].IPv6Address, NICInfoParamList[i].apfp_xid, IPv6V2_RecvPort, IPv4V2_RecvPort);
                    }
                }
                catch (Exception ex)
                {
                    App.Log.Error(ex.ToString(), GetType().Name, nameof(SendDiscoveryPacketSetting));
                }
            });
        }
        /// <summary>
        /// 探索パケット送信
        /// </summary>
        private void SendDiscoveryPackets(string IPv4Address, string IPv6Address, uint apfp_xid, ushort IPv6V2_RecvPort, ushort IPv4V2_RecvPort)
        {
            // Sends four packets from one interface, one per receiver. The two version 2 packets
            // go over IPv6 and IPv4 to 51165, each naming its own receiver port for replies. The
            // two version 1 packets go over IPv4 to 51065 and to 65 and pass 0 as receive port,
            // which SendDiscoveryPacket does not use when ProtocolVer2 is false.
            App.Log.Info("START", GetType().Name, MethodBase.GetCurrentMethod().Name);

            //  APFPv2 IPv6 探索パケット送信
            SendDiscoveryPacket(IPv4Address, IPv6Address, IPv6V2_RecvPort, 51165, true, true, apfp_xid);

            //  APFPv2 IPv4 探索パケット送信
            SendDiscoveryPacket(IPv4Address, IPv6Address, IPv4V2_RecvPort, 51165, false, true, apfp_xid);

            //  APFPv1 IPv4 探索パケット送信
            SendDiscoveryPacket(IPv4Address, IPv6Address, 0, (ushort)51065, false, false, apfp_xid);

            //  APFPv1 IPv4 探索パケット送信
            SendDiscoveryPacket(IPv4Address, IPv6Address, 0, (ushort)65, false, false, apfp_xid);

            App.Log.Info("END", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }
        /// <summary>
        /// 探索パケット送信
        /// </summary>
        private void SendDiscoveryPacket(string IPv4Address, string IPv6Address, ushort RecvPortNumber, ushort SendPortNumber, bool IPv6Support, bool ProtocolVer2, uint apfp_xid)
        {
            // Builds a SendPacket for one destination port and sends it with the run's transaction
            // id. A failed send is only logged, so the other packets are still sent.
            App.Log.Info("START", GetType().Name, MethodBase.GetCurrentMethod().Name);
            App.Log.Debug("IPv4Address="
                + IPv4Address + ", IPv6Address=" + IPv6Address + ", RecvPortNumber=" + RecvPortNumber + ", SendPortNumber=" + SendPortNumber
                + " IPv6Support=" + IPv6Support + ", ProtocolVer2=" + ProtocolVer2 + ", apfp_xid=" + apfp_xid
                , GetType().Name, MethodBase.GetCurrentMethod().Name);

            SendPacket SendPacket = new SendPacket
            {
                IPv4Address = IPv4Address,
                IPv6Address = IPv6Address,
                PortNumber = SendPortNumber,
                IPv6Support = IPv6Support,
                ProtocolVer2 = ProtocolVer2,
            };
            // Only version 2 packets carry a client port; for version 1 the receive port argument
            // is left unused.
            if (SendPacket.ProtocolVer2)
            {
                SendPacket.ClientPortNumber = RecvPortNumber;
            }

            //  探索パケット送信
            if (!SendPacket.SendDiscoveryPacket(apfp_xid))
            {
                App.Log.Error(@"SendPacket.SendDiscoveryPacket Failed", GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
            App.Log.Info("END", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }
        /// <summary>
        /// リストにoldリストを上書き更新する
        /// True: 新規
        /// False: 上書き
        /// null: 更新なし
        /// </summary>
        private bool? UpdateFindDeviceList(FindDeviceInfo data)
        {
            // Merges one reply into FindDeviceList by MAC address. A busy auth status gives null.
            // A new MAC is appended and gives true. For a known MAC the entry is replaced only
            // when the stored one came from version 1 and the new one from version 2, giving
            // false. Any other repeat gives null, so within one protocol version the first reply
            // kept stays.
            App.Log.Debug("START", GetType().Name, MethodBase.GetCurrentMethod().Name);

            APFPUtility apfp = new APFPUtility();

            // The busy check runs before the lock is taken, so busy replies never touch the list.
            if(apfp.IsBusyAuthStatus(data.apfp_authstatus))
            {
                App.Log.Debug("apfp_authstatus = " + data.apfp_authstatus, GetType().Name, MethodBase.GetCurrentMethod().Name);
                App.Log.Debug("END false", GetType().Name, MethodBase.GetCurrentMethod().Name);
                return null;
            }

            bool? result = null;

            // The whole check-then-add runs under the lock, so two polling loops receiving the
            // same device cannot both append it.
            lock (LockObject)
            {
                //  リストにプリンタ情報を需要させているか
                if (FindDeviceList.Where(FindDevice => FindDevice.apfp_mac == data.apfp_mac).Count() == 0)
                {
                    FindDeviceList.Add(data);
                    result = true;
                }
                else
                {
                    // Example: a device first heard through port 65 (version 1) and then through
                    // 51165 (version 2) is replaced once. A further version 2 reply finds
                    // ProtocolVer2 already true and changes nothing.
                    for (int i = 0; i < FindDeviceList.Count; i++)
                    {
                        //  探索パケットが同じプリンタであるが、古い情報より新しい情報ならば上書きする
                        if (FindDeviceList[i].apfp_mac == data.apfp_mac && !FindDeviceList[i].ProtocolVer2 && data.ProtocolVer2)
                        {
                            FindDeviceList[i] = data;
                            result = false;
                            break;
                        }
                    }
                }
            }

            App.Log.Debug("END " + result.ToString(), GetType().Name, MethodBase.GetCurrentMethod().Name);
            return result;
        }
        /// <summary>
        /// 該当プリンタ一覧から指定プリンタを削除する
        /// </summary>
        /// <param name="macaddress"></param>
        private void DeleteRow(string macaddress)
        {
            // Removes the first row whose MAC label text equals the given string, walking the
            // Border, Grid, StackPanel, address Grid and label 3 chain that AddRow builds. If no
            // row matches, nothing changes. It is called only from actions posted to the UI
            // thread.
            App.Log.Info("START", GetType().Name, MethodBase.GetCurrentMethod().Name);
            App.Log.Debug("macaddress=" + macaddress, GetType().Name, MethodBase.GetCurrentMethod().Name);

            foreach (Border data in DeviceList.Children)
            {
                //  row情報確認 (Border > Grid2 > to StackPanel > III > Grid > Label[3])
                StackPanel stackPanel = (StackPanel)(((Grid)data.Child).Children[1]);
                Grid infoLabel = (Grid)(stackPanel.Children[(stackPanel.Children.Count - 1)]);
                Label macaddressLabel = (Label)(infoLabel.Children[3]);
                if (macaddressLabel.Content.ToString() == macaddress)
                {
                    DeviceList.Children.Remove(data);
                    // Leaving the foreach right after Remove keeps the enumerator from moving on
                    // over the changed collection, which would throw.
                    break;
                }
            }
            App.Log.Info("END", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }
        /// <summary>
        /// 該当プリンタ一覧に追加する
        /// </summary>
        ///  <param name="resource"></param>
        ///  <param name="devicename"></param>
        ///  <param name="workgroup"></param>
        ///  <param name="productname"></param>
        ///  <param name="ipv4address"></param>
        ///  <param name="ipv6address"></param>
        ///  <param name="macaddress"></param>
        private void AddRow(string resource, string devicename, string workgroup, string productname, string ipv4address, string ipv6address, string macaddress)
        {
            // Appends one row to DeviceList and wires it for input: the Border is focusable and
            // handles keys, and the inner Grid handles clicks. DeleteRow and both MAC lookup
            // helpers index into the child order built here, so they must change with it.
            App.Log.Info("START", GetType().Name, MethodBase.GetCurrentMethod().Name);
            App.Log.Debug("resource=" + resource
                + ", devicename=" + devicename + ", workgroup=" + workgroup
                + ", productname=" + productname
                + ", ipv4address=" + ipv4address + ", ipv6address=" + ipv6address + ", macaddress=" + macaddress, GetType().Name, MethodBase.GetCurrentMethod().Name);

            Border dataBorder = new Border()
            {
                BorderBrush = System.Windows.Media.Brushes.Silver,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Focusable = true
            };
            dataBorder.KeyDown += DeviceDataGrid_KeyDown;
            DeviceList.Children.Add(dataBorder);

            //  行を作る
            Grid rowGrid = new Grid();
            dataBorder.Child = rowGrid;
            // Column 0 is a fixed 60-pixel icon column; column 1 takes the remaining width for the
            // text.
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rowGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            rowGrid.MouseDown += DeviceDataGrid_MouseDown;
            rowGrid.Margin = new Thickness(10, 0, 0, 0);

            //  画像のラベルを作成
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // The icon path is read as a URI relative to the application. Callers pass only
            // entries whose icon file is non-empty.
            bitmapImage.UriSource = new Uri(resource, UriKind.Relative);
            bitmapImage.EndInit();
            Image picture = new Image();
            picture.Source = bitmapImage;
            picture.HorizontalAlignment = HorizontalAlignment.Right;
            // The image becomes child 0 of the row Grid and the text StackPanel child 1, the index
            // DeleteRow reads.
            rowGrid.Children.Add(picture);
            Grid.SetColumn(picture, 0);

            //  IPv4／IPv6／MACアドレスの情報ラベルを入れたグリッドを作る (StackPanel)
            StackPanel dataInfoStackPanel = new StackPanel();
            dataInfoStackPanel.HorizontalAlignment = HorizontalAlignment.Left;
            rowGrid.Children.Add(dataInfoStackPanel);
            Grid.SetColumn(dataInfoStackPanel, 1);

            //  デバイス名のラベルを作成
            string deviceName = null;
            // Example: name "Printer" with product "X100" shows as "Printer(X100)"; with an empty
            // product only "Printer" is shown.
            if (!string.IsNullOrEmpty(productname))
                deviceName = devicename + "(" + productname + ")";
            else
                deviceName = devicename;
            dataInfoStackPanel.Children.Add(new Label()
            {
                Content = deviceName,
                FontSize = 18,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(10, 0, 0, 0),
                FontWeight = FontWeights.Bold,
                Width = 450
            });
            //  ワークグループ名のラベルを作成
            if (!string.IsNullOrEmpty(workgroup))
            {
                // Added only when the workgroup is non-empty, so the StackPanel holds two or three
                // children. The address Grid is always last, which is why the lookups use the last
                // index rather than a fixed one.
                dataInfoStackPanel.Children.Add(new Label()
                {
                    Content = workgroup,
                    FontSize = 12,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(10, 0, 0, 0),
                    Width = 450
                });
            }

            //  IPv4／IPv6／MACアドレスの情報を入れたグリッドを作る(Grid)
            Label mACAddressDescription = new Label()
            {
                VerticalContentAlignment = VerticalAlignment.Bottom,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(20, 0, 0, 0),
            };
            mACAddressDescription.Content = MagicalFinder.WPF.Properties.Resources.MACAddressLabelText;

            Label iPv4AddressDescription = new Label()
            {
                VerticalContentAlignment = VerticalAlignment.Bottom,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(20, 0, 0, 0),
            };
            iPv4AddressDescription.Content = MagicalFinder.WPF.Properties.Resources.IPv4AddressLabelText;

            Label iPv6AddressDescription = new Label()
            {
                VerticalContentAlignment = VerticalAlignment.Bottom,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(20, 0, 0, 0),
            };
            iPv6AddressDescription.Content = MagicalFinder.WPF.Properties.Resources.IPv6AddressLabelText;

            Label mACAddress = new Label()
            {
                VerticalContentAlignment = VerticalAlignment.Bottom,
                FontSize = 14,
                HorizontalContentAlignment = HorizontalAlignment.Left,
            };
            // A null address becomes an empty string, so DeleteRow can call ToString on the label
            // content.
            mACAddress.Content = (!string.IsNullOrEmpty(macaddress) ? macaddress : "");

            Label iPv4Address = new Label()
            {
                VerticalContentAlignment = VerticalAlignment.Bottom,
                FontSize = 14,
                HorizontalContentAlignment = HorizontalAlignment.Left,
            };
            iPv4Address.Content = (!string.IsNullOrEmpty(ipv4address) ? ipv4address : "");

            Label iPv6Address = new Label()
            {
                VerticalContentAlignment = VerticalAlignment.Bottom,
                FontSize = 14,
                HorizontalContentAlignment = HorizontalAlignment.Left,
            };
            iPv6Address.Content = (!string.IsNullOrEmpty(ipv6address) ? ipv6address : "");


            // Three rows (MAC, IPv4, IPv6) by two columns: an auto-sized caption column and a
            // 370-pixel value column.
            Grid datInfotGrid = new Grid();
            dataInfoStackPanel.Children.Add(datInfotGrid);
            datInfotGrid.HorizontalAlignment = HorizontalAlignment.Left;
            datInfotGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            datInfotGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(370, GridUnitType.Pixel) });
            datInfotGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            datInfotGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            datInfotGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // Insertion order fixes the indexes: 0–2 are the MAC, IPv4 and IPv6 captions and 3–5
            // their values. The hide step below and the MAC lookups (index 3) depend on this
            // order.
            datInfotGrid.Children.Add(mACAddressDescription);
            datInfotGrid.Children.Add(iPv4AddressDescription);
            datInfotGrid.Children.Add(iPv6AddressDescription);
            datInfotGrid.Children.Add(mACAddress);
            datInfotGrid.Children.Add(iPv4Address);
            datInfotGrid.Children.Add(iPv6Address);

            Grid.SetRow(mACAddressDescription, 0);
            Grid.SetColumn(mACAddressDescription, 0);
            Grid.SetRow(iPv4AddressDescription, 1);
            Grid.SetColumn(iPv4AddressDescription, 0);
            Grid.SetRow(iPv6AddressDescription, 2);
            Grid.SetColumn(iPv6AddressDescription, 0);

            Grid.SetRow(mACAddress, 0);
            Grid.SetColumn(mACAddress, 1);
            Grid.SetRow(iPv4Address, 1);
            Grid.SetColumn(iPv4Address, 1);
            Grid.SetRow(iPv6Address, 2);
            Grid.SetColumn(iPv6Address, 1);

            // An empty address hides its caption and value together. Hidden keeps the space in the
            // layout, so every row has the same three lines.
            if (string.IsNullOrEmpty(ipv4address))
            {
                datInfotGrid.Children[1].Visibility = Visibility.Hidden;
                datInfotGrid.Children[4].Visibility = Visibility.Hidden;
            }
            if (string.IsNullOrEmpty(ipv6address))
            {
                datInfotGrid.Children[2].Visibility = Visibility.Hidden;
                datInfotGrid.Children[5].Visibility = Visibility.Hidden;
            }

            App.Log.Info("END", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }
        /// <summary>
        /// 全ソケットのオープン
        /// </summary>
        public void AllOpenRecvSocket()
        {
            // Opens each receiver that is not already open. The IPv6 version 2 receiver asks for
            // port 51166. The IPv4 version 2 receiver asks for one above the port the IPv6 one
            // reports (51167 if it reports 51166). The version 1 receivers ask for 51065 and 65.
            if (IPv6V2_ReceivePacket == null)
            {
                IPv6V2_ReceivePacket = OpenRecvSocket(51166, true, true);
            }
            if (IPv4V2_ReceivePacket == null)
            {
                UInt16 RecvPortNumber = (UInt16)((IPv6V2_ReceivePacket != null) ? (IPv6V2_ReceivePacket.RecvPortNumber + 1) : 51166);
                IPv4V2_ReceivePacket = OpenRecvSocket(RecvPortNumber, false, true);
            }
            if (IPv4V1_New_ReceivePacket == null)
            {
                IPv4V1_New_ReceivePacket = OpenRecvSocket(51065, false, false);
            }
            if (IPv4V1_Old_ReceivePacket == null)
            {
                IPv4V1_Old_ReceivePacket = OpenRecvSocket(65, false, false);
            }
        }
        /// <summary>
        /// Creates a receiver for one IP version and protocol version and opens it on the given
        /// port. A failed open is only logged and the receiver is still returned, so its polling
        /// loop runs anyway.
        /// </summary>
        private ReceivePacket OpenRecvSocket(ushort RecvPortNumber, bool IPv6Support, bool ProtocolVer2)
        {
            App.Log.Debug("START", GetType().Name, MethodBase.GetCurrentMethod().Name);

            App.Log.Debug("RecvPortNumber="
                + RecvPortNumber + ", IPv6Support=" + IPv6Support + ", ProtocolVer2=" + ProtocolVer2
                , GetType().Name, MethodBase.GetCurrentMethod().Name);

            ReceivePacket ReceivePacket = new ReceivePacket
            {
                IPv6Support = IPv6Support,
                ProtocolVer2 = ProtocolVer2,
            };

            if (!ReceivePacket.OpenSocket(RecvPortNumber))
            {
                App.Log.Error(" Shared.ReceivePacket.OpenSocket Failed", GetType().Name, MethodBase.GetCurrentMethod().Name);
            }

            App.Log.Debug("END", GetType().Name, MethodBase.GetCurrentMethod().Name);

            return ReceivePacket;
        }
        /// <summary>
        /// 全ソケットのクローズ
        /// </summary>
        public void AllCloseRecvSocket()
        {
            // Closes each open receiver and sets it to null so the next AllOpenRecvSocket opens a
            // new one. Receivers that are already null are skipped, so a second call does nothing.
            if (IPv6V2_ReceivePacket != null)
            {
                IPv6V2_ReceivePacket.CloseSocket();
                IPv6V2_ReceivePacket = null;
            }
            if (IPv4V2_ReceivePacket != null)
            {
                IPv4V2_ReceivePacket.CloseSocket();
                IPv4V2_ReceivePacket = null;
            }
            if (IPv4V1_New_ReceivePacket != null)
            {
                IPv4V1_New_ReceivePacket.CloseSocket();
                IPv4V1_New_ReceivePacket = null;
            }
            if (IPv4V1_Old_ReceivePacket != null)
            {
                IPv4V1_Old_ReceivePacket.CloseSocket();
                IPv4V1_Old_ReceivePacket = null;
            }
        }

        /// <summary>
        /// Per-interface record for one search. It holds the random transaction id put into that
        /// interface's discovery packets, plus the IPv4 and link-local IPv6 addresses stored with
        /// every device found through it.
        /// </summary>
        public struct NICInfoParameter
        {
            public uint apfp_xid;
            public string IPv4Address;
            public string IPv6Address;
        }
    }
}

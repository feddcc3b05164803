/*
 * Shows the details of one discovered device and offers actions on it. The constructor copies
 * fields from the FindDeviceInfo into a ViewModel, turning numeric flags into localized text with
 * the Convert* methods, and sets it as the page's DataContext. The click handlers read the stored
 * SelectedDevice. They start Remote Desktop or a browser, run a password check and then navigate
 * to the IP settings page, open help or the version page, toggle the PC information window, or go
 * back. Handlers log START and END, and all but the PC information toggle catch and log exceptions
 * instead of letting them escape.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Runtime.CompilerServices;
using MagicalFinder.Shared;

namespace MagicalFinder.WPF
{
    /// <summary>
    /// DeviceInformationPage.xaml の相互作用ロジック
    /// </summary>
    public partial class DeviceInformationPage : Page
    {
        /// <summary>
        /// Base for bindable objects: OnPropertyChanged raises PropertyChanged so WPF bindings
        /// re-read a property. With CallerMemberName the name defaults to the calling member, but
        /// the setters below pass it explicitly.
        /// </summary>
        public class ViewModelBase : INotifyPropertyChanged
        {
            #region INotifyPropertyChanged

            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([CallerMemberName]string propertyName = "")
            {
                // The event is null until a binding subscribes, so property changes made before
                // then raise nothing.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            #endregion
        }
        /// <summary>
        /// Flat bag of display values for the page, one backing field per property. Every setter
        /// raises PropertyChanged, even when the new value equals the old one. The bool *Visible
        /// properties are computed once, in the constructor, from device flags.
        /// </summary>
        public class ViewModel : ViewModelBase
        {
            private string _ButtonString;
            public string ButtonString
            {
                get { return _ButtonString; }
                set { _ButtonString = value; OnPropertyChanged("ButtonString"); }
            }
            private ImageSource _DeviceIcon;
            public ImageSource DeviceIcon
            {
                get { return _DeviceIcon; }
                set { _DeviceIcon = value; OnPropertyChanged("DeviceIcon"); }
            }
            private string _DeviceProductName;
            public string DeviceProductName
            {
                get { return _DeviceProductName; }
                set { _DeviceProductName = value; OnPropertyChanged("DeviceProductName"); }
            }
            private string _DeviceName;
            public string DeviceName
            {
                get { return _DeviceName; }
                set { _DeviceName = value; OnPropertyChanged("DeviceName"); }
            }
            private string _DeviceWorkGroup;
            public string DeviceWorkGroup
            {
                get { return _DeviceWorkGroup; }
                set { _DeviceWorkGroup = value; OnPropertyChanged("DeviceWorkGroup"); }
            }
            private bool _IPv4Visible;
            public bool IPv4Visible
            {
                get { return _IPv4Visible; }
                set { _IPv4Visible = value; OnPropertyChanged("IPv4Visible"); }
            }
            private string _IPv4DHCP;
            public string IPv4DHCP
            {
                get { return _IPv4DHCP; }
                set { _IPv4DHCP = value; OnPropertyChanged("IPv4DHCP"); }
            }
            private string _IPv4Address;
            public string IPv4Address
            {
                get { return _IPv4Address; }
                set { _IPv4Address = value; OnPropertyChanged("IPv4Address"); }
            }
            private string _IPv4SubnetMask;
            public string IPv4SubnetMask
            {
                get { return _IPv4SubnetMask; }
                set { _IPv4SubnetMask = value; OnPropertyChanged("IPv4SubnetMask"); }
            }
            private string _IPv4DefaultGateway;
            public string IPv4DefaultGateway
            {
                get { return _IPv4DefaultGateway; }
                set { _IPv4DefaultGateway = value; OnPropertyChanged("IPv4DefaultGateway"); }
            }
            private bool _IPv4DNSVisible;
            public bool IPv4DNSVisible
            {
                get { return _IPv4DNSVisible; }
                set { _IPv4DNSVisible = value; OnPropertyChanged("IPv4DNSVisible"); }
            }
            private string _IPv4DNSDHCP;
            public string IPv4DNSDHCP
            {
                get { return _IPv4DNSDHCP; }
                set { _IPv4DNSDHCP = value; OnPropertyChanged("IPv4DNSDHCP"); }
            }
            private string _IPv4PrimaryDNSServerAddress;
            public string IPv4PrimaryDNSServerAddress
            {
                get { return _IPv4PrimaryDNSServerAddress; }
                set { _IPv4PrimaryDNSServerAddress = value; OnPropertyChanged("IPv4PrimaryDNSServerAddress"); }
            }
            private string _IPv4SecondaryDNSServerAddress;
            public string IPv4SecondaryDNSServerAddress
            {
                get { return _IPv4SecondaryDNSServerAddress; }
                set { _IPv4SecondaryDNSServerAddress = value; OnPropertyChanged("IPv4SecondaryDNSServerAddress"); }
            }
            private bool _IPv6Visible;
            public bool IPv6Visible
            {
                get { return _IPv6Visible; }
                set { _IPv6Visible = value; OnPropertyChanged("IPv6Visible"); }
            }
            private string _IPv6DHCP;
            public string IPv6DHCP
            {
                get { return _IPv6DHCP; }
                set { _IPv6DHCP = value; OnPropertyChanged("IPv6DHCP"); }
            }
            private string _IPv6LinkLocalAddress;
            public string IPv6LinkLocalAddress
            {
                get { return _IPv6LinkLocalAddress; }
                set { _IPv6LinkLocalAddress = value; OnPropertyChanged("IPv6LinkLocalAddress"); }
            }
            private string _IPv6GlobalAddress;
            public string IPv6GlobalAddress
            {
                get { return _IPv6GlobalAddress; }
                set { _IPv6GlobalAddress = value; OnPropertyChanged("IPv6GlobalAddress"); }
            }
            private string _IPv6GatewayAddress;
            public string IPv6GatewayAddress
            {
                get { return _IPv6GatewayAddress; }
                set { _IPv6GatewayAddress = value; OnPropertyChanged("IPv6GatewayAddress"); }
            }
            private bool _IPv6DNSVisible;
            public bool IPv6DNSVisible
            {
                get { return _IPv6DNSVisible; }
                set { _IPv6DNSVisible = value; OnPropertyChanged("IPv6DNSVisible"); }
            }
            private string _IPv6DNSDHCP;
            public string IPv6DNSDHCP
            {
                get { return _IPv6DNSDHCP; }
                set { _IPv6DNSDHCP = value; OnPropertyChanged("IPv6DNSDHCP"); }
            }
            private string _IPv6PrimaryDNSServerAddress;
            public string IPv6PrimaryDNSServerAddress
            {
                get { return _IPv6PrimaryDNSServerAddress; }
                set { _IPv6PrimaryDNSServerAddress = value; OnPropertyChanged("IPv6PrimaryDNSServerAddress"); }
            }
            private string _IPv6SecondaryDNSServerAddress;
            public string IPv6SecondaryDNSServerAddress
            {
                get { return _IPv6SecondaryDNSServerAddress; }
                set { _IPv6SecondaryDNSServerAddress = value; OnPropertyChanged("IPv6SecondaryDNSServerAddress"); }
            }
            private string _DeviceMACAddress;
            public string DeviceMACAddress
            {
                get { return _DeviceMACAddress; }
                set { _DeviceMACAddress = value; OnPropertyChanged("DeviceMACAddress"); }
            }

        }

        /// <summary>
        /// Created once in the constructor. IPSettingButton_Click later reads DeviceName from it
        /// for the password dialog.
        /// </summary>
        private ViewModel m_ViewData { get; set; }

        /// <summary>
        /// Assigned as the last step of the constructor's try block. If anything before it throws,
        /// it stays null, and the handlers that read it fail inside their own try blocks and only
        /// log the error.
        /// </summary>
        private FindDeviceInfo SelectedDevice;

        public DeviceInformationPage(FindDeviceInfo SelectedDevice)
        {
            App.Log.Info("Task START", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                // Loads the XAML. If it throws, the catch below logs the error and the page is
                // left with no DataContext.
                InitializeComponent();

                // デバイスアイコン情報
                BitmapImage Icon = new BitmapImage();
                // The UriSource must be set between BeginInit and EndInit. The relative URI comes
                // from the device's icon file path.
                Icon.BeginInit();
                Icon.UriSource = new Uri(SelectedDevice.APFP_DeviceIconFile, UriKind.Relative);
                Icon.EndInit();

                APFPUtility APFPUtil = new APFPUtility();

                // The button label uses the same IsWSSOperationCode test as
                // WebSettingButton_Click, so the text matches the action the button takes.
                // IPv4DNSVisible needs the DNS-on flag and a non-zero config. IPv6Visible needs
                // both apfp_ipv6_on and APFP_IPv6Visible. IPv6DHCP switches to the short wording
                // when GetAutoIPv6Only holds for the operation code. IPv6DNSDHCP also receives the
                // IPv6 set flag, so a zero set flag forces the no-setting text.
                m_ViewData = new ViewModel
                {
                    ButtonString = APFPUtil.IsWSSOperationCode(SelectedDevice.apfp_op) ? Properties.Resources.RemoteDesktopBtnText : Properties.Resources.WebSettingBtnText,
                    DeviceIcon = Icon,
                    DeviceProductName = SelectedDevice.apfp_product_name,
                    DeviceName = SelectedDevice.APFP_DeviceName,
                    DeviceWorkGroup = SelectedDevice.APFP_DeviceWorkGroup,

                    IPv4Visible = SelectedDevice.APFP_IPv4Visible,
                    IPv4DHCP = ConvertFlagsString(SelectedDevice.apfp_flags),
                    IPv4Address = SelectedDevice.apfp_dev_addr,
                    IPv4SubnetMask = SelectedDevice.apfp_dev_mask,
                    IPv4DefaultGateway = SelectedDevice.apfp_dev_gw,

                    IPv4DNSVisible = ((SelectedDevice.apfp_ipv4_dns_on) && (SelectedDevice.apfp_ipv4_dns_cfg != 0)) ? true : false,
                    IPv4DNSDHCP = ConvertIPv4DNSSetFlagString(SelectedDevice.apfp_ipv4_dns_set_flag),
                    IPv4PrimaryDNSServerAddress = SelectedDevice.apfp_ipv4_dns_primary_dns_addr,
                    IPv4SecondaryDNSServerAddress = SelectedDevice.apfp_ipv4_dns_secondary_dns_addr,

                    IPv6Visible = ((SelectedDevice.apfp_ipv6_on) && SelectedDevice.APFP_IPv6Visible) ? true : false,
                    IPv6DHCP = ConvertIPv6SetFlagString(SelectedDevice.apfp_ipv6_set_flag, APFPUtil.GetAutoIPv6Only(SelectedDevice.apfp_op)),
                    IPv6LinkLocalAddress = SelectedDevice.apfp_ipv6_link_local_addr,
                    IPv6GlobalAddress = SelectedDevice.apfp_ipv6_global_addr,
                    IPv6GatewayAddress = SelectedDevice.apfp_ipv6_gateway_addr,

                    IPv6DNSVisible = ((SelectedDevice.apfp_ipv6_dns_on) && (SelectedDevice.apfp_ipv6_dns_cfg != 0)) ? true : false,
                    IPv6DNSDHCP = ConvertIPv6DNSSetFlagString(SelectedDevice.apfp_ipv6_dns_set_flag, SelectedDevice.apfp_ipv6_set_flag),
                    IPv6PrimaryDNSServerAddress = SelectedDevice.apfp_ipv6_dns_primary_dns_addr,
                    IPv6SecondaryDNSServerAddress = SelectedDevice.apfp_ipv6_dns_secondary_dns_addr,

                    DeviceMACAddress = SelectedDevice.apfp_mac
                };

                // The DataContext is attached after the object initializer finishes. The
                // PropertyChanged events raised during initialization have no subscribers, and the
                // binding reads the final values when it attaches.
                this.DataContext = m_ViewData;
                this.SelectedDevice = SelectedDevice;
            }
            catch (Exception ex)
            {
                // Any failure is only logged. The page is still constructed, possibly without data
                // or SelectedDevice.
                App.Log.Error(ex.ToString(), this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }

            App.Log.Info("END", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// ブラウザボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebSettingButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                APFPUtility APFPUtil = new APFPUtility();

                // For WSS operation codes this starts Remote Desktop. IPv4 wins whenever
                // APFP_IPv4Visible is set. Otherwise the IPv6 link-local address is used, with the
                // prefix length cut off at '/' (for example "fe80::1/64" becomes "fe80::1"). If
                // neither condition holds, nothing is launched.
                if (APFPUtil.IsWSSOperationCode(SelectedDevice.apfp_op))
                {
                    // IPv4の時
                    if (SelectedDevice.APFP_IPv4Visible)
                    {
                        // リモートデスクトップの起動
                        Process.Start("mstsc.exe", String.Format("/v:{0}", SelectedDevice.apfp_dev_addr));
                    }
                    else if ((SelectedDevice.apfp_ipv6_on) && SelectedDevice.APFP_IPv6Visible)
                    {
                        // リモートデスクトップの起動
                        Process.Start("mstsc.exe", String.Format("/v:{0}", SelectedDevice.apfp_ipv6_link_local_addr.Split('/')[0]));
                    }
                }
                else
                {
                    // Starts as true, so when no local subnet mask can be found the check is
                    // skipped and the browser opens anyway.
                    bool SameSubnet = true;
                    // The mask is looked up from SelectedDevice.IPv4Address, not from
                    // apfp_dev_addr. That same address is then compared with apfp_dev_addr under
                    // the mask.
                    string SubnetMask = PlatformUniqueUtility.GetTerminalSubnetMask(SelectedDevice.IPv4Address);
                    if (!String.IsNullOrEmpty(SubnetMask))
                    {
                        CommonUtility Util = new CommonUtility();
                        SameSubnet = Util.CheckDeviceIPv4Address(SelectedDevice.IPv4Address, SubnetMask, SelectedDevice.apfp_dev_addr);
                    }

                    if (SameSubnet)
                    {
                        // ブラウザの起動
                        Process.Start(String.Format("http://{0}:{1}", SelectedDevice.apfp_dev_addr, SelectedDevice.apfp_httppt));
                    }
                    else
                    {
                        // Shown when the device is outside the PC's subnet, and no browser is
                        // started.
                        MessageBox.Show(Properties.Resources.DeviceIPv4AddressDifferentTerminalSubnetMaskMessage, Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }

            App.Log.Info("END", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// IP設定ボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IPSettingButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                APFPUtility APFPUtil = new APFPUtility();

                // Devices not in workgroup mode cannot be configured here. The warning names the
                // device and differs for WSS operation codes. This early return skips the END log
                // at the bottom.
                if (SelectedDevice.APFP_WorkGroup == false)
                {
                    MessageBox.Show(String.Format((APFPUtil.IsWSSOperationCode(SelectedDevice.apfp_op)) ? Properties.Resources.DomainModeWSSNotIPSettingMessage : Properties.Resources.DomainModeNotIPSettingMessage, SelectedDevice.APFP_DeviceName), Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The dialog is owned by, and centered on, the window that hosts this page.
                PasswordWindow PasswordDialog = new PasswordWindow(m_ViewData.DeviceName);
                PasswordDialog.Owner = Window.GetWindow(this);
                PasswordDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // ShowDialog returns false or null when the user cancels or closes the dialog. The
                // END log is written here because the return skips the one at the bottom.
                if (PasswordDialog.ShowDialog() != true)
                {
                    App.Log.Info("END", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
                    return;
                }

                // Created outside the lambda so the lambda can write into it. It is read only
                // after progressWindow.ShowDialog returns.
                var passwordCheckResult = new CommunicationHelper.PasswordCheckResult();
                var progressWindow = new ProgressWindow(Properties.Resources.AuthenticatingMessage, () =>
                {
                    App.Log.Info("Task START", this.GetType().Name, "IPSettingButton_Click");
                    try
                    {
                        // Decides from the operation code and APFP_BASE64 whether the password is
                        // sent encoded.
                        bool IsEncodeAuthentication = APFPUtil.CheckEncodeAuthentication(SelectedDevice.apfp_op, SelectedDevice.APFP_BASE64);
                        var task = CommunicationHelper.PasswordCheck(SelectedDevice, PasswordDialog.PasswordText, IsEncodeAuthentication);
                        // Blocks the thread running the lambda until the check completes. A
                        // failure surfaces as an AggregateException, is caught below, and leaves
                        // passwordCheckResult with its initial values.
                        task.Wait();
                        var result = task.Result;
                        // Copies the fields rather than replacing the object, because the outer
                        // code holds the reference that was created before the lambda.
                        passwordCheckResult.AuthStatus = result.AuthStatus;
                        passwordCheckResult.Password = result.Password;
                    }
                    catch (Exception ex)
                    {
                        App.Log.Error(ex.ToString(), this.GetType().Name, "IPSettingButton_Click");
                    }
                    App.Log.Info("Task END", this.GetType().Name, "IPSettingButton_Click");
                });
                progressWindow.Owner = Window.GetWindow(this);
                progressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Modal: execution waits here until the progress window closes.
                progressWindow.ShowDialog();

                // The authenticated path hands the password returned by the check, not the typed
                // text, to the next page.
                if (APFPUtil.IsSuccessAuthStatus(passwordCheckResult.AuthStatus))
                {
                    // Records the device in application-wide state before navigating.
                    App.AuthenticatedDevice = SelectedDevice;
                    // 画面遷移
                    var NavigationPage = new IPSettingPage(SelectedDevice, passwordCheckResult.Password);
                    NavigationService.Navigate(NavigationPage);
                }
                else
                {
                    // Waits 200 ms on a thread-pool thread, then marshals the error message box
                    // back to the UI thread through the Dispatcher. The handler does not wait for
                    // this, so its END log is written before the message appears.
                    Task.Run(async () =>
                    {
                        await Task.Delay(200);
                        await Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(PlatformUniqueUtility.ConvertAuthStatusString(passwordCheckResult.AuthStatus), Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error)));
                    });
                }
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }

            App.Log.Info("END", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// マニュアルボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ManualButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                // Opening the help file is left to the platform utility; any exception it throws
                // is logged.
                PlatformUniqueUtility.ShowHelpFile();
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }

            App.Log.Info("END", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// バージョンボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VersionButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                // 画面遷移
                var NavigationPage = new VersionPage();
                // Navigating with NavigationService keeps this page in the back history.
                NavigationService.Navigate(NavigationPage);
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }

            App.Log.Info("END", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// このパソコンの情報ボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TerminalInfoButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            // 画面が起動していないか確認する
            var IPWindow = Application.Current.Windows.OfType<IPInformationWindow>().FirstOrDefault();
            // Acts as a toggle. If an IPInformationWindow is already open among the application's
            // windows it is closed, otherwise a new one is opened. This handler has no try block,
            // so exceptions propagate to the caller.
            if (IPWindow == null)
            {
                // このパソコンの情報ポップアップ画面を起動
                IPWindow = new IPInformationWindow();
                var MainWin = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                if (MainWin != null)
                {
                    // Places the new window flush against the main window's right edge and top.
                    // For example, a main window at Left 100 with Width 800 gives Left 900.
                    // Without a MainWindow, the XAML's default startup location applies.
                    IPWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                    IPWindow.Top = MainWin.Top;
                    IPWindow.Left = MainWin.Left + MainWin.Width;
                }
                // Show is modeless, so the main window stays usable while the information window
                // is open.
                IPWindow.Show();
            }
            else
            {
                // このパソコンの情報ポップアップ画面を閉じる
                IPWindow.Close();
            }

            App.Log.Info("END", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// 戻るボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                // GoBack throws InvalidOperationException when there is no back entry; that is
                // caught and logged.
                NavigationService.GoBack();
                // After going back, the most recent entry is removed from the back history.
                NavigationService.RemoveBackEntry();
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            }

            App.Log.Info("END", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// DHCPを文字列に変換
        /// </summary>
        /// <param name="apfp_flags">変換する値</param>
        /// <returns>文字列</returns>
        public string ConvertFlagsString(UInt16 apfp_flags)
        {
            // Unlisted values return this empty string. 0 means DHCP on, 1 DHCP off, 2 DHCP
            // disabled.
            string FlagsString = "";

            switch (apfp_flags)
            {
                case 0:
                    FlagsString = Properties.Resources.DHCPONText;
                    break;
                case 1:
                    FlagsString = Properties.Resources.DHCPOFFText;
                    break;
                case 2:
                    FlagsString = Properties.Resources.DHCPDisableText;
                    break;
            }

            return FlagsString;
        }

        /// <summary>
        /// IPv6SetFlag文字列に変換
        /// </summary>
        /// <param name="apfp_ipv6_set_flag">変換する値</param>
        /// <param name="AutoIPv6Only">Auto-IPv6Onlyかどうか</param>
        /// <returns>文字列</returns>
        public string ConvertIPv6SetFlagString(Byte apfp_ipv6_set_flag, bool AutoIPv6Only)
        {
            // Any value outside 0–4 and 255 yields this empty string in both modes.
            string IPv6SetFlagString = "";

            // Auto-IPv6Onlyの場合は簡易表示
            if (AutoIPv6Only)
            {
                // In Auto-IPv6Only mode, values 2, 3 and 4 all collapse to the automatic-IP text.
                // For example, 3 shows the auto text here but the DHCPv6-on text in the full
                // mapping.
                switch (apfp_ipv6_set_flag)
                {
                    case 0:
                        IPv6SetFlagString = Properties.Resources.DHCPv6NoSettingText;
                        break;
                    case 1:
                        IPv6SetFlagString = Properties.Resources.DHCPv6StaticText;
                        break;
                    case 2:
                    case 3:
                    case 4:
                        IPv6SetFlagString = Properties.Resources.DHCPv6AutoIPText;
                        break;
                    case 255:
                        IPv6SetFlagString = Properties.Resources.DHCPv6DisableText;
                        break;
                }
            }
            else
            {
                // Full mapping: 2 stateless auto, 3 DHCPv6 on, 4 auto IP, 255 disabled.
                switch (apfp_ipv6_set_flag)
                {
                    case 0:
                        IPv6SetFlagString = Properties.Resources.DHCPv6NoSettingText;
                        break;
                    case 1:
                        IPv6SetFlagString = Properties.Resources.DHCPv6StaticText;
                        break;
                    case 2:
                        IPv6SetFlagString = Properties.Resources.DHCPv6StatelessAutoIPText;
                        break;
                    case 3:
                        IPv6SetFlagString = Properties.Resources.DHCPv6ONText;
                        break;
                    case 4:
                        IPv6SetFlagString = Properties.Resources.DHCPv6AutoIPText;
                        break;
                    case 255:
                        IPv6SetFlagString = Properties.Resources.DHCPv6DisableText;
                        break;
                }
            }

            return IPv6SetFlagString;
        }

        /// <summary>
        /// Maps the IPv4 DNS mode: 0 no setting, 1 DHCP, 2 fixed. Other values give an empty
        /// string.
        /// </summary>
        public string ConvertIPv4DNSSetFlagString(Byte apfp_ipv4_dns_set_flag)
        {
            string IPv4DNSFlagString = "";

            switch (apfp_ipv4_dns_set_flag)
            {
                case 0:     // NO SETTING
                    IPv4DNSFlagString = Properties.Resources.DNSNoSettingText;
                    break;
                case 1:     // DHCP 
                    IPv4DNSFlagString = Properties.Resources.DNSDHCPText;
                    break;
                case 2:     // FIXED
                    IPv4DNSFlagString = Properties.Resources.DNSFixedSettingText;
                    break;
            }

            return IPv4DNSFlagString;
        }

        /// <summary>
        /// The IPv6 DNS codes differ from IPv4: here 1 is fixed and 2 is DHCP. Values other than 0,
        /// 1 and 2 give an empty string.
        /// </summary>
        public string ConvertIPv6DNSSetFlagString(Byte apfp_ipv6_dns_set_flag, Byte apfp_ipv6_set_flag)
        {
            string IPv6DNSFlagString = "";

            // When the IPv6 address setting is 0, the DNS flag is ignored. For example, dns flag 2
            // with set flag 0 returns the no-setting text, not DHCP.
            if (apfp_ipv6_set_flag == 0) return Properties.Resources.DNSNoSettingText;

            switch (apfp_ipv6_dns_set_flag)
            {
                case 0:     // NO SETTING
                    IPv6DNSFlagString = Properties.Resources.DNSNoSettingText;
                    break;
                case 1:     // FIXED
                    IPv6DNSFlagString = Properties.Resources.DNSFixedSettingText;
                    break;
                case 2:     // DHCP 
                    IPv6DNSFlagString = Properties.Resources.DNSDHCPText;
                    break;
            }

            return IPv6DNSFlagString;
        }
    }
}

/*
 * Shows one discovered device's network details on a WPF page and offers actions on it. The
 * constructor copies the device's fields into a ViewModel, turning flag bytes into display text
 * through the Convert helpers. It sets that model as DataContext for the XAML bindings and keeps
 * the device in SelectedDevice for the button handlers. The web-setting button starts Remote
 * Desktop or a browser, the IP-setting button checks a password inside a progress window before
 * moving to IPSettingPage, and the other buttons navigate, open help or toggle a side window. Each
 * handler logs START and END, and all but TerminalInfoButton_Click catch and log exceptions.
 */
using MagicalFinder.Shared;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace MagicalFinder.WPF
{
    /// <summary>
    /// DeviceInformationPage.xaml の相互作用ロジック
    /// </summary>
    public partial class DeviceInformationPage : Page
    {
        /// <summary>
        /// Base for the page's binding model: each property setter calls OnPropertyChanged so that
        /// WPF bindings reread the value.
        /// </summary>
        public class ViewModelBase : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Raises PropertyChanged with the given name when at least one handler is attached,
            /// and does nothing when there are no subscribers. The CallerMemberName default would
            /// fill in the caller's name, but the setters below pass their names as strings, so a
            /// renamed property needs its string changed too or its binding stops refreshing.
            /// </summary>
            public void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// Holds the strings, flags and icon that the page's XAML binds to; the constructor fills
        /// it once from the selected device. Every setter raises a change notification even when
        /// the new value equals the old one.
        /// </summary>
        public class ViewModel : ViewModelBase
        {
            private string _ButtonString;
            /// <summary>
            /// Caption of the web-setting button, chosen by the same IsWSSOperationCode test that
            /// WebSettingButton_Click uses to pick between Remote Desktop and a browser.
            /// </summary>
            public string ButtonString
            {
                get { return _ButtonString; }
                set { _ButtonString = value;OnPropertyChanged("ButtonString"); }
            }

            private System.Windows.Media.ImageSource _DeviceIcon;
            public System.Windows.Media.ImageSource DeviceIcon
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



            /// <summary>
            /// Gates the IPv4 section; copied directly from the device's APFP_IPv4Visible.
            /// </summary>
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

            /// <summary>
            /// True only when the device reports IPv4 DNS as on and its DNS configuration byte is
            /// nonzero.
            /// </summary>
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


            /// <summary>
            /// True only when IPv6 is on and the device's own IPv6 visibility flag is also set.
            /// </summary>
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

            /// <summary>
            /// Same rule as IPv4DNSVisible, applied to the IPv6 DNS fields.
            /// </summary>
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
        /// Device the page was built for. It is assigned at the end of the constructor's try block,
        /// so it stays null if anything before that throws; the handlers then fail on first use and
        /// log the exception.
        /// </summary>
        private FindDeviceInfo SelectedDevice = null;

        /// <summary>
        /// Binding model; IPSettingButton_Click also reads its DeviceName for the password dialog.
        /// </summary>
        private ViewModel m_ViewData { get; set; }

        /// <summary>
        /// Builds the view model from SelectedDevice and makes it the DataContext. Any exception,
        /// for example a null device or a bad icon path, is logged and swallowed, and the page is
        /// still shown without data.
        /// </summary>
        public DeviceInformationPage(FindDeviceInfo SelectedDevice)
        {
            App.Log.Info("Task START", this.GetType().Name, ".ctor");
            try
            {
                this.InitializeComponent();

                //デバイスアイコン
                BitmapImage tempBitmap = new BitmapImage();
                // BitmapImage only accepts property changes between BeginInit and EndInit. The
                // icon file path is read as a relative URI.
                tempBitmap.BeginInit();
                tempBitmap.UriSource = new Uri(SelectedDevice.APFP_DeviceIconFile, UriKind.Relative);
                tempBitmap.EndInit();

                APFPUtility APFP = new APFPUtility();
                // Flag fields become display text here. For example, apfp_flags 1 gives the
                // DHCP-off text. An IPv6 set flag of 3 gives the DHCPv6-on text, unless
                // GetAutoIPv6Only returns true for the operation code, in which case it gives the
                // auto-IP text.
                m_ViewData = new ViewModel
                {
                    ButtonString = (APFP.IsWSSOperationCode(SelectedDevice.apfp_op) ? Properties.Resources.RemoteDesktopBtnText : Properties.Resources.WebSettingBtnText),
                    //デバイスアイコンのビットマップイメージ
                    DeviceIcon = tempBitmap,
                    DeviceProductName = SelectedDevice.apfp_product_name,
                    DeviceName = SelectedDevice.APFP_DeviceName,
                    DeviceWorkGroup = SelectedDevice.APFP_DeviceWorkGroup,
                    IPv4Visible = SelectedDevice.APFP_IPv4Visible,
                    IPv4DHCP = ConvertFlagsString(SelectedDevice.apfp_flags),
                    IPv4Address = SelectedDevice.apfp_dev_addr,
                    IPv4SubnetMask = SelectedDevice.apfp_dev_mask,
                    IPv4DefaultGateway = SelectedDevice.apfp_dev_gw,
                    IPv4DNSVisible = ((SelectedDevice.apfp_ipv4_dns_on == true) && (SelectedDevice.apfp_ipv4_dns_cfg != (byte)0)),
                    IPv4DNSDHCP = ConvertIPv4DNSSetFlagString(SelectedDevice.apfp_ipv4_dns_set_flag),
                    IPv4PrimaryDNSServerAddress = SelectedDevice.apfp_ipv4_dns_primary_dns_addr,
                    IPv4SecondaryDNSServerAddress = SelectedDevice.apfp_ipv4_dns_secondary_dns_addr,
                    IPv6Visible = ((SelectedDevice.apfp_ipv6_on == true) && (SelectedDevice.APFP_IPv6Visible == true)),
                    IPv6DHCP = ConvertIPv6SetFlagString(SelectedDevice.apfp_ipv6_set_flag, APFP.GetAutoIPv6Only(SelectedDevice.apfp_op)),
                    IPv6LinkLocalAddress = SelectedDevice.apfp_ipv6_link_local_addr,
                    IPv6GlobalAddress = SelectedDevice.apfp_ipv6_global_addr,
                    IPv6GatewayAddress = SelectedDevice.apfp_ipv6_gateway_addr,
                    IPv6DNSVisible = ((SelectedDevice.apfp_ipv6_dns_on == true) && (SelectedDevice.apfp_ipv6_dns_cfg != (byte)0)),
                    IPv6DNSDHCP = ConvertIPv6DNSSetFlagString(SelectedDevice.apfp_ipv6_dns_set_flag, SelectedDevice.apfp_ipv6_set_flag),
                    IPv6PrimaryDNSServerAddress = SelectedDevice.apfp_ipv6_dns_primary_dns_addr,
                    IPv6SecondaryDNSServerAddress = SelectedDevice.apfp_ipv6_dns_secondary_dns_addr,

                    DeviceMACAddress = SelectedDevice.apfp_mac,
                };
                // DataContext is assigned only after the model is fully built, so the bindings see
                // all values at once.
                this.DataContext = m_ViewData;
                this.SelectedDevice = SelectedDevice;
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), this.GetType().Name, ".ctor");
            }
            App.Log.Info("END", this.GetType().Name, ".ctor");
        }

        /// <summary>
        /// Opens the device's management tool. For operation codes that IsWSSOperationCode accepts,
        /// it starts Remote Desktop, preferring the IPv4 address and falling back to the IPv6
        /// link-local one. For other codes it opens a browser at the device's HTTP port after
        /// checking that the device is reachable on the terminal's subnet.
        /// </summary>
        private void WebSettingButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, "WebSettingButton_Click");

            try
            {
                APFPUtility APFPUtil = new APFPUtility();

                // This is the same test that chose ButtonString in the constructor, so the caption
                // matches the action taken.
                if (APFPUtil.IsWSSOperationCode(SelectedDevice.apfp_op))
                {
                    //リモートデスクトップ
                    if (SelectedDevice.APFP_IPv4Visible)
                    {
                        if (IsValidIPAddress(SelectedDevice.apfp_dev_addr))
                        {
                            Process.Start("mstsc.exe", string.Format("/v:{0}", SelectedDevice.apfp_dev_addr));
                        }
                    }
                    else if((SelectedDevice.apfp_ipv6_on == true) && (SelectedDevice.APFP_IPv6Visible))
                    {
                        // Strips any prefix length, so "fe80::1/64" becomes "fe80::1"; an address
                        // without '/' is used whole. A null address throws here, and the outer
                        // catch logs it.
                        string linkLocalAddress = SelectedDevice.apfp_ipv6_link_local_addr.Split('/')[0];
                        if (IsValidIPAddress(linkLocalAddress))
                        {
                            Process.Start("mstsc.exe", string.Format("/v:{0}", linkLocalAddress));
                        }
                    }
                }
                else
                {
                    //リモートデバイスのIPアドレスが同一サブネットにあるか判断
                    bool IsLocalNetwork = true;
                    // The mask lookup is keyed on SelectedDevice.IPv4Address, while the address
                    // tested against that mask below is apfp_dev_addr.
                    string TerminalSubnetMask = PlatformUniqueUtility.GetTerminalSubnetMask(SelectedDevice.IPv4Address);
                    // A null or empty mask skips the comparison entirely.
                    if (!string.IsNullOrEmpty(TerminalSubnetMask))
                    {
                        CommonUtility commonUtil = new CommonUtility();
                        // Only a false result from this comparison leads to the no-route error
                        // message below.
                        IsLocalNetwork = commonUtil.CheckDeviceIPv4Address(SelectedDevice.IPv4Address, TerminalSubnetMask, SelectedDevice.apfp_dev_addr);
                    }
                    if (IsLocalNetwork)
                    {
                        //IE起動
                        if (!IsValidIPAddress(SelectedDevice.apfp_dev_addr))
                        {
                        }
                        else if (SelectedDevice.apfp_op == 22)
                        {
                            Process.Start("iexplore.exe", string.Format("http://{0}:{1}/?", SelectedDevice.apfp_dev_addr, SelectedDevice.apfp_httppt));
                        }
                        else
                        {
                            Process.Start("iexplore.exe", string.Format("http://{0}:{1}", SelectedDevice.apfp_dev_addr, SelectedDevice.apfp_httppt));
                        }
                    }
                    else
                    {
                        //リモートデバイスのサブネットにアクセスする経路がありません。
                        MessageBox.Show(Properties.Resources.DeviceIPv4AddressDifferentTerminalSubnetMaskMessage, Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), this.GetType().Name, "WebSettingButton_Click");
            }

            App.Log.Info("END", this.GetType().Name, "WebSettingButton_Click");
        }

        /// <summary>
        /// Accepts anything IPAddress.TryParse accepts, IPv4 or IPv6. Null or empty input returns
        /// false rather than throwing.
        /// </summary>
        private static bool IsValidIPAddress(string address)
        {
            IPAddress parsedAddress;
            return IPAddress.TryParse(address, out parsedAddress);
        }


        /// <summary>
        /// Lets the user change the device's IP settings. A device whose APFP_WorkGroup is false is
        /// refused with a warning. Otherwise a password is requested and checked inside a
        /// ProgressWindow, and on success the device and the checked password are handed to
        /// IPSettingPage.
        /// </summary>
        private void IPSettingButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, "IPSettingButton_Click");
            try
            {
                APFPUtility APFPUtil = new APFPUtility();

                // The refusal message is formatted with the device name, and its wording depends
                // on IsWSSOperationCode.
                if (SelectedDevice.APFP_WorkGroup == false)
                {
                    //ドメインモードのデバイスなので変更不可
                    string message = string.Format(APFPUtil.IsWSSOperationCode(SelectedDevice.apfp_op) ? Properties.Resources.DomainModeWSSNotIPSettingMessage : Properties.Resources.DomainModeNotIPSettingMessage, SelectedDevice.APFP_DeviceName);
                    MessageBox.Show(message, Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                //パスワードを問い合わせる
                PasswordWindow PasswordDialog = new PasswordWindow(m_ViewData.DeviceName)
                {
                    Owner = Window.GetWindow(this),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                };
                // ShowDialog returns a nullable bool, and both false and null end the handler
                // here. END is logged here because this return skips the log at the end of the
                // method.
                if (PasswordDialog.ShowDialog() != true)
                {
                    App.Log.Info("END", this.GetType().Name, "IPSettingButton_Click");
                    return;
                }

                //パスワードチェック
                CommunicationHelper.PasswordCheckResult passwordCheckResult = new CommunicationHelper.PasswordCheckResult();
                ProgressWindow prograssWindow = new ProgressWindow(Properties.Resources.AuthenticatingMessage, () =>
                {
                    App.Log.Info("Task START", this.GetType().Name, "IPSettingButton_Click");
                    try
                    {
                        //Base64か判定
                        bool IsEncodeAuthentication = APFPUtil.CheckEncodeAuthentication(SelectedDevice.apfp_op, SelectedDevice.APFP_BASE64);

                        Task<CommunicationHelper.PasswordCheckResult> task = CommunicationHelper.PasswordCheck(SelectedDevice, PasswordDialog.PasswordText, IsEncodeAuthentication);
                        // Blocks the thread the lambda runs on until the check finishes. A failure
                        // surfaces as an exception from Wait and is logged by the inner catch.
                        task.Wait();

                        var result = task.Result;
                        passwordCheckResult.AuthStatus = result.AuthStatus;
                        // The password from the result, not the text typed into the dialog, is
                        // what later goes to IPSettingPage.
                        passwordCheckResult.Password = result.Password;
                    }
                    catch (Exception ex)
                    {
                        App.Log.Error(ex.ToString(), this.GetType().Name, "IPSettingButton_Click");
                    }
                    App.Log.Info("Task END", this.GetType().Name, "IPSettingButton_Click");
                })
                {
                    Owner = Window.GetWindow(this),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                };
                // The result fields are read only after this modal call returns, so the lambda has
                // to be finished by then.
                prograssWindow.ShowDialog();


                //パスワードチェック結果
                if(APFPUtil.IsSuccessAuthStatus(passwordCheckResult.AuthStatus))
                {
                    //パスワードチェック成功
                    //認証済みデバイス情報
                    App.AuthenticatedDevice = this.SelectedDevice;
                    //IP詳細情報設定ページへ移動
                    IPSettingPage ipSettingPage = new IPSettingPage(SelectedDevice, passwordCheckResult.Password);
                    // Navigating forward keeps this page in the back stack, so going back from
                    // IPSettingPage returns here.
                    NavigationService.Navigate(ipSettingPage);
                }
                else
                {
                    //パスワードエラー
                    MessageBox.Show(PlatformUniqueUtility.ConvertAuthStatusString(passwordCheckResult.AuthStatus), Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), this.GetType().Name, "IPSettingButton_Click");
            }
            App.Log.Info("END", this.GetType().Name, "IPSettingButton_Click");
        }

        /// <summary>
        /// Opens help through PlatformUniqueUtility; any exception is logged and the page stays as
        /// it is.
        /// </summary>
        private void ManualButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, "ManualButton_Click");
            try
            { 
                 PlatformUniqueUtility.ShowHelpFile();
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), this.GetType().Name, "ManualButton_Click");
            }
            App.Log.Info("END", this.GetType().Name, "ManualButton_Click");
        }

        /// <summary>
        /// Navigates forward to VersionPage; a NavigationService that is null, because the page is
        /// not hosted by a navigator, throws, and the exception is logged.
        /// </summary>
        private void VersionButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, "VersionButton_Click");
            try
            {
                VersionPage versionPage = new VersionPage();
                NavigationService.Navigate(versionPage);
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), this.GetType().Name, "VersionButton_Click");
            }
            App.Log.Info("END", this.GetType().Name, "VersionButton_Click");
        }

        /// <summary>
        /// Toggles the terminal information window: it closes an existing IPInformationWindow, or
        /// creates and shows a new one. Unlike the other handlers, this one has no try/catch, so
        /// its exceptions are not logged here.
        /// </summary>
        private void TerminalInfoButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, "TerminalInfoButton_Click");
            //既に開いているか探す。
            IPInformationWindow win = Application.Current.Windows.OfType<IPInformationWindow>().FirstOrDefault();
            if (win == null)
            {
                win = new IPInformationWindow();

                MainWindow mainWin = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                if (mainWin != null)
                {
                    //メイン画面の端（右上）に表示する
                    win.WindowStartupLocation = WindowStartupLocation.Manual;
                    // Aligns the top edges and puts the new window's left edge at the main
                    // window's right edge, so it appears beside the main window. Without a main
                    // window, it opens at its default position.
                    win.Top = mainWin.Top;
                    win.Left = mainWin.Left + mainWin.Width;
                }
                win.Show();
            }
            else
            {
                win.Close();
            }

            App.Log.Info("END", this.GetType().Name, "TerminalInfoButton_Click");
        }

        /// <summary>
        /// Goes back a page, then drops a back-stack entry. Any exception from either call is
        /// logged.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, "BackButton_Click");
            try
            {
                //前の画面へ移動
                NavigationService.GoBack();
                //現在の画面をバックリストから削除する。
                NavigationService.RemoveBackEntry();
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), this.GetType().Name, "BackButton_Click");
            }
            App.Log.Info("END", this.GetType().Name, "BackButton_Click");
        }

        /// <summary>
        /// Maps the IPv4 address flag: 0 is DHCP on, 1 is DHCP off and 2 is DHCP disabled. Any
        /// other value returns an empty string, which shows as a blank field.
        /// </summary>
        public string ConvertFlagsString(ushort apfp_flags)
        {
            string RetStr = "";
            switch (apfp_flags)
            {
                case 0:
                    RetStr = Properties.Resources.DHCPONText;
                    break;
                case 1:
                    RetStr = Properties.Resources.DHCPOFFText;
                    break;
                case 2:
                    RetStr = Properties.Resources.DHCPDisableText;
                    break;
            }
            return RetStr;

        }


        /// <summary>
        /// In both branches, 0 means not set, 1 means static, 0xFF means disabled, and any other
        /// value returns an empty string.
        /// </summary>
        public string ConvertIPv6SetFlagString(byte apfp_ipv6_set_flag, bool AutoIPv6Only)
        {
            string RetStr = "";
            // When AutoIPv6Only is true, values 2, 3 and 4 all show the same auto-IP text.
            if (AutoIPv6Only)
            {
                switch (apfp_ipv6_set_flag)
                {
                    case 0:
                        RetStr = Properties.Resources.DHCPv6NoSettingText;
                        break;
                    case 1:
                        RetStr = Properties.Resources.DHCPv6StaticText;
                        break;
                    case 2:
                    case 3:
                    case 4:
                        RetStr = Properties.Resources.DHCPv6AutoIPText;
                        break;
                    case 0xFF:
                        RetStr = Properties.Resources.DHCPv6DisableText;
                        break;
                }
            }
            else
            {
                // Otherwise the values are told apart: 2 is stateless auto, 3 is DHCPv6 on and 4
                // is auto-IP, so 3 gives the DHCPv6-on text.
                switch (apfp_ipv6_set_flag)
                {
                    case 0:
                        RetStr = Properties.Resources.DHCPv6NoSettingText;
                        break;
                    case 1:
                        RetStr = Properties.Resources.DHCPv6StaticText;
                        break;
                    case 2:
                        RetStr = Properties.Resources.DHCPv6StatelessAutoIPText;
                        break;
                    case 3:
                        RetStr = Properties.Resources.DHCPv6ONText;
                        break;
                    case 4:
                        RetStr = Properties.Resources.DHCPv6AutoIPText;
                        break;
                    case 0xFF:
                        RetStr = Properties.Resources.DHCPv6DisableText;
                        break;
                }
            }
            return RetStr;
        }

        /// <summary>
        /// Maps the IPv4 DNS flag: 0 is not set, 1 is obtained by DHCP and 2 is fixed. Other values
        /// return an empty string.
        /// </summary>
        public string ConvertIPv4DNSSetFlagString(byte apfp_ipv4_dns_set_flag)
        {
            string RetStr = "";
            switch (apfp_ipv4_dns_set_flag)
            {
                case 0:
                    RetStr = Properties.Resources.DNSNoSettingText;
                    break;
                case 1:
                    RetStr = Properties.Resources.DNSDHCPText;
                    break;
                case 2:
                    RetStr = Properties.Resources.DNSFixedSettingText;
                    break;
            }
            return RetStr;
        }

        public string ConvertIPv6DNSSetFlagString(byte apfp_ipv6_dns_set_flag, byte apfp_ipv6_set_flag)
        {
            string RetStr = "";
            // When the IPv6 address set flag is 0, the DNS text is "not set" whatever the DNS flag
            // says.
            if (apfp_ipv6_set_flag == 0)
            {
                return Properties.Resources.DNSNoSettingText;
            }
            // This flag's codes differ from the IPv4 DNS flag: here 1 means fixed and 2 means
            // DHCP, so flag 2 gives the DHCP text. Values other than 0 to 2 return an empty
            // string.
            switch (apfp_ipv6_dns_set_flag)
            {
                case 0:
                    RetStr = Properties.Resources.DNSNoSettingText;
                    break;
                case 1:
                    RetStr = Properties.Resources.DNSFixedSettingText;
                    break;
                case 2:
                    RetStr = Properties.Resources.DNSDHCPText;
                    break;
            }
            return RetStr;
        }
    }
}

/*
 * Lets the user view and change one discovered device's name, workgroup, IPv4, IPv6 and DNS
 * settings, then sends the changes to the device, or calls DeviceUnlock on cancel. The constructor
 * fills three selection lists from the device's reported codes. It then builds a ViewModel from
 * the same device data and makes it the page's DataContext. After that, the event handlers only
 * switch the model's enable flags and selection indices as the user edits. On OK, validation and
 * the network call run inside a ProgressWindow delegate, and the results are passed back through
 * local flags that are read after the dialog returns. Each validation wrapper turns a
 * CommonUtility byte code into a resource message, where code 0 means the value is accepted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MagicalFinder.Shared;

namespace MagicalFinder.WPF
{
    public partial class IPSettingPage : Page
    {
        #region ViewData
        /// <summary>
        /// Base for the view data: raises PropertyChanged so that WPF bindings refresh when
        /// code-behind assigns a property. Every setter in ViewModel calls OnPropertyChanged with
        /// its own property name.
        /// </summary>
        public class ViewModelBase : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// The CallerMemberName attribute makes the compiler supply the calling member's name
            /// when no argument is given. The setters below pass their names explicitly, so the
            /// attribute's default is not relied on here.
            /// </summary>
            public void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                // The event stays null until something subscribes, for example before the model is
                // set as DataContext, so the check skips raising in that case.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// One property per control state. The *Visible flags show or hide whole sections. The
        /// *Enable flags gate editing and also decide which fields CheckInputParameters validates.
        /// The *Index properties hold list selections that are compared against the IPv4DNSIndex,
        /// IPv6AddressIndex and IPv6DNSIndex enums. Each setter stores the value and raises
        /// PropertyChanged without first comparing it to the old value, so assigning an unchanged
        /// value still notifies.
        /// </summary>
        public class ViewModel : ViewModelBase
        {
            private ImageSource _DeviceIcon;
            /// <summary>
            /// Set once, from the BitmapImage loaded in InitializeViewData.
            /// </summary>
            public ImageSource DeviceIcon
            {
                get { return _DeviceIcon; }
                set
                {
                    _DeviceIcon = value;
                    OnPropertyChanged("DeviceIcon");
                }
            }
            private bool _DeviceNameEnable;
            /// <summary>
            /// When true, CheckInputParameters runs the device name and workgroup checks. When
            /// false, both values are still sent unchanged to NetworkSetup.
            /// </summary>
            public bool DeviceNameEnable
            {
                get { return _DeviceNameEnable; }
                set
                {
                    _DeviceNameEnable = value;
                    OnPropertyChanged("DeviceNameEnable");
                }
            }
            private string _DeviceName;
            public string DeviceName
            {
                get { return _DeviceName; }
                set
                {
                    _DeviceName = value;
                    OnPropertyChanged("DeviceName");
                }
            }
            /// <summary>
            /// Joined with DeviceName into the single devicenamework string in
            /// NetworkParametersChange, using either '@' or a NUL character as the separator.
            /// </summary>
            private string _DeviceWorkGroup;
            public string DeviceWorkGroup
            {
                get { return _DeviceWorkGroup; }
                set
                {
                    _DeviceWorkGroup = value;
                    OnPropertyChanged("DeviceWorkGroup");
                }
            }

            private bool _IPv4Visible;
            public bool IPv4Visible
            {
                get { return _IPv4Visible; }
                set
                {
                    _IPv4Visible = value;
                    OnPropertyChanged("IPv4Visible");
                }
            }
            private bool _IPv4DHCPVisible;
            public bool IPv4DHCPVisible
            {
                get { return _IPv4DHCPVisible; }
                set
                {
                    _IPv4DHCPVisible = value;
                    OnPropertyChanged("IPv4DHCPVisible");
                }
            }
            private bool _IPv4DHCPEnable;
            public bool IPv4DHCPEnable
            {
                get { return _IPv4DHCPEnable; }
                set
                {
                    _IPv4DHCPEnable = value;
                    OnPropertyChanged("IPv4DHCPEnable");
                }
            }
            /// <summary>
            /// True means DHCP is selected. NetworkParametersChange sends the inverse as ipv4_on,
            /// so true becomes 0 and false becomes 1.
            /// </summary>
            private bool _IPv4DHCP;
            public bool IPv4DHCP
            {
                get { return _IPv4DHCP; }
                set
                {
                    _IPv4DHCP = value;
                    OnPropertyChanged("IPv4DHCP");
                }
            }
            /// <summary>
            /// Gates the subnet mask, gateway and address validation in CheckInputParameters.
            /// IPv4DHCP_Checked clears it and IPv4DHCP_Unchecked sets it, so toggling DHCP also
            /// toggles whether those fields are checked.
            /// </summary>
            private bool _IPv4AddressEnable;
            public bool IPv4AddressEnable
            {
                get { return _IPv4AddressEnable; }
                set
                {
                    _IPv4AddressEnable = value;
                    OnPropertyChanged("IPv4AddressEnable");
                }
            }
            private string _IPv4Address;
            public string IPv4Address
            {
                get { return _IPv4Address; }
                set
                {
                    _IPv4Address = value;
                    OnPropertyChanged("IPv4Address");
                }
            }
            private string _IPv4SubnetMask;
            public string IPv4SubnetMask
            {
                get { return _IPv4SubnetMask; }
                set
                {
                    _IPv4SubnetMask = value;
                    OnPropertyChanged("IPv4SubnetMask");
                }
            }
            private bool _IPv4DefaultGatewayEnable;
            public bool IPv4DefaultGatewayEnable
            {
                get { return _IPv4DefaultGatewayEnable; }
                set
                {
                    _IPv4DefaultGatewayEnable = value;
                    OnPropertyChanged("IPv4DefaultGatewayEnable");
                }
            }
            private string _IPv4DefaultGateway;
            public string IPv4DefaultGateway
            {
                get { return _IPv4DefaultGateway; }
                set
                {
                    _IPv4DefaultGateway = value;
                    OnPropertyChanged("IPv4DefaultGateway");
                }
            }
            /// <summary>
            /// Required, together with IPv4DNSAddressEnable, before the IPv4 DNS addresses are
            /// validated. The DHCP handlers only change the DNS list state while this is true.
            /// </summary>
            private bool _IPv4DNSVisible;
            public bool IPv4DNSVisible
            {
                get { return _IPv4DNSVisible; }
                set
                {
                    _IPv4DNSVisible = value;
                    OnPropertyChanged("IPv4DNSVisible");
                }
            }
            private bool _IPv4DNSEnable;
            public bool IPv4DNSEnable
            {
                get { return _IPv4DNSEnable; }
                set
                {
                    _IPv4DNSEnable = value;
                    OnPropertyChanged("IPv4DNSEnable");
                }
            }
            /// <summary>
            /// Set only when IPv4DNSIndex equals the Fixed member. Validation of both IPv4 DNS
            /// addresses depends on this flag.
            /// </summary>
            private bool _IPv4DNSAddressEnable;
            public bool IPv4DNSAddressEnable
            {
                get { return _IPv4DNSAddressEnable; }
                set
                {
                    _IPv4DNSAddressEnable = value;
                    OnPropertyChanged("IPv4DNSAddressEnable");
                }
            }
            /// <summary>
            /// Not sent as is: NetworkParametersChange maps Fixed to 2, DHCP to 1 and any other
            /// value to 0 for ipv4_dns_cfg.
            /// </summary>
            private int _IPv4DNSIndex;
            public int IPv4DNSIndex
            {
                get { return _IPv4DNSIndex; }
                set
                {
                    _IPv4DNSIndex = value;
                    OnPropertyChanged("IPv4DNSIndex");
                }
            }
            private string _IPv4PrimaryDNSServerAddress;
            public string IPv4PrimaryDNSServerAddress
            {
                get { return _IPv4PrimaryDNSServerAddress; }
                set
                {
                    _IPv4PrimaryDNSServerAddress = value;
                    OnPropertyChanged("IPv4PrimaryDNSServerAddress");
                }
            }
            private string _IPv4SecondaryDNSServerAddress;
            public string IPv4SecondaryDNSServerAddress
            {
                get { return _IPv4SecondaryDNSServerAddress; }
                set
                {
                    _IPv4SecondaryDNSServerAddress = value;
                    OnPropertyChanged("IPv4SecondaryDNSServerAddress");
                }
            }

            /// <summary>
            /// Starts true only if the device reports both apfp_ipv6_on and APFP_IPv6Visible. While
            /// it is false, the IPv6 address block of CheckInputParameters is skipped, and the IPv6
            /// DNS NoSetting choice leaves the address selection alone.
            /// </summary>
            private bool _IPv6Visible;
            public bool IPv6Visible
            {
                get { return _IPv6Visible; }
                set
                {
                    _IPv6Visible = value;
                    OnPropertyChanged("IPv6Visible");
                }
            }
            private string _IPv6LinkLocalAddress;
            public string IPv6LinkLocalAddress
            {
                get { return _IPv6LinkLocalAddress; }
                set
                {
                    _IPv6LinkLocalAddress = value;
                    OnPropertyChanged("IPv6LinkLocalAddress");
                }
            }
            private bool _IPv6DHCPVisible;
            public bool IPv6DHCPVisible
            {
                get { return _IPv6DHCPVisible; }
                set
                {
                    _IPv6DHCPVisible = value;
                    OnPropertyChanged("IPv6DHCPVisible");
                }
            }
            private bool _IPv6DHCPEnable;
            public bool IPv6DHCPEnable
            {
                get { return _IPv6DHCPEnable; }
                set
                {
                    _IPv6DHCPEnable = value;
                    OnPropertyChanged("IPv6DHCPEnable");
                }
            }
            private bool _IPv6AddressEnable;
            public bool IPv6AddressEnable
            {
                get { return _IPv6AddressEnable; }
                set
                {
                    _IPv6AddressEnable = value;
                    OnPropertyChanged("IPv6AddressEnable");
                }
            }
            /// <summary>
            /// Cast straight to the byte ipv6_cfg when sending, apart from two AutoIP remaps that
            /// depend on the device's reported configuration.
            /// </summary>
            private int _IPv6AddressIndex;
            public int IPv6AddressIndex
            {
                get { return _IPv6AddressIndex; }
                set
                {
                    _IPv6AddressIndex = value;
                    OnPropertyChanged("IPv6AddressIndex");
                }
            }
            /// <summary>
            /// May carry a "/prefix" suffix. CheckInputParameters splits it with
            /// IPv6AddressRemovePrefix before validating the two parts separately, but NetworkSetup
            /// receives the full text.
            /// </summary>
            private string _IPv6GlobalAddress;
            public string IPv6GlobalAddress
            {
                get { return _IPv6GlobalAddress; }
                set
                {
                    _IPv6GlobalAddress = value;
                    OnPropertyChanged("IPv6GlobalAddress");
                }
            }
            /// <summary>
            /// Derived from the op-code gateway capability and the address-enable state. Only when
            /// it is true is the IPv6 gateway validated.
            /// </summary>
            private bool _IPv6GatewayAddressEnable;
            public bool IPv6GatewayAddressEnable
            {
                get { return _IPv6GatewayAddressEnable; }
                set
                {
                    _IPv6GatewayAddressEnable = value;
                    OnPropertyChanged("IPv6GatewayAddressEnable");
                }
            }
            private string _IPv6GatewayAddress;
            public string IPv6GatewayAddress
            {
                get { return _IPv6GatewayAddress; }
                set
                {
                    _IPv6GatewayAddress = value;
                    OnPropertyChanged("IPv6GatewayAddress");
                }
            }
            private bool _IPv6DNSVisible;
            public bool IPv6DNSVisible
            {
                get { return _IPv6DNSVisible; }
                set
                {
                    _IPv6DNSVisible = value;
                    OnPropertyChanged("IPv6DNSVisible");
                }
            }
            private bool _IPv6DNSEnable;
            public bool IPv6DNSEnable
            {
                get { return _IPv6DNSEnable; }
                set
                {
                    _IPv6DNSEnable = value;
                    OnPropertyChanged("IPv6DNSEnable");
                }
            }
            /// <summary>
            /// True only when IPv6DNSIndex equals Fixed, either at initialization (dns_cfg 2 with
            /// set_flag 1) or after IPv6DNS_SelectionChanged.
            /// </summary>
            private bool _IPv6DNSAddressEnable;
            public bool IPv6DNSAddressEnable
            {
                get { return _IPv6DNSAddressEnable; }
                set
                {
                    _IPv6DNSAddressEnable = value;
                    OnPropertyChanged("IPv6DNSAddressEnable");
                }
            }
            /// <summary>
            /// Unlike the IPv4 DNS index, this value is cast directly to the byte ipv6_dns_cfg that
            /// NetworkSetup receives.
            /// </summary>
            private int _IPv6DNSIndex;
            public int IPv6DNSIndex
            {
                get { return _IPv6DNSIndex; }
                set
                {
                    _IPv6DNSIndex = value;
                    OnPropertyChanged("IPv6DNSIndex");
                }
            }
            private string _IPv6PrimaryDNSServerAddress;
            public string IPv6PrimaryDNSServerAddress
            {
                get { return _IPv6PrimaryDNSServerAddress; }
                set
                {
                    _IPv6PrimaryDNSServerAddress = value;
                    OnPropertyChanged("IPv6PrimaryDNSServerAddress");
                }
            }
            private string _IPv6SecondaryDNSServerAddress;
            public string IPv6SecondaryDNSServerAddress
            {
                get { return _IPv6SecondaryDNSServerAddress; }
                set
                {
                    _IPv6SecondaryDNSServerAddress = value;
                    OnPropertyChanged("IPv6SecondaryDNSServerAddress");
                }
            }
        }
        #endregion

        #region メンバ変数
        /// <summary>
        /// Created by InitializeViewData and read by every handler. If the constructor throws
        /// before InitializeViewData runs, the exception is only logged and this field stays null.
        /// </summary>
        private ViewModel m_ViewData;
        /// <summary>
        /// Kept from the constructor and forwarded only as the password argument of NetworkSetup.
        /// </summary>
        private string AUTHPassword;
        /// <summary>
        /// The device's reported settings. They seed the lists and the model, serve as the baseline
        /// for the no-change check, and identify the target for NetworkSetup and DeviceUnlock.
        /// </summary>
        private FindDeviceInfo SelectedDevice;
        #endregion

        /// <summary>
        /// Builds a fresh ViewModel from SelectedDevice and replaces the DataContext with it. Every
        /// display value is copied from the device, and every enable or visible flag is derived
        /// from its codes and from APFPUtility helpers.
        /// </summary>
        private void InitializeViewData()
        {
            App.Log.Info("START", this.GetType().Name, "InitializeViewData");

            // アイコン
            APFPUtility APFPutil = new APFPUtility();
            BitmapImage bmpIconImage = new BitmapImage();
            bmpIconImage.BeginInit();
            // Property changes on a BitmapImage must sit between BeginInit and EndInit. The source
            // is the device's icon path, taken as a relative URI.
            bmpIconImage.UriSource = new Uri(SelectedDevice.APFP_DeviceIconFile, UriKind.Relative);
            bmpIconImage.EndInit();
            // IPv4 example: with ProtocolVer2 true, apfp_ipv4_cfg 3 and apfp_flags 1,
            // IPv4DHCPEnable is true, and IPv4DHCP is (3 != 2) && (1 != 1), which is false.
            // IPv4AddressEnable is (3 == 2) || (3 == 3 && 1 == 1), which is true, and the gateway
            // enable is GetDefaultGatewayEnable ANDed with that same test. Without ProtocolVer2,
            // IPv4DHCPEnable is always true and the address and gateway depend only on apfp_flags
            // being 1. IPv4 DNS needs dns_cfg other than 0 to be visible, and set_flag 2 to allow
            // address editing.
            m_ViewData = new ViewModel()
            {
                DeviceIcon = bmpIconImage,
                // デバイス情報
                DeviceNameEnable = APFPutil.GetDeviceNameEnable(SelectedDevice.apfp_op),
                DeviceName = SelectedDevice.APFP_DeviceName,
                DeviceWorkGroup = SelectedDevice.APFP_DeviceWorkGroup,
                // IPv4情報
                IPv4Visible = SelectedDevice.APFP_IPv4Visible,
                IPv4DHCPVisible = APFPutil.GetDHCPVisible(SelectedDevice.apfp_op),
                IPv4DHCPEnable = (SelectedDevice.ProtocolVer2 ? (SelectedDevice.apfp_ipv4_cfg == 3) : true),
                IPv4DHCP = ((SelectedDevice.apfp_ipv4_cfg != 2) && (SelectedDevice.apfp_flags != 1) ? true : false),
                IPv4AddressEnable = (SelectedDevice.ProtocolVer2 ?
                                     ((SelectedDevice.apfp_ipv4_cfg == 2) || ((SelectedDevice.apfp_ipv4_cfg == 3) && (SelectedDevice.apfp_flags == 1))) :
                                     (SelectedDevice.apfp_flags == 1)),
                IPv4Address = SelectedDevice.apfp_dev_addr,
                IPv4SubnetMask = SelectedDevice.apfp_dev_mask,
                IPv4DefaultGatewayEnable = (SelectedDevice.ProtocolVer2 ?
                                            (APFPutil.GetDefaultGatewayEnable(SelectedDevice.apfp_op) && ((SelectedDevice.apfp_ipv4_cfg == 2) || ((SelectedDevice.apfp_ipv4_cfg == 3) && (SelectedDevice.apfp_flags == 1)))) :
                                            (APFPutil.GetDefaultGatewayEnable(SelectedDevice.apfp_op) && (SelectedDevice.apfp_flags == 1))),
                IPv4DefaultGateway = SelectedDevice.apfp_dev_gw,
                IPv4DNSVisible = ((SelectedDevice.apfp_ipv4_dns_on) && (SelectedDevice.apfp_ipv4_dns_cfg != 0)),
                IPv4DNSEnable = (((SelectedDevice.apfp_ipv4_cfg == 2) || (SelectedDevice.apfp_ipv4_cfg == 3)) &&
                                 (SelectedDevice.apfp_ipv4_dns_cfg != 0)),
                IPv4DNSIndex = APFPutil.GetIPv4DNSIndex(SelectedDevice.apfp_ipv4_dns_cfg, SelectedDevice.apfp_ipv4_dns_set_flag),
                IPv4DNSAddressEnable = ((SelectedDevice.apfp_ipv4_dns_cfg != 0) && (SelectedDevice.apfp_ipv4_dns_set_flag == 2)),
                IPv4PrimaryDNSServerAddress = SelectedDevice.apfp_ipv4_dns_primary_dns_addr,
                IPv4SecondaryDNSServerAddress = SelectedDevice.apfp_ipv4_dns_secondary_dns_addr,
                // IPv6情報
                IPv6Visible = ((SelectedDevice.apfp_ipv6_on) && (SelectedDevice.APFP_IPv6Visible)),
                IPv6LinkLocalAddress = SelectedDevice.apfp_ipv6_link_local_addr,
                IPv6DHCPVisible = APFPutil.GetDHCPVisible(SelectedDevice.apfp_op),
                IPv6DHCPEnable = (SelectedDevice.apfp_ipv6_cfg != 1),
                IPv6AddressIndex = APFPutil.GetIPv6AddressIndex(SelectedDevice.apfp_ipv6_cfg, SelectedDevice.apfp_ipv6_set_flag, SelectedDevice.apfp_op),
                IPv6AddressEnable = APFPutil.GetIPv6AddressEnable(SelectedDevice.apfp_ipv6_cfg, SelectedDevice.apfp_ipv6_set_flag),
                IPv6GlobalAddress = SelectedDevice.apfp_ipv6_global_addr,
                IPv6GatewayAddressEnable = (APFPutil.GetDefaultGatewayEnable(SelectedDevice.apfp_op) && APFPutil.GetIPv6AddressEnable(SelectedDevice.apfp_ipv6_cfg, SelectedDevice.apfp_ipv6_set_flag)),
                IPv6GatewayAddress = SelectedDevice.apfp_ipv6_gateway_addr,
                IPv6DNSVisible = ((SelectedDevice.apfp_ipv6_dns_on) && (SelectedDevice.apfp_ipv6_dns_cfg != 0)),
                IPv6DNSEnable = (SelectedDevice.apfp_ipv6_cfg != 1),
                IPv6DNSIndex = APFPutil.GetIPv6DNSIndex(SelectedDevice.apfp_ipv6_dns_cfg, SelectedDevice.apfp_ipv6_dns_set_flag),
                IPv6DNSAddressEnable = ((SelectedDevice.apfp_ipv6_dns_cfg == 2) && (SelectedDevice.apfp_ipv6_dns_set_flag == 1)),
                IPv6PrimaryDNSServerAddress = SelectedDevice.apfp_ipv6_dns_primary_dns_addr,
                IPv6SecondaryDNSServerAddress = SelectedDevice.apfp_ipv6_dns_secondary_dns_addr,
            };
            // The whole model is built before it is assigned, so the bindings pick up one complete
            // model at once. For IPv6, apfp_ipv6_cfg 1 turns off both IPv6DHCPEnable and
            // IPv6DNSEnable. IPv6DNSAddressEnable needs dns_cfg 2 with set_flag 1, which differs
            // from the IPv4 DNS rule above.
            DataContext = m_ViewData;

            App.Log.Info("END", this.GetType().Name, "InitializeViewData");
        }

        /// <summary>
        /// InitializeComponent comes first because the list-filling steps use the named combo boxes
        /// it creates. The device and password are stored before the lists are built, because both
        /// the switch and InitializeViewData read the stored SelectedDevice. Any exception is
        /// logged and swallowed, so the page can still be shown partly set up.
        /// </summary>
        public IPSettingPage(FindDeviceInfo SelectedDevice, string AUTHPassword)
        {
            App.Log.Info("START", this.GetType().Name, ".ctor");
            try
            {
                InitializeComponent();

                this.AUTHPassword = AUTHPassword;
                this.SelectedDevice = SelectedDevice;

                //--------------------
                if ((SelectedDevice.apfp_ipv4_dns_cfg == 1))
                {
                    // Both branches add the fixed-setting entry first. A device reporting
                    // apfp_ipv4_dns_cfg 1 gets only that entry, and any other value adds the DHCP
                    // entry as a second choice.
                    IPv4DNSComboBox.Items.Add(Properties.Resources.DNSFixedSettingText);
                }
                else
                {
                    IPv4DNSComboBox.Items.Add(Properties.Resources.DNSFixedSettingText);
                    IPv4DNSComboBox.Items.Add(Properties.Resources.DNSDHCPText);
                }

                // IPv6 DHCPv6設定リストを作成
                APFPUtility APFPutil = new APFPUtility();
                // Consulted only in the default branch below. Together with set_flag 4, it picks a
                // single AutoIP entry instead of the stateless and DHCPv6 entries.
                bool bAUTOIPv6FirstAddressOnly = APFPutil.GetAutoIPv6Only(SelectedDevice.apfp_op);
                // Every branch adds NoSetting and then Static, so those two always hold the first
                // two positions. Only the entries after them vary with apfp_ipv6_cfg: 2 adds
                // nothing more, 3 adds stateless, and 4 adds DHCPv6 ON.
                switch (this.SelectedDevice.apfp_ipv6_cfg)
                {
                    case 0x02:
                        IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6NoSettingText);
                        IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6StaticText);
                        break;
                    case 0x03:
                        IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6NoSettingText);
                        IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6StaticText);
                        IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6StatelessAutoIPText);
                        break;
                    case 0x04:
                        IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6NoSettingText);
                        IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6StaticText);
                        IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6ONText);
                        break;

                    // Any other apfp_ipv6_cfg value ends with either one AutoIP entry or two
                    // entries (stateless, then DHCPv6 ON). For example, cfg 5 with set_flag 4
                    // gives three entries ending in AutoIP, and NetworkParametersChange maps an
                    // AutoIP selection on that device back to ipv6_cfg 4.
                    default:
                        IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6NoSettingText);
                        IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6StaticText);
                        if ((bAUTOIPv6FirstAddressOnly ||
                            (SelectedDevice.apfp_ipv6_set_flag == 4)))
                        {
                            IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6AutoIPText);
                        }
                        else
                        {
                            IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6StatelessAutoIPText);
                            IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6ONText);
                        }
                        break;
                }

                // The IPv6 DNS list always starts with NoSetting and then Fixed. A reported
                // apfp_ipv6_dns_cfg of 1 omits the DHCP entry that every other value appends.
                if ((SelectedDevice.apfp_ipv6_dns_cfg == 1))
                {
                    IPv6DNSComboBox.Items.Add(Properties.Resources.DNSNoSettingText);
                    IPv6DNSComboBox.Items.Add(Properties.Resources.DNSFixedSettingText);
                }
                else
                {
                    IPv6DNSComboBox.Items.Add(Properties.Resources.DNSNoSettingText);
                    IPv6DNSComboBox.Items.Add(Properties.Resources.DNSFixedSettingText);
                    IPv6DNSComboBox.Items.Add(Properties.Resources.DNSDHCPText);
                }

                // Runs last, so all three lists already hold their entries when the model, with
                // its initial index values, becomes the DataContext.
                InitializeViewData();
            }
            catch (Exception ex)
            {
                // Only logged: the page is still constructed, and m_ViewData may be unset if the
                // failure came before InitializeViewData.
                App.Log.Error(ex.ToString(), this.GetType().Name, ".ctor");
            }
            App.Log.Info("END", this.GetType().Name, ".ctor");
        }


        #region 共通ボタンイベント
        // マニュアル -> ヘルプファイルを開く
        private void ManualButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, "ManualButton_Click");
            try
            {
                // Failures while opening help are logged, and the page stays as it is.
                PlatformUniqueUtility.ShowHelpFile();
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), this.GetType().Name, "ManualButton_Click");
            }
            App.Log.Info("END", this.GetType().Name, "ManualButton_Click");
        }

        // 端末情報 -> 端末情報ウィンドウを開く
        private void TerminalInfoButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, "TerminalInfoButton_Click");
            // Acts as a toggle. If an IPInformationWindow is already open it is closed; otherwise
            // a new one is opened, so this button never leaves two of them open.
            Window exist = Application.Current.Windows.OfType<IPInformationWindow>().FirstOrDefault();
            if (exist == null)
            {
                IPInformationWindow win = new IPInformationWindow();
                MainWindow mainwin = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                if (mainwin != null)
                {
                    win.WindowStartupLocation = WindowStartupLocation.Manual;
                    win.Top = mainwin.Top;
                    // Places the window against the main window's right edge: Left 100 and Width
                    // 800 give 900, with the same Top. If no MainWindow is found, the default
                    // startup location is kept.
                    win.Left = mainwin.Left + mainwin.Width;
                }
                win.Show();
            }
            else
                exist.Close();
            App.Log.Info("END", this.GetType().Name, "TerminalInfoButton_Click");
        }

        // バージョン情報 -> バージョン情報ページを開く
        private void VersionButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, "VersionButton_Click");
            try
            {
                VersionPage page = new VersionPage();

                // Navigates forward, so this page stays in the back history and can be returned
                // to.
                NavigationService.Navigate(page);
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), this.GetType().Name, "VersionButton_Click");
            }
            App.Log.Info("END", this.GetType().Name, "VersionButton_Click");
        }
        #endregion

        #region IP設定画面イベント
        // IPv4 DHCP  チェックBOX
        private void IPv4DHCP_Checked(object sender, RoutedEventArgs e)
        {
            App.Log.Trace("START", this.GetType().Name, "IPv4DHCP_Checked");

            // Choosing DHCP locks the address and gateway fields, which also removes them from
            // validation, because CheckInputParameters tests IPv4AddressEnable.
            m_ViewData.IPv4AddressEnable = false;
            m_ViewData.IPv4DefaultGatewayEnable = false;

            App.Log.Trace("END", this.GetType().Name, "IPv4DHCP_Checked");

            // The DNS list is re-enabled only while the IPv4 DNS section is visible, so a device
            // without that section never gets an active DNS choice here.
            if (m_ViewData.IPv4DNSVisible)
            {
                m_ViewData.IPv4DNSEnable = true;
            }
        }
        private void IPv4DHCP_Unchecked(object sender, RoutedEventArgs e)
        {
            App.Log.Trace("START", this.GetType().Name, "IPv4DHCP_Unchecked");

            m_ViewData.IPv4AddressEnable = true;
            APFPUtility util = new APFPUtility();
            // Unlike the address, the gateway becomes editable only if the op code allows it,
            // using the same helper as at initialization.
            m_ViewData.IPv4DefaultGatewayEnable = util.GetDefaultGatewayEnable(SelectedDevice.apfp_op);

            App.Log.Trace("END", this.GetType().Name, "IPv4DHCP_Unchecked");

            // With a static address, the DNS choice is forced to Fixed and its list locked, so
            // DHCP-provided DNS cannot be picked together with a manual IPv4 address.
            if (m_ViewData.IPv4DNSVisible)
            {
                m_ViewData.IPv4DNSIndex = (int)IPv4DNSIndex.Fixed;
                m_ViewData.IPv4DNSEnable = false;
            }
        }

        // IPv4 DNS 設定ComboBox
        private void IPv4DNS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            App.Log.Trace("START", this.GetType().Name, "IPv4DNS_SelectionChanged");

            // Reads the model's index rather than the sender's selection. Fixed unlocks the two
            // DNS address fields; any other choice locks them, which also skips their validation
            // in CheckInputParameters.
            if (m_ViewData.IPv4DNSIndex == (int)IPv4DNSIndex.Fixed)
            {
                m_ViewData.IPv4DNSAddressEnable = true;
            }
            else
            {
                m_ViewData.IPv4DNSAddressEnable = false;
            }

            App.Log.Trace("END", this.GetType().Name, "IPv4DNS_SelectionChanged");
        }

        // IPv6 DHCPv6 設定ComboBox
        private void IPv6_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            App.Log.Trace("START", this.GetType().Name, "IPv6_SelectionChanged");

            // Static unlocks the address, enables the gateway if the op code allows it, and forces
            // DNS to Fixed with the DNS list locked. Every other choice locks the address and
            // gateway. NoSetting additionally forces DNS to NoSetting and locks it, while the
            // remaining choices leave the DNS list free.
            if (m_ViewData.IPv6AddressIndex == (int)IPv6AddressIndex.Static)
            {
                m_ViewData.IPv6AddressEnable = true;
                APFPUtility util = new APFPUtility();
                m_ViewData.IPv6GatewayAddressEnable = util.GetDefaultGatewayEnable(SelectedDevice.apfp_op);
                m_ViewData.IPv6DNSIndex = (int)IPv6DNSIndex.Fixed;
                m_ViewData.IPv6DNSEnable = false;
            }
            else
            {
                m_ViewData.IPv6AddressEnable = false;
                m_ViewData.IPv6GatewayAddressEnable = false;

                if (m_ViewData.IPv6AddressIndex == (int)IPv6AddressIndex.NoSetting)
                {
                    m_ViewData.IPv6DNSIndex = (int)IPv6DNSIndex.NoSetting;
                    m_ViewData.IPv6DNSEnable = false;
                }
                else
                {
                    m_ViewData.IPv6DNSEnable = true;
                }
            }

            App.Log.Trace("END", this.GetType().Name, "IPv6_SelectionChanged");
        }

        // IPv6 DNS 設定ComboBox
        private void IPv6DNS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            App.Log.Trace("START", this.GetType().Name, "IPv6DNS_SelectionChanged");

            // Fixed unlocks the DNS addresses. NoSetting locks them and, while IPv6 is visible,
            // also resets the address choice to NoSetting, keeping the two lists consistent in the
            // opposite direction to IPv6_SelectionChanged. For example, Static address plus DNS
            // NoSetting ends as NoSetting for both.
            if (m_ViewData.IPv6DNSIndex == (int)IPv6DNSIndex.Fixed)
            {
                m_ViewData.IPv6DNSAddressEnable = true;
            }
            else if (m_ViewData.IPv6DNSIndex == (int)IPv6DNSIndex.NoSetting)
            {
                if (m_ViewData.IPv6Visible && (m_ViewData.IPv6AddressIndex != (int)IPv6AddressIndex.NoSetting))
                {
                    m_ViewData.IPv6AddressIndex = (int)IPv6AddressIndex.NoSetting;
                }
                m_ViewData.IPv6DNSAddressEnable = false;
            }
            else
            {
                m_ViewData.IPv6DNSAddressEnable = false;
            }

            App.Log.Trace("END", this.GetType().Name, "IPv6DNS_SelectionChanged");
        }

        // OKボタン
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Confirms a rename when needed, then validates and sends in a progress dialog. It
            // shows the validation or failure message, or on success clears the cached
            // authentication, shows the auth-status message, navigates back and sets
            // App.FindingDevice. Exceptions on the UI side are logged only.
            App.Log.Info("START", this.GetType().Name, "OKButton_Click");
            try
            {
                APFPUtility APFPutil = new APFPUtility();
                // Message.010 デバイス名変更確認メッセージ
                if (APFPutil.IsWSSOperationCode(SelectedDevice.apfp_op))
                {
                    // Asked only for WSS op codes and only when the name differs from the device's
                    // reported one. Answering No returns before any validation or communication.
                    if ((SelectedDevice.APFP_DeviceName != m_ViewData.DeviceName) &&
                        (MessageBox.Show(Properties.Resources.DeviceNameChangeMessage, Properties.Resources.ApplicationName, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No))
                        return;
                }

                // 入力パラメータ正当性チェック
                string ErrMessage = null;
                // These locals are written inside the progress delegate and read after ShowDialog
                // returns. They start false and 0, so an exception inside the delegate is reported
                // through the invalid-input branch.
                bool bInputSuccess = false;
                bool bSetupSuccess = false;
                byte apfp_authstatus = 0;
                // The work is handed to the ProgressWindow as a delegate. The results are used
                // only after the modal ShowDialog call returns.
                ProgressWindow progress = new ProgressWindow(Properties.Resources.NetworkSettingMessage, () =>
                {
                    App.Log.Info("Task START", this.GetType().Name, "OKButton_Click");
                    try
                    {
                        // Validation runs first. If it fails, NetworkSetup is never called and
                        // ErrMessage holds the message from the failing check.
                        bInputSuccess = CheckInputParameters(ref ErrMessage);
                        if (bInputSuccess)
                        {
                            Task<CommunicationHelper.NetworkSetupResult> task = NetworkParametersChange();
                            // Wait blocks the delegate until NetworkSetup completes, so
                            // SetupSuccess and AuthStatus can be read synchronously. A failure
                            // inside the task surfaces as an AggregateException, which the catch
                            // below logs.
                            task.Wait();
                            bSetupSuccess = task.Result.SetupSuccess;
                            apfp_authstatus = task.Result.AuthStatus;
                        }
                    }
                    catch (Exception ex)
                    {
                        App.Log.Error(ex.ToString(), this.GetType().Name, "OKButton_Click");
                    }
                    App.Log.Info("Task END", this.GetType().Name, "OKButton_Click");
                    return;
                });
                // Owning the dialog to this page's window and centring it there keeps it in front
                // of the page it belongs to.
                progress.Owner = Window.GetWindow(this);
                progress.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                progress.ShowDialog();

                // Message.003 入力パラメータ不正確認メッセージ
                if (bInputSuccess == false)
                {
                    // ErrMessage is whatever the first failing check wrote into it.
                    MessageBox.Show(ErrMessage, Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Message.024 ネットワーク設定失敗確認メッセージ
                if (bSetupSuccess == false)
                {
                    MessageBox.Show(Properties.Resources.NetworkSettingFailedMessage, Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // 変更後のネットワーク情報はネットワーク情報が引き継がれないため
                // 認証結果を無効にする
                App.AuthenticatedDevice = null;

                // ネットワーク設定成功確認メッセージ
                string message = null;
                // A successful setup can still carry a non-success auth status. In that case the
                // status is converted to text and shown in the same Information box.
                if (APFPutil.IsSuccessAuthStatus(apfp_authstatus))
                {
                    message = Properties.Resources.NetworkSettingSuccessMessage;
                }
                else
                {
                    message = PlatformUniqueUtility.ConvertAuthStatusString(apfp_authstatus);
                }
                MessageBox.Show(message, Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information);

                // 画面を一つ前の状態に戻す
                NavigationService.RemoveBackEntry();
                // RemoveBackEntry drops the newest back-history entry, so removing one before
                // GoBack makes the return skip the page directly behind this one. The call after
                // GoBack removes one more back entry from the history at the destination.
                NavigationService.GoBack();
                NavigationService.RemoveBackEntry();

                // デバイス一覧が表示されていない場合、デバイス一覧を表示させる
                App.FindingDevice = true;

            }
            catch (Exception ex)
            {
                // Any exception on the UI side, including from the message boxes or navigation, is
                // logged and ends the handler.
                App.Log.Error(ex.ToString(), this.GetType().Name, "OKButton_Click");
            }
            App.Log.Info("END", this.GetType().Name, "OKButton_Click");
        }

        // キャンセルボタン
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, "CancelButton_Click");
            try
            {
                // ネットワーク設定しない場合、DeviceUnlock()命令でロック解除
                App.AuthenticatedDevice = null;
                // DeviceUnlock runs inside the progress dialog, and its exceptions are logged
                // only. The page navigates back afterwards whether or not the unlock succeeded.
                ProgressWindow progress = new ProgressWindow(Properties.Resources.DeviceUnlockingMessage, () =>
                {
                    App.Log.Info("Task START", this.GetType().Name, "CancelButton_Click");
                    try
                    {
                        CommunicationHelper.DeviceUnlock(SelectedDevice);
                    }
                    catch (Exception ex)
                    {
                        App.Log.Error(ex.ToString(), this.GetType().Name, "CancelButton_Click");
                    }
                    App.Log.Info("Task END", this.GetType().Name, "CancelButton_Click");
                    return;
                });
                progress.Owner = Window.GetWindow(this);
                progress.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                progress.ShowDialog();

                // 画面を一つ前の状態に戻す
                NavigationService.GoBack();
                NavigationService.RemoveBackEntry();
            }
            catch (Exception ex)
            {
                // Logged only; if an earlier step threw, the page stays shown.
                App.Log.Error(ex.ToString(), this.GetType().Name, "CancelButton_Click");
            }
            App.Log.Info("END", this.GetType().Name, "CancelButton_Click");
        }
        #endregion


        /// <summary>
        /// Converts the model into NetworkSetup's arguments. IPv4DHCP becomes ipv4_on (true gives
        /// 0), the name and workgroup are joined, the IPv6 index is cast with two AutoIP remaps,
        /// and the IPv4 DNS index is mapped to a code. Fields the user could not edit still send
        /// their initial device values. Exceptions from NetworkSetup propagate to the caller's
        /// Wait.
        /// </summary>
        private async Task<CommunicationHelper.NetworkSetupResult> NetworkParametersChange()
        {
            App.Log.Info("START", this.GetType().Name, "NetworkParametersChange");

            // IPv4情報
            byte ipv4_on = (byte)(m_ViewData.IPv4DHCP ? 0 : 1);

            // WorkGroup情報
            string devicenamework = m_ViewData.DeviceName;
            // With APFP_WorkGroup true, "PRN" and "WG" become "PRN@WG"; with it false they become
            // "PRN", a NUL character and then "WG".
            if (SelectedDevice.APFP_WorkGroup == true)
            {
                devicenamework = string.Format("{0}@{1}",
                                               m_ViewData.DeviceName,
                                               m_ViewData.DeviceWorkGroup);
            }
            else if (SelectedDevice.APFP_WorkGroup == false)
            {
                devicenamework = string.Format("{0}\0{1}",
                                               m_ViewData.DeviceName,
                                               m_ViewData.DeviceWorkGroup);
            }

            // IPv6情報
            byte ipv6_cfg = (byte)m_ViewData.IPv6AddressIndex;
            // The index is sent as the byte value by default. An AutoIP selection becomes 3 when
            // the device reported cfg 4, and becomes 4 when it reported cfg 5 with set_flag 4.
            if ((SelectedDevice.apfp_ipv6_cfg == 0x04)
             && (m_ViewData.IPv6AddressIndex == (int)IPv6AddressIndex.AutoIP))
            {
                ipv6_cfg = 0x03;
            }
            else if (((SelectedDevice.apfp_ipv6_cfg == 0x05) && (SelectedDevice.apfp_ipv6_set_flag == 0x04))
                   && (m_ViewData.IPv6AddressIndex == (int)IPv6AddressIndex.AutoIP))
            {
                ipv6_cfg = 0x04;
            }

            // IPv4 DNS情報
            byte ipv4_dns_cfg = 0;
            // The IPv4 DNS index is not sent as is: Fixed becomes 2, DHCP becomes 1, and anything
            // else stays 0.
            if (m_ViewData.IPv4DNSIndex == (int)IPv4DNSIndex.Fixed)
            {
                ipv4_dns_cfg = 2;
            }
            else if (m_ViewData.IPv4DNSIndex == (int)IPv4DNSIndex.DHCP)
            {
                ipv4_dns_cfg = 1;
            }

            // IPv6 DNS情報
            byte ipv6_dns_cfg = (byte)m_ViewData.IPv6DNSIndex;

            // All address strings are passed exactly as they stand in the model, including an IPv6
            // global address that still carries its "/prefix" suffix.
            CommunicationHelper.NetworkSetupResult result = await CommunicationHelper.NetworkSetup(SelectedDevice,
                                                                                                   AUTHPassword,
                                                                                                   ipv4_on,
                                                                                                   m_ViewData.IPv4Address,
                                                                                                   m_ViewData.IPv4SubnetMask,
                                                                                                   m_ViewData.IPv4DefaultGateway,
                                                                                                   devicenamework,
                                                                                                   ipv6_cfg,
                                                                                                   m_ViewData.IPv6GlobalAddress,
                                                                                                   m_ViewData.IPv6GatewayAddress,
                                                                                                   ipv4_dns_cfg,
                                                                                                   m_ViewData.IPv4PrimaryDNSServerAddress,
                                                                                                   m_ViewData.IPv4SecondaryDNSServerAddress,
                                                                                                   ipv6_dns_cfg,
                                                                                                   m_ViewData.IPv6PrimaryDNSServerAddress,
                                                                                                   m_ViewData.IPv6SecondaryDNSServerAddress);
            App.Log.Info("END", this.GetType().Name, "NetworkParametersChange");
            return result;
        }


        #region 入力チェック
        /// <summary>
        /// True only when every listed field still equals the device's reported value. Strings use
        /// ordinary case-sensitive equality, where two nulls are equal. The index baselines are
        /// recomputed with the same APFPUtility helpers used at initialization, and the visible and
        /// enable flags are not compared. For example, changing only the secondary IPv6 DNS makes
        /// it return false.
        /// </summary>
        private bool CheckSameInputParameters()
        {
            APFPUtility util = new APFPUtility();
            if ((m_ViewData.DeviceName == SelectedDevice.APFP_DeviceName) &&
                (m_ViewData.DeviceWorkGroup == SelectedDevice.APFP_DeviceWorkGroup) &&
                (m_ViewData.IPv4DHCP == (!(SelectedDevice.apfp_flags == 1) ? true : false)) &&
                (m_ViewData.IPv4Address == SelectedDevice.apfp_dev_addr) &&
                (m_ViewData.IPv4SubnetMask == SelectedDevice.apfp_dev_mask) &&
                (m_ViewData.IPv4DefaultGateway == SelectedDevice.apfp_dev_gw) &&
                (m_ViewData.IPv4DNSIndex == util.GetIPv4DNSIndex(SelectedDevice.apfp_ipv4_dns_cfg, SelectedDevice.apfp_ipv4_dns_set_flag)) &&
                (m_ViewData.IPv4PrimaryDNSServerAddress == SelectedDevice.apfp_ipv4_dns_primary_dns_addr) &&
                (m_ViewData.IPv4SecondaryDNSServerAddress == SelectedDevice.apfp_ipv4_dns_secondary_dns_addr) &&
                (m_ViewData.IPv6AddressIndex == util.GetIPv6AddressIndex(SelectedDevice.apfp_ipv6_cfg, SelectedDevice.apfp_ipv6_set_flag, SelectedDevice.apfp_op)) &&
                (m_ViewData.IPv6GlobalAddress == SelectedDevice.apfp_ipv6_global_addr) &&
                (m_ViewData.IPv6GatewayAddress == SelectedDevice.apfp_ipv6_gateway_addr) &&
                (m_ViewData.IPv6DNSIndex == util.GetIPv6DNSIndex(SelectedDevice.apfp_ipv6_dns_cfg, SelectedDevice.apfp_ipv6_dns_set_flag)) &&
                (m_ViewData.IPv6PrimaryDNSServerAddress == SelectedDevice.apfp_ipv6_dns_primary_dns_addr) &&
                (m_ViewData.IPv6SecondaryDNSServerAddress == SelectedDevice.apfp_ipv6_dns_secondary_dns_addr)
                )
                return true;
            else
                return false;
        }
        /// <summary>
        /// Runs inside the progress delegate. The checks go in order: no-change, then device name
        /// and workgroup, IPv4 mask, gateway and address, IPv4 DNS, IPv6 address, prefix and
        /// gateway, then IPv6 DNS. Each group runs only when its enable flags (and, for the DNS and
        /// IPv6 blocks, visible flags) are set. The first failure writes ErrMessage and returns
        /// false, so later checks are skipped.
        /// </summary>
        private bool CheckInputParameters(ref string ErrMessage)
        {
            App.Log.Info("START", this.GetType().Name, "CheckInputParameters");

            // 変更がない場合は、OKボタン押下エラー
            if (CheckSameInputParameters())
            {
                ErrMessage = Properties.Resources.NetworkSettingNoChangeMessage;
                App.Log.Error("IPSettingPage.CheckSameInputParameters Failed", this.GetType().Name, "CheckInputParameters");
                App.Log.Info("END false", this.GetType().Name, "CheckInputParameters");
                return false;
            }

            CommonUtility util = new CommonUtility();

            //-------------------------
            // デバイス情報変更可能な場合
            if (m_ViewData.DeviceNameEnable)
            {
                // デバイス情報正当性チェック
                APFPUtility APFPutil = new APFPUtility();
                // Chooses between the WSS and the non-WSS rules and messages for both the name
                // check and the workgroup check.
                bool isWSS = APFPutil.IsWSSOperationCode(SelectedDevice.apfp_op);
                // デバイス名正当性チェック
                if (CheckDeviceName(m_ViewData.DeviceName, isWSS, ref ErrMessage) == false)
                {
                    App.Log.Error("CheckDeviceName Failed", this.GetType().Name, "CheckInputParameters");
                    App.Log.Info("END false", this.GetType().Name, "CheckInputParameters");
                    return false;
                }
                // ワークグループ正当性チェック
                if (CheckWorkGroup(m_ViewData.DeviceWorkGroup, isWSS, ref ErrMessage) == false)
                {
                    App.Log.Error("CheckWorkGroup Failed", this.GetType().Name, "CheckInputParameters");
                    App.Log.Info("END false", this.GetType().Name, "CheckInputParameters");
                    return false;
                }
            }


            //-------------------------
            // IPv4情報変更可能な場合
            if (m_ViewData.IPv4AddressEnable)
            {
                // サブネットマスク正当性チェック
                if (CheckSubnetMask(m_ViewData.IPv4SubnetMask, ref ErrMessage) == false)
                {
                    App.Log.Error("CheckSubnetMask Failed", this.GetType().Name, "CheckInputParameters");
                    App.Log.Info("END false", this.GetType().Name, "CheckInputParameters");
                    return false;
                }
                // デフォルトゲートウェイ正当性チェック
                if (m_ViewData.IPv4DefaultGatewayEnable)
                {
                    // The gateway is checked against the mask before the address, and only when
                    // the gateway is editable.
                    if (CheckDefaultGateway(m_ViewData.IPv4DefaultGateway, m_ViewData.IPv4SubnetMask, ref ErrMessage) == false)
                    {
                        App.Log.Error("CheckDefaultGateway Failed", this.GetType().Name, "CheckInputParameters");
                        App.Log.Info("END false", this.GetType().Name, "CheckInputParameters");
                        return false;
                    }
                }
                // IPv4アドレス正当性チェック
                List<string> ipv4s = PlatformUniqueUtility.GetIPv4Address();
                // The address is checked against the list from GetIPv4Address and against the mask
                // and gateway entered here. The gateway text is passed even when the gateway field
                // is locked.
                if (CheckIPAddress(m_ViewData.IPv4Address, ipv4s, m_ViewData.IPv4SubnetMask, m_ViewData.IPv4DefaultGateway, ref ErrMessage) == false)
                {
                    App.Log.Error("CheckIPAddress Failed", this.GetType().Name, "CheckInputParameters");
                    App.Log.Info("END false", this.GetType().Name, "CheckInputParameters");
                    return false;
                }
            }


            // IPv4 DNSアドレス
            if (m_ViewData.IPv4DNSAddressEnable && m_ViewData.IPv4DNSVisible)
            {
                // IPv4 DNSアドレス(プライマリ)変更可能な場合
                // IPv4 DNSアドレス(プライマリ)正当性チェック
                if (CheckDNS(m_ViewData.IPv4PrimaryDNSServerAddress, m_ViewData.IPv4SubnetMask, true, ref ErrMessage) == false)
                {
                    // The primary DNS is checked with primary set to true and the secondary with
                    // false, both against the IPv4 mask, so the converter chooses the message for
                    // the matching slot.
                    App.Log.Error("CheckDNS(1) Failed", this.GetType().Name, "CheckInputParameters");
                    App.Log.Info("END false", this.GetType().Name, "CheckInputParameters");
                    return false;
                }

                // IPv4 DNSアドレス(セカンダリ)変更可能な場合 (IPv4 DNSアドレス(プライマリ)が未使用でも入力可能)
                // IPv4 DNSアドレス(セカンダリ)正当性チェック
                if (CheckDNS(m_ViewData.IPv4SecondaryDNSServerAddress, m_ViewData.IPv4SubnetMask, false, ref ErrMessage) == false)
                {
                    App.Log.Error("CheckDNS(2) Failed", this.GetType().Name, "CheckInputParameters");
                    App.Log.Info("END false", this.GetType().Name, "CheckInputParameters");
                    return false;
                }
            }


            //-------------------------
            // IPv6アドレス
            if (m_ViewData.IPv6AddressEnable && m_ViewData.IPv6Visible)
            {
                // IPv6アドレス変更可能な場合、IPv6アドレス/IPv6アドレスプレフィックスをそれぞれ正当性チェック
                string ipv6_addr = null;
                string ipv6_prefix = null;
                // The null-coalescing guard makes an empty global address split into an empty
                // address with prefix "0", instead of failing inside IndexOf.
                IPv6AddressRemovePrefix(m_ViewData.IPv6GlobalAddress ?? "", ref ipv6_addr, ref ipv6_prefix);

                // IPv6アドレス正当性チェック
                List<string> ipv6s = PlatformUniqueUtility.GetIPv6Address();
                // Primary first, then secondary. Both DNS values are passed to the address check
                // even when the DNS address fields are locked.
                List<string> dnss = new List<string>();
                dnss.Add(m_ViewData.IPv6PrimaryDNSServerAddress);
                dnss.Add(m_ViewData.IPv6SecondaryDNSServerAddress);

                if (CheckIPv6Address(ipv6_addr, ipv6s, m_ViewData.IPv6GatewayAddress, dnss, ref ErrMessage) == false)
                {
                    App.Log.Error("CheckIPv6Address Failed", this.GetType().Name, "CheckInputParameters");
                    App.Log.Info("END false", this.GetType().Name, "CheckInputParameters");
                    return false;
                }
                // IPv6アドレスプレフィックス正当性チェック
                if (CheckIPv6AddressPrefix(ipv6_prefix, ref ErrMessage) == false)
                {
                    App.Log.Error("CheckIPv6AddressPrefix Failed", this.GetType().Name, "CheckInputParameters");
                    App.Log.Info("END false", this.GetType().Name, "CheckInputParameters");
                    return false;
                }

                // IPv6デフォルトゲートウェイ正当性チェック
                if (m_ViewData.IPv6GatewayAddressEnable == true)
                {
                    // Checked only when the IPv6 gateway is editable; otherwise its value is sent
                    // without validation.
                    if (CheckIPv6DefaultGateway(m_ViewData.IPv6GatewayAddress, ref ErrMessage) == false)
                    {
                        App.Log.Error("CheckIPv6DefaultGateway Failed", this.GetType().Name, "CheckInputParameters");
                        App.Log.Info("END false", this.GetType().Name, "CheckInputParameters");
                        return false;
                    }
                }
            }

            // IPv6 DNSアドレス
            if (m_ViewData.IPv6DNSAddressEnable && m_ViewData.IPv6DNSVisible)
            {
                // IPv6 DNSアドレス(プライマリ)変更可能な場合
                // IPv6 DNSアドレス(プライマリ)正当性チェック
                if (CheckIPv6DNS(m_ViewData.IPv6PrimaryDNSServerAddress, true, ref ErrMessage) == false)
                {
                    App.Log.Error("CheckIPv6DNS(1) Failed", this.GetType().Name, "CheckInputParameters");
                    App.Log.Info("END false", this.GetType().Name, "CheckInputParameters");
                    return false;
                }

                // IPv6 DNSアドレス(セカンダリ)変更可能な場合 (IPv6 DNSアドレス(プライマリ)未使用でも入力可能)
                // IPv6 DNSアドレス(セカンダリ)正当性チェック
                if (CheckIPv6DNS(m_ViewData.IPv6SecondaryDNSServerAddress, false, ref ErrMessage) == false)
                {
                    App.Log.Error("CheckIPv6DNS(2) Failed", this.GetType().Name, "CheckInputParameters");
                    App.Log.Info("END false", this.GetType().Name, "CheckInputParameters");
                    return false;
                }
            }

            // Reaching here means every applicable check passed. ErrMessage then holds "" from the
            // last converter that ran, or stays unchanged if no check ran.
            App.Log.Info("END true", this.GetType().Name, "CheckInputParameters");
            return true;
        }


        #region IPv6アドレス プレフィックス分割
        /// <summary>
        /// Splits at '/'. For "A/64" it sets addr to "A" and prefix to "64", and for "A/64/1" only
        /// the first two pieces are used. Text without '/' keeps the whole string as the address
        /// and sets the prefix to "0", which then goes to CheckIPv6AddressPrefix.
        /// </summary>
        private void IPv6AddressRemovePrefix(string ipv6addr, ref string addr, ref string prefix)
        {
            if (ipv6addr.IndexOf('/') != -1)
            {
                addr = ipv6addr.Split('/')[0];
                prefix = ipv6addr.Split('/')[1];
            }
            else
            {
                addr = ipv6addr;
                prefix = "0";
            }
        }
        #endregion


        private void IPv4AddressText_KeyDown(object sender, KeyEventArgs e)
        {
            // Tab is never filtered, so focus can still move out of the field.
            if (e.Key == Key.Tab)
                { return; }

            // Setting Handled stops any key that CheckIPv4AddressKey rejects from reaching the
            // text box.
            e.Handled = (!PlatformUniqueUtility.CheckIPv4AddressKey(e.Key));
        }
        private void IPv6AddressText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
                { return; }

            // The same filtering as for IPv4, but with the IPv6 key rule.
            e.Handled = (!PlatformUniqueUtility.CheckIPv6AddressKey(e.Key));
        }
        #endregion

        #region デバイス情報正当性チェック
        // デバイス名形式チェック
        private bool CheckDeviceName(string devicename, bool windows, ref string errormessage)
        {
            // Each validation wrapper follows this pattern: call CommonUtility, convert the byte
            // code to text, and return true only for code 0. The error message is overwritten even
            // on success, where it becomes "".
            CommonUtility util = new CommonUtility();
            byte errorcode = util.CheckDeviceName(m_ViewData.DeviceName, windows);
            errormessage = this.ConvertDeviceNameErrorCodeToString(errorcode, windows);
            if (errorcode != 0)
            { return false; }
            return true;
        }
        /// <summary>
        /// Codes 1 and 3 pick their WSS or non-WSS message from windows. Code 2 has a single
        /// message, and any code above 3 gives the internal-error message. For example, code 3 with
        /// windows true gives DeviceNameWSSCharLengthOverMessage.
        /// </summary>
        private string ConvertDeviceNameErrorCodeToString(byte errorcode, bool windows)
        {
            string ret;
            switch (errorcode)
            {
                case 0x00: ret = ""; break;
                case 0x01: ret = (windows ? Properties.Resources.DeviceNameWSSHeaderInvalidCharMessage :
                                          Properties.Resources.DeviceNameHeaderInvalidCharMessage); break;
                case 0x02: ret = Properties.Resources.DeviceNameInvalidCharMessage; break;
                case 0x03: ret = (windows ? Properties.Resources.DeviceNameWSSCharLengthOverMessage :
                                          Properties.Resources.DeviceNameCharLengthOverMessage); break;
                default:   ret = Properties.Resources.InternalErrorOccurredMessage; break;
            }
            return ret;
        }
        // ワークグループ形式チェック
        private bool CheckWorkGroup(string workgroup, bool windows, ref string errormessage)
        {
            CommonUtility util = new CommonUtility();
            // The workgroup rule also depends on windows, which is the WSS op-code flag from
            // CheckInputParameters.
            byte errorcode = util.CheckWorkGroup(workgroup, windows);
            errormessage = this.ConvertWorkGroupErrorCodeToString(errorcode, windows);
            if (errorcode != 0)
            { return false; }
            return true;
        }
        /// <summary>
        /// Only the length message (code 3) depends on windows. Unknown codes give the
        /// internal-error message.
        /// </summary>
        private string ConvertWorkGroupErrorCodeToString(byte errorcode, bool windows)
        {
            string ret;
            switch (errorcode)
            {
                case 0x00: ret = ""; break;
                case 0x01: ret = Properties.Resources.WorkGroupHeaderInvalidCharMessage; break;
                case 0x02: ret = Properties.Resources.WorkGroupInvalidCharMessage; break;
                case 0x03: ret = (windows ? Properties.Resources.WorkGroupWSSCharLengthOverMessage :
                                          Properties.Resources.WorkGroupCharLengthOverMessage); break;
                default:   ret = Properties.Resources.InternalErrorOccurredMessage; break;
            }
            return ret;
        }
        #endregion

        #region IPv4情報正当性チェック
        // IPv4アドレス形式&IPv4アドレス禁止値チェック
        private bool CheckIPAddress(string ipaddr, List<string> app_ipaddr, string subnetmask, string gateway, ref string errormessage)
        {
            CommonUtility util = new CommonUtility();
            // The address list, mask and gateway all go to CommonUtility, and its codes 1 to 7
            // select the messages in ConvertIPv4AddressErrorCodeToString.
            byte errorcode = util.CheckIPAddress(ipaddr, app_ipaddr, subnetmask, gateway);
            errormessage = this.ConvertIPv4AddressErrorCodeToString(errorcode);
            if (errorcode != 0)
            { return false; }
            return true;
        }
        /// <summary>
        /// Seven error codes are recognized. Anything above 7 gives the internal-error message
        /// rather than an exception.
        /// </summary>
        private string ConvertIPv4AddressErrorCodeToString(byte errorcode)
        {
            string ret;
            switch (errorcode)
            {
                case 0x00: ret = ""; break;
                case 0x01: ret = Properties.Resources.IPv4AddressInputFailedMessage; break;
                case 0x02: ret = Properties.Resources.IPv4AddressInvalidAddressMessage; break;
                case 0x03: ret = Properties.Resources.IPv4AddressSameSendAddressMessage; break;
                case 0x04: ret = Properties.Resources.IPv4AddressSameGatewayMessage; break;
                case 0x05: ret = Properties.Resources.IPv4AddressSameNetworkAddressMessage; break;
                case 0x06: ret = Properties.Resources.IPv4AddressSameBroadcastAddressMessage; break;
                case 0x07: ret = Properties.Resources.IPv4AddressDifferentGatewayNetworkMessage; break;
                default:   ret = Properties.Resources.InternalErrorOccurredMessage; break;
            }
            return ret;
        }
        // IPv4サブネットマスク形式チェック
        private bool CheckSubnetMask(string subnetmask, ref string errormessage)
        {
            CommonUtility util = new CommonUtility();
            // Runs before the gateway and address checks in CheckInputParameters.
            byte errorcode = util.CheckSubnetMask(subnetmask);
            errormessage = this.ConvertIPv4SubnetMaskErrorCodeToString(errorcode);
            if (errorcode != 0)
            { return false; }
            return true;
        }
        /// <summary>
        /// Codes 1 and 2 each have a message; any other nonzero code gives the internal-error
        /// message.
        /// </summary>
        private string ConvertIPv4SubnetMaskErrorCodeToString(byte errorcode)
        {
            string ret;
            switch (errorcode)
            {
                case 0x00: ret = ""; break;
                case 0x01: ret = Properties.Resources.IPv4SubnetMaskInputFailedMessage; break;
                case 0x02: ret = Properties.Resources.IPv4SubnetMaskInvalidAddressMessage; break;
                default:   ret = Properties.Resources.InternalErrorOccurredMessage; break;
            }
            return ret;
        }
        // IPv4デフォルトゲートウェイ正当性チェック
        private bool CheckDefaultGateway(string gateway, string subnetmask, ref string errormessage)
        {
            CommonUtility util = new CommonUtility();
            // The subnet mask is passed along with the gateway, so the gateway is judged against
            // the mask typed by the user, not the device's mask.
            byte errorcode = util.CheckDefaultGateway(gateway, subnetmask);
            errormessage = this.ConvertIPv4DefaultGatewayErrorCodeToString(errorcode);
            if (errorcode != 0)
            { return false; }
            return true;
        }
        /// <summary>
        /// Codes 2 and 3 select the network-address and broadcast-address messages named in the
        /// resources; unknown codes fall through to the internal-error message.
        /// </summary>
        private string ConvertIPv4DefaultGatewayErrorCodeToString(byte errorcode)
        {
            string ret;
            switch (errorcode)
            {
                case 0x00: ret = ""; break;
                case 0x01: ret = Properties.Resources.IPv4DefaultGatewayInputFailedMessage; break;
                case 0x02: ret = Properties.Resources.IPv4DefaultGatewaySameNetworkAddressMessage; break;
                case 0x03: ret = Properties.Resources.IPv4DefaultGatewaySameBroadcastAddressMessage; break;
                default:   ret = Properties.Resources.InternalErrorOccurredMessage; break;
            }
            return ret;
        }
        // IPv4 DNSアドレスチェック
        private bool CheckDNS(string dnsaddr, string subnetmask, bool primary, ref string errormessage)
        {
            CommonUtility util = new CommonUtility();
            // The primary flag is passed both to CommonUtility and to the converter, so the rule
            // and the message can both differ between the two slots.
            byte errorcode = util.CheckDNS(dnsaddr, subnetmask, primary);
            errormessage = this.ConvertIPv4DNSErrorCodeToString(errorcode, primary);
            if (errorcode != 0)
            { return false; }
            return true;
        }
        /// <summary>
        /// Each of the codes 1 to 3 picks its primary or secondary message from the same flag. For
        /// example, code 2 with primary false gives IPv4SecondaryDNSInvalidAddressMessage.
        /// </summary>
        private string ConvertIPv4DNSErrorCodeToString(byte errorcode, bool primary)
        {
            string ret;
            switch (errorcode)
            {
                case 0x00: ret = ""; break;
                case 0x01: ret = (primary ? Properties.Resources.IPv4PrimaryDNSInputFailedMessage :
                                            Properties.Resources.IPv4SecondaryDNSInputFailedMessage); break;
                case 0x02: ret = (primary ? Properties.Resources.IPv4PrimaryDNSInvalidAddressMessage :
                                            Properties.Resources.IPv4SecondaryDNSInvalidAddressMessage); break;
                case 0x03: ret = (primary ? Properties.Resources.IPv4PrimaryDNSSameBroadcastAddressMessage :
                                            Properties.Resources.IPv4SecondaryDNSSameBroadcastAddressMessage); break;
                default:   ret = Properties.Resources.InternalErrorOccurredMessage; break;
            }
            return ret;
        }
        #endregion

        #region IPv6情報正当性チェック
        // IPv6アドレス形式&IPv6アドレス禁止値チェック
        private bool CheckIPv6Address(string ipaddr, List<string> app_ipaddr, string gateway, List<string> dns, ref string errormessage)
        {
            CommonUtility util = new CommonUtility();
            // Receives the address with its prefix already removed, the GetIPv6Address list, the
            // gateway text, and the two-item DNS list.
            byte errorcode = util.CheckIPv6Address(ipaddr, app_ipaddr, gateway, dns);
            errormessage = this.ConvertIPv6AddressErrorCodeToString(errorcode);
            if (errorcode != 0)
            { return false; }
            return true;
        }
        /// <summary>
        /// Codes 1 to 5 have messages; anything else gives the internal-error message.
        /// </summary>
        private string ConvertIPv6AddressErrorCodeToString(byte errorcode)
        {
            string ret;
            switch (errorcode)
            {
                case 0x00: ret = ""; break;
                case 0x01: ret = Properties.Resources.IPv6AddressInputFailedMessage; break;
                case 0x02: ret = Properties.Resources.IPv6AddressInvalidAddressMessage; break;
                case 0x03: ret = Properties.Resources.IPv6AddressSameSendAddressMessage; break;
                case 0x04: ret = Properties.Resources.IPv6AddressSameGatewayMessage; break;
                case 0x05: ret = Properties.Resources.IPv6AddressSameDNSMessage; break;
                default:   ret = Properties.Resources.InternalErrorOccurredMessage; break;
            }
            return ret;
        }
        // IPv6アドレスプレフィックス形式チェック
        private bool CheckIPv6AddressPrefix(string prefix, ref string errormessage)
        {
            CommonUtility util = new CommonUtility();
            // Receives "0" when the typed address had no '/'.
            byte errorcode = util.CheckIPv6AddressPrefix(prefix);
            errormessage = this.ConvertIPv6AddressPrefixErrorCodeToString(errorcode);
            if (errorcode != 0)
            { return false; }
            return true;
        }
        /// <summary>
        /// Only code 1 has its own message.
        /// </summary>
        private string ConvertIPv6AddressPrefixErrorCodeToString(byte errorcode)
        {
            string ret;
            switch (errorcode)
            {
                case 0x00: ret = ""; break;
                case 0x01: ret = Properties.Resources.IPv6AddressPrefixInvalidPrefixMessage; break;
                default:   ret = Properties.Resources.InternalErrorOccurredMessage; break;
            }
            return ret;
        }
        // IPv6デフォルトゲートウェイ正当性チェック
        private bool CheckIPv6DefaultGateway(string gateway, ref string errormessage)
        {
            CommonUtility util = new CommonUtility();
            // Called only while IPv6GatewayAddressEnable is true.
            byte errorcode = util.CheckIPv6DefaultGateway(gateway);
            errormessage = this.ConvertIPv6DefaultGatewayErrorCodeToString(errorcode);
            if (errorcode != 0)
            { return false; }
            return true;
        }
        /// <summary>
        /// Codes 1 and 2 have messages; other nonzero codes give the internal-error message.
        /// </summary>
        private string ConvertIPv6DefaultGatewayErrorCodeToString(byte errorcode)
        {
            string ret;
            switch (errorcode)
            {
                case 0x00: ret = ""; break;
                case 0x01: ret = Properties.Resources.IPv6DefaultGatewayInputFailedMessage; break;
                case 0x02: ret = Properties.Resources.IPv6DefaultGatewayInvalidAddressMessage; break;
                default:   ret = Properties.Resources.InternalErrorOccurredMessage; break;
            }
            return ret;
        }
        // IPv6 DNSアドレスチェック
        public bool CheckIPv6DNS(string dnsaddr, bool primary, ref string errormessage)
        {
            CommonUtility util = new CommonUtility();
            // Same wrapper pattern as the others. It is called once with primary true and once
            // with false, for the two IPv6 DNS fields.
            byte errorcode = util.CheckIPv6DNS(dnsaddr, primary);
            errormessage = this.ConvertIPv6DNSErrorCodeToString(errorcode, primary);
            if (errorcode != 0)
            { return false; }
            return true;
        }
        /// <summary>
        /// Codes 1 and 2 pick their primary or secondary message from the flag; other codes give
        /// the internal-error message.
        /// </summary>
        private string ConvertIPv6DNSErrorCodeToString(byte errorcode, bool primary)
        {
            string ret;
            switch (errorcode)
            {
                case 0x00: ret = ""; break;
                case 0x01: ret = (primary ? Properties.Resources.IPv6PrimaryDNSInputFailedMessage :
                                            Properties.Resources.IPv6SecondaryDNSInputFailedMessage); break;
                case 0x02: ret = (primary ? Properties.Resources.IPv6PrimaryDNSInvalidAddressMessage :
                                            Properties.Resources.IPv6SecondaryDNSInvalidAddressMessage); break;
                default:   ret = Properties.Resources.InternalErrorOccurredMessage; break;
            }
            return ret;
        }
        #endregion




    }
}

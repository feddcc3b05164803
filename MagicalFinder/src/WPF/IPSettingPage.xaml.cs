/*
 * Shows one found device's name, workgroup, IPv4 and IPv6 settings on an editable page and sends
 * the edited values back to the device. The constructor fills the three combo boxes from the
 * device's configuration codes. InitializeViewData then derives every value and enabled flag into
 * a ViewModel, which becomes the DataContext. The check box and combo box handlers keep those
 * flags consistent while the user edits. OKButton_Click runs CheckInputParameters and then
 * NetworkParametersChange inside a ProgressWindow, and paired Check/Convert helpers turn
 * CommonUtility byte codes into resource messages. Cancel unlocks the device and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MagicalFinder.Shared;

using System.Windows.Input;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.ComponentModel;


namespace MagicalFinder.WPF
{
	public partial class IPSettingPage : Page
	{
		/// <summary>
		/// Base for the bound view model. It raises PropertyChanged with the calling member's name
		/// so the bound controls refresh. Every ViewModel setter calls it unconditionally, so
		/// assigning an unchanged value still raises the event.
		/// </summary>
		public class ViewModelBase : INotifyPropertyChanged
		{
			public event PropertyChangedEventHandler PropertyChanged;
			
			/// <summary>
			/// CallerMemberName fills propertyName with the name of the property whose setter calls
			/// this, so the setters pass no argument. With no subscriber the event field is null
			/// and nothing is raised.
			/// </summary>
			public void OnPropertyChanged([CallerMemberName]string propertyName = "")
			{
				if (PropertyChanged != null)
				{
					PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
				}
			}
		}
		
		/// <summary>
		/// Page state bound in the XAML. Text values bind to text boxes, *Enable flags to
		/// IsEnabled, *Visible flags to Visibility, and the *Index values to combo box
		/// SelectedIndex. The event handlers below change these properties directly, and the
		/// bindings carry the changes to the controls.
		/// </summary>
		public class ViewModel : ViewModelBase
		{
			private ImageSource _DeviceIcon;
			public ImageSource DeviceIcon
			{
				get { return _DeviceIcon; }
				set { _DeviceIcon = value; OnPropertyChanged(); }
			}
			
			private bool _DeviceNameEnable;
			public bool DeviceNameEnable
			{
				get { return _DeviceNameEnable; }
				set { _DeviceNameEnable = value; OnPropertyChanged(); }
			}
			
			private String _DeviceName;
			public String DeviceName
			{
				get { return _DeviceName; }
				set { _DeviceName = value; OnPropertyChanged(); }
			}
			
			private String _DeviceWorkGroup;
			public String DeviceWorkGroup
			{
				get { return _DeviceWorkGroup; }
				set { _DeviceWorkGroup = value; OnPropertyChanged(); }
			}
			
			private bool _IPv4Visible;
			public bool IPv4Visible
			{
				get { return _IPv4Visible; }
				set { _IPv4Visible = value; OnPropertyChanged(); }
			}
			
			private bool _IPv4DHCPVisible;
			public bool IPv4DHCPVisible
			{
				get { return _IPv4DHCPVisible; }
				set { _IPv4DHCPVisible = value; OnPropertyChanged(); }
			}
			
			private bool _IPv4DHCPEnable;
			public bool IPv4DHCPEnable
			{
				get { return _IPv4DHCPEnable; }
				set { _IPv4DHCPEnable = value; OnPropertyChanged(); }
			}
			
			private bool _IPv4DHCP;
			public bool IPv4DHCP
			{
				get { return _IPv4DHCP; }
				set { _IPv4DHCP = value; OnPropertyChanged(); }
			}
			
			private bool _IPv4AddressEnable;
			public bool IPv4AddressEnable
			{
				get { return _IPv4AddressEnable; }
				set { _IPv4AddressEnable = value; OnPropertyChanged(); }
			}
			
			private String _IPv4Address;
			public String IPv4Address
			{
				get { return _IPv4Address; }
				set { _IPv4Address = value; OnPropertyChanged(); }
			}
			
			private String _IPv4SubnetMask;
			public String IPv4SubnetMask
			{
				get { return _IPv4SubnetMask; }
				set { _IPv4SubnetMask = value; OnPropertyChanged(); }
			}
			
			private bool _IPv4DefaultGatewayEnable;
			public bool IPv4DefaultGatewayEnable
			{
				get { return _IPv4DefaultGatewayEnable; }
				set { _IPv4DefaultGatewayEnable = value; OnPropertyChanged(); }
			}
			
			private String _IPv4DefaultGateway;
			public String IPv4DefaultGateway
			{
				get { return _IPv4DefaultGateway; }
				set { _IPv4DefaultGateway = value; OnPropertyChanged(); }
			}
			
			private bool _IPv4DNSVisible;
			public bool IPv4DNSVisible
			{
				get { return _IPv4DNSVisible; }
				set { _IPv4DNSVisible = value; OnPropertyChanged(); }
			}
			
			private bool _IPv4DNSEnable;
			public bool IPv4DNSEnable
			{
				get { return _IPv4DNSEnable; }
				set { _IPv4DNSEnable = value; OnPropertyChanged(); }
			}
			
			private bool _IPv4DNSAddressEnable;
			public bool IPv4DNSAddressEnable
			{
				get { return _IPv4DNSAddressEnable; }
				set { _IPv4DNSAddressEnable = value; OnPropertyChanged(); }
			}
			
			/// <summary>
			/// Selected row of IPv4DNSComboBox. Row 0 is the fixed-setting entry; row 1 is the DHCP
			/// entry, which exists only when the device's IPv4 DNS configuration code is not 1.
			/// </summary>
			private int _IPv4DNSIndex;
			public int IPv4DNSIndex
			{
				get { return _IPv4DNSIndex; }
				set { _IPv4DNSIndex = value; OnPropertyChanged(); }
			}
			
			private String _IPv4PrimaryDNSServerAddress;
			public String IPv4PrimaryDNSServerAddress
			{
				get { return _IPv4PrimaryDNSServerAddress; }
				set { _IPv4PrimaryDNSServerAddress = value; OnPropertyChanged(); }
			}
			
			private String _IPv4SecondaryDNSServerAddress;
			public String IPv4SecondaryDNSServerAddress
			{
				get { return _IPv4SecondaryDNSServerAddress; }
				set { _IPv4SecondaryDNSServerAddress = value; OnPropertyChanged(); }
			}
			
			private bool _IPv6Visible;
			public bool IPv6Visible
			{
				get { return _IPv6Visible; }
				set { _IPv6Visible = value; OnPropertyChanged(); }
			}
			
			private String _IPv6LinkLocalAddress;
			public String IPv6LinkLocalAddress
			{
				get { return _IPv6LinkLocalAddress; }
				set { _IPv6LinkLocalAddress = value; OnPropertyChanged(); }
			}
			
			private bool _IPv6DHCPVisible;
			public bool IPv6DHCPVisible
			{
				get { return _IPv6DHCPVisible; }
				set { _IPv6DHCPVisible = value; OnPropertyChanged(); }
			}
			
			private bool _IPv6DHCPEnable;
			public bool IPv6DHCPEnable
			{
				get { return _IPv6DHCPEnable; }
				set { _IPv6DHCPEnable = value; OnPropertyChanged(); }
			}
			
			private bool _IPv6AddressEnable;
			public bool IPv6AddressEnable
			{
				get { return _IPv6AddressEnable; }
				set { _IPv6AddressEnable = value; OnPropertyChanged(); }
			}
			
			/// <summary>
			/// Selected row of IPv6ComboBox. Row 0 is the no-setting entry and row 1 the static
			/// entry in every list the constructor builds; rows 2 and 3 depend on the device's IPv6
			/// configuration code.
			/// </summary>
			private int _IPv6AddressIndex;
			public int IPv6AddressIndex
			{
				get { return _IPv6AddressIndex; }
				set { _IPv6AddressIndex = value; OnPropertyChanged(); }
			}
			
			private String _IPv6GlobalAddress;
			public String IPv6GlobalAddress
			{
				get { return _IPv6GlobalAddress; }
				set { _IPv6GlobalAddress = value; OnPropertyChanged(); }
			}
			
			private bool _IPv6GatewayAddressEnable;
			public bool IPv6GatewayAddressEnable
			{
				get { return _IPv6GatewayAddressEnable; }
				set { _IPv6GatewayAddressEnable = value; OnPropertyChanged(); }
			}
			
			private String _IPv6GatewayAddress;
			public String IPv6GatewayAddress
			{
				get { return _IPv6GatewayAddress; }
				set { _IPv6GatewayAddress = value; OnPropertyChanged(); }
			}
			
			private bool _IPv6DNSVisible;
			public bool IPv6DNSVisible
			{
				get { return _IPv6DNSVisible; }
				set { _IPv6DNSVisible = value; OnPropertyChanged(); }
			}
			
			private bool _IPv6DNSEnable;
			public bool IPv6DNSEnable
			{
				get { return _IPv6DNSEnable; }
				set { _IPv6DNSEnable = value; OnPropertyChanged(); }
			}
			
			private bool _IPv6DNSAddressEnable;
			public bool IPv6DNSAddressEnable
			{
				get { return _IPv6DNSAddressEnable; }
				set { _IPv6DNSAddressEnable = value; OnPropertyChanged(); }
			}
			
			/// <summary>
			/// Selected row of IPv6DNSComboBox: 0 no setting, 1 fixed, 2 DHCP (present only when
			/// the device's IPv6 DNS code is not 1). NetworkParametersChange sends this index
			/// unchanged as the DNS code.
			/// </summary>
			private int _IPv6DNSIndex;
			public int IPv6DNSIndex
			{
				get { return _IPv6DNSIndex; }
				set { _IPv6DNSIndex = value; OnPropertyChanged(); }
			}
			
			private String _IPv6PrimaryDNSServerAddress;
			public String IPv6PrimaryDNSServerAddress
			{
				get { return _IPv6PrimaryDNSServerAddress; }
				set { _IPv6PrimaryDNSServerAddress = value; OnPropertyChanged(); }
			}
			
			private String _IPv6SecondaryDNSServerAddress;
			public String IPv6SecondaryDNSServerAddress
			{
				get { return _IPv6SecondaryDNSServerAddress; }
				set { _IPv6SecondaryDNSServerAddress = value; OnPropertyChanged(); }
			}
		}
		

		/// <summary>
		/// Created once by InitializeViewData. Every handler reads it without a null check.
		/// </summary>
		private ViewModel m_ViewData;
		/// <summary>
		/// Kept from the constructor only to be passed on to CommunicationHelper.NetworkSetup.
		/// </summary>
		private string AUTHPassword;
		/// <summary>
		/// The device being edited. Its fields are the baseline for the initial view, the no-change
		/// test, the IPv6 code remapping and the unlock on cancel.
		/// </summary>
		private FindDeviceInfo SelectedDevice;
		
		/// <summary>
		/// Builds the ViewModel from the selected device's raw codes and makes it the DataContext.
		/// The combo boxes must already hold their items, so this runs last in the constructor.
		/// </summary>
		private void InitializeViewData()
		{
			App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

			var apfpUtility = new APFPUtility();
			var deviceiconimage = new BitmapImage();
			deviceiconimage.BeginInit();
			// The icon is loaded from a relative URI taken from the device record; BeginInit and
			// EndInit bracket the property setup of the BitmapImage.
			deviceiconimage.UriSource = new Uri( this.SelectedDevice.APFP_DeviceIconFile, UriKind.Relative);
			deviceiconimage.EndInit();

			// In the expressions below && binds tighter than ||. For a ProtocolVer2 device,
			// IPv4AddressEnable is cfg==2 || (cfg==3 && flags==1): cfg 2 with flags 0 gives true,
			// while cfg 3 with flags 0 gives false. IPv4DHCP is true unless cfg is 2 or flags is
			// 1; for example, cfg 3 with flags 0 starts the DHCP box checked. The IPv6 gateway is
			// editable only when the op code allows a gateway and the IPv6 address itself is
			// editable.
			this.m_ViewData = new ViewModel()
				{
					DeviceIcon = deviceiconimage,
					DeviceNameEnable = apfpUtility.GetDeviceNameEnable(SelectedDevice.apfp_op),
					DeviceName = this.SelectedDevice.APFP_DeviceName,
					DeviceWorkGroup = this.SelectedDevice.APFP_DeviceWorkGroup,
					IPv4Visible = SelectedDevice.APFP_IPv4Visible,
					IPv4DHCPVisible = apfpUtility.GetDHCPVisible(SelectedDevice.apfp_op),
					IPv4DHCPEnable = (SelectedDevice.ProtocolVer2 == false) || (SelectedDevice.apfp_ipv4_cfg == 3),
					IPv4DHCP = ((SelectedDevice.apfp_ipv4_cfg != 2) && (SelectedDevice.apfp_flags != 1)),
					IPv4AddressEnable = (SelectedDevice.ProtocolVer2 == false) ? (SelectedDevice.apfp_flags == 1)
						: ((SelectedDevice.apfp_ipv4_cfg == 2) || (SelectedDevice.apfp_ipv4_cfg == 3) && (SelectedDevice.apfp_flags == 1)),
					IPv4Address = this.SelectedDevice.apfp_dev_addr,
					IPv4SubnetMask = this.SelectedDevice.apfp_dev_mask,
					IPv4DefaultGatewayEnable = (SelectedDevice.ProtocolVer2 == false) ? (apfpUtility.GetDefaultGatewayEnable(SelectedDevice.apfp_op) && (SelectedDevice.apfp_flags == 1))
						: (apfpUtility.GetDefaultGatewayEnable(SelectedDevice.apfp_op) && ((SelectedDevice.apfp_ipv4_cfg == 2) || (SelectedDevice.apfp_ipv4_cfg == 3) && (SelectedDevice.apfp_flags == 1))),
					IPv4DefaultGateway = this.SelectedDevice.apfp_dev_gw,
					IPv4DNSVisible = (SelectedDevice.apfp_ipv4_dns_on && (SelectedDevice.apfp_ipv4_dns_cfg != 0)),
					IPv4DNSEnable = (((SelectedDevice.apfp_ipv4_cfg == 2) || (SelectedDevice.apfp_ipv4_cfg == 3)) && (SelectedDevice.apfp_ipv4_dns_cfg != 0)),
					IPv4DNSIndex = apfpUtility.GetIPv4DNSIndex(SelectedDevice.apfp_ipv4_dns_cfg, SelectedDevice.apfp_ipv4_dns_set_flag),
					IPv4DNSAddressEnable = ((SelectedDevice.apfp_ipv4_dns_cfg != 0) && (SelectedDevice.apfp_ipv4_dns_set_flag == 2)),
					IPv4PrimaryDNSServerAddress = this.SelectedDevice.apfp_ipv4_dns_primary_dns_addr,
					IPv4SecondaryDNSServerAddress = this.SelectedDevice.apfp_ipv4_dns_secondary_dns_addr,
					IPv6Visible = (SelectedDevice.apfp_ipv6_on && SelectedDevice.APFP_IPv6Visible),
					IPv6LinkLocalAddress = this.SelectedDevice.apfp_ipv6_link_local_addr,
					IPv6DHCPVisible = apfpUtility.GetDHCPVisible(SelectedDevice.apfp_op),
					IPv6DHCPEnable = (SelectedDevice.apfp_ipv6_cfg != 1),
					IPv6AddressIndex = apfpUtility.GetIPv6AddressIndex(SelectedDevice.apfp_ipv6_cfg, SelectedDevice.apfp_ipv6_set_flag, SelectedDevice.apfp_op),
					IPv6AddressEnable = apfpUtility.GetIPv6AddressEnable(SelectedDevice.apfp_ipv6_cfg, SelectedDevice.apfp_ipv6_set_flag),
					IPv6GlobalAddress = this.SelectedDevice.apfp_ipv6_global_addr,
					IPv6GatewayAddressEnable = apfpUtility.GetDefaultGatewayEnable(SelectedDevice.apfp_op) && apfpUtility.GetIPv6AddressEnable(SelectedDevice.apfp_ipv6_cfg, SelectedDevice.apfp_ipv6_set_flag),
					IPv6GatewayAddress = this.SelectedDevice.apfp_ipv6_gateway_addr,
					IPv6DNSVisible = (SelectedDevice.apfp_ipv6_dns_on && (SelectedDevice.apfp_ipv6_dns_cfg != 0)),
					IPv6DNSEnable = (SelectedDevice.apfp_ipv6_cfg != 1),
					IPv6DNSIndex = apfpUtility.GetIPv6DNSIndex(SelectedDevice.apfp_ipv6_dns_cfg, SelectedDevice.apfp_ipv6_dns_set_flag),
					IPv6DNSAddressEnable = ((SelectedDevice.apfp_ipv6_dns_cfg == 2) && (SelectedDevice.apfp_ipv6_dns_set_flag == 1)),
					IPv6PrimaryDNSServerAddress = this.SelectedDevice.apfp_ipv6_dns_primary_dns_addr,
					IPv6SecondaryDNSServerAddress = this.SelectedDevice.apfp_ipv6_dns_secondary_dns_addr
				};

			// Setting DataContext activates all bindings at once, so the bound indexes select rows
			// that already exist. A bound DHCP value of true also raises IPv4DHCP_Checked, which
			// overwrites the address, gateway and DNS flags computed above. The combo
			// SelectionChanged handlers can run in the same way and adjust their flags.
			this.DataContext = this.m_ViewData;

			App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
		}
		
		/// <summary>
		/// Fills the combo boxes from the device's configuration codes and then binds the view. Any
		/// exception is logged and swallowed. The page is then shown with whatever was built before
		/// the failure, possibly with no view model.
		/// </summary>
		public IPSettingPage(FindDeviceInfo SelectedDevice, string AUTHPassword)
		{
			App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

			try
			{
				InitializeComponent();

				this.AUTHPassword = AUTHPassword;

				this.SelectedDevice = SelectedDevice;
				// A device IPv4 DNS code of 1 gets only the fixed entry, so IPv4DNSIndex can only
				// be 0. Any other code also offers DHCP at row 1.
				if (this.SelectedDevice.apfp_ipv4_dns_cfg == 1)
				{
					IPv4DNSComboBox.Items.Add(Properties.Resources.DNSFixedSettingText);
				}
				else
				{
					IPv4DNSComboBox.Items.Add(Properties.Resources.DNSFixedSettingText);
					IPv4DNSComboBox.Items.Add(Properties.Resources.DNSDHCPText);
				}
				var apfpUtility = new APFPUtility();
				// Only the default branch below uses this value.
				var autoipv6only = apfpUtility.GetAutoIPv6Only(SelectedDevice.apfp_op);
				// Rows 0 and 1 are always no-setting and static; the later rows depend on the
				// code. For example, code 4 lists no-setting, static and DHCPv6 on, and
				// NetworkParametersChange sends row 2 of that list as code 3.
				switch (this.SelectedDevice.apfp_ipv6_cfg)
				{
					case 2:
						IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6NoSettingText);
						IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6StaticText);
						break;
					case 3:
						IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6NoSettingText);
						IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6StaticText);
						IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6StatelessAutoIPText);
						break;
					case 4:
						IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6NoSettingText);
						IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6StaticText);
						IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6ONText);
						break;
					default:
						IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6NoSettingText);
						IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6StaticText);
		        		// If the op code allows auto IPv6 only, or the IPv6 set flag is 4, the
		        		// list gets a single auto-IP row at index 2. Otherwise it gets stateless
		        		// auto-IP at row 2 and DHCPv6 on at row 3.
		        		if (autoipv6only || (this.SelectedDevice.apfp_ipv6_set_flag == 4)) {
							IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6AutoIPText);
						} else {
							IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6StatelessAutoIPText);
							IPv6ComboBox.Items.Add(Properties.Resources.DHCPv6ONText);
						}
						break;
				}
				// Same pattern as the IPv4 DNS list: code 1 leaves out the DHCP row, so only rows
				// 0 (no setting) and 1 (fixed) exist.
				if (this.SelectedDevice.apfp_ipv6_dns_cfg == 1)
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

				// Runs after all items are added, so the SelectedIndex bindings land on existing
				// rows.
				InitializeViewData();
			}
			catch (Exception ex)
			{
				App.Log.Error(ex.ToString(), GetType().Name, MethodInfo.GetCurrentMethod().Name);
			}

			App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
		}
		
		/// <summary>
		/// Opens the help file. A failure is only logged and the page stays as it is.
		/// </summary>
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
		/// Toggles the information window. If one is already open it is closed; otherwise a new one
		/// is opened. Only the first open instance is looked for.
		/// </summary>
		private void TerminalInfoButton_Click(object sender, RoutedEventArgs e)
		{
			App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

			var opened_window = Application.Current.Windows.OfType<IPInformationWindow>().FirstOrDefault();

			if (opened_window == null)
			{
				var IPWindow = new IPInformationWindow();
				var MainWin = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
				if (MainWin != null)
				{
					IPWindow.WindowStartupLocation = WindowStartupLocation.Manual;
					IPWindow.Top = MainWin.Top;
					// The new window's left edge is placed at the main window's right edge,
					// aligned with its top. Without a main window it opens at its default
					// position.
					IPWindow.Left = MainWin.Left + MainWin.Width;
				}
				IPWindow.Show();
			}
			else
			{
				opened_window.Close();
			}

			App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
		}
		
		/// <summary>
		/// Navigates the hosting frame to a new VersionPage. Errors, for example when no
		/// NavigationService exists, are logged.
		/// </summary>
		private void VersionButton_Click(object sender, RoutedEventArgs e)
		{
			App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

			try
			{
				var verPage = new VersionPage();
				NavigationService.Navigate(verPage);
			}
			catch (Exception ex)
			{
				App.Log.Error(ex.ToString(), GetType().Name, MethodInfo.GetCurrentMethod().Name);
			}

			App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
		}
		
		/// <summary>
		/// This also runs when the binding sets the box to true, including at the initial
		/// DataContext assignment. With DHCP on, the address and gateway become read-only. The DNS
		/// mode combo is enabled only if the DNS section is shown; otherwise its flag is left as it
		/// was.
		/// </summary>
		private void IPv4DHCP_Checked(object sender, RoutedEventArgs e)
		{
			App.Log.Trace("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

			this.m_ViewData.IPv4AddressEnable = false;
			this.m_ViewData.IPv4DefaultGatewayEnable = false;

			App.Log.Trace("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
			
			if (this.m_ViewData.IPv4DNSVisible == true)
			{
				this.m_ViewData.IPv4DNSEnable = true;
			}
		}

		/// <summary>
		/// Turning DHCP off makes the address editable, and the gateway editable only if the op
		/// code allows a gateway. A shown DNS section is forced to row 0 (fixed) and locked, so a
		/// static IPv4 address is always paired with the fixed DNS entry. That index change in turn
		/// raises IPv4DNS_SelectionChanged, which opens the DNS address boxes.
		/// </summary>
		private void IPv4DHCP_Unchecked(object sender, RoutedEventArgs e)
		{
			App.Log.Trace("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

			this.m_ViewData.IPv4AddressEnable = true;
			var apfpUtility = new APFPUtility();
			this.m_ViewData.IPv4DefaultGatewayEnable = apfpUtility.GetDefaultGatewayEnable(SelectedDevice.apfp_op);

			App.Log.Trace("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
			
			if (this.m_ViewData.IPv4DNSVisible == true)
			{
				this.m_ViewData.IPv4DNSIndex = 0;
				this.m_ViewData.IPv4DNSEnable = false;
			}
		}

		/// <summary>
		/// Row 0 (fixed) opens the DNS address boxes and any other row closes them. The handler
		/// reads the bound index, so it relies on the binding having already written the new
		/// selection into the view model.
		/// </summary>
		private void IPv4DNS_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			App.Log.Trace("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

			if (this.m_ViewData.IPv4DNSIndex == 0)
			{
				this.m_ViewData.IPv4DNSAddressEnable = true;
			}
			else
			{
				this.m_ViewData.IPv4DNSAddressEnable = false;
			}

			App.Log.Trace("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
		}
		
		/// <summary>
		/// Row 1 (static) opens the global address, opens the gateway if the op code allows it, and
		/// forces DNS to row 1 (fixed) with the DNS combo locked. Row 0 closes address and gateway
		/// and forces DNS to row 0, also locked. Rows 2 and above close address and gateway but let
		/// the user choose the DNS mode. Changing IPv6DNSIndex raises IPv6DNS_SelectionChanged when
		/// the value actually changes.
		/// </summary>
		private void IPv6_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			App.Log.Trace("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

			if (this.m_ViewData.IPv6AddressIndex == 1)
			{
				this.m_ViewData.IPv6AddressEnable = true;
				var apfpUtility = new APFPUtility();
				this.m_ViewData.IPv6GatewayAddressEnable = apfpUtility.GetDefaultGatewayEnable(SelectedDevice.apfp_op);
				this.m_ViewData.IPv6DNSIndex = 1;
				this.m_ViewData.IPv6DNSEnable = false;
			}
			else
			{
				this.m_ViewData.IPv6AddressEnable = false;
				this.m_ViewData.IPv6GatewayAddressEnable = false;
				if (this.m_ViewData.IPv6AddressIndex == 0)
				{
					this.m_ViewData.IPv6DNSIndex = 0;
					this.m_ViewData.IPv6DNSEnable = false;
				}
				else
				{
					this.m_ViewData.IPv6DNSEnable = true;
				}
			}

			App.Log.Trace("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
		}
		
		/// <summary>
		/// Row 1 (fixed) opens the DNS address boxes. Row 0 also pulls the address mode back to row
		/// 0 when IPv6 is shown, which re-enters IPv6_SelectionChanged. That handler sets the DNS
		/// index to 0 again; the value is unchanged, so the control raises no further selection
		/// change and the chain stops.
		/// </summary>
		private void IPv6DNS_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			App.Log.Trace("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

			if (this.m_ViewData.IPv6DNSIndex == 1)
			{
				this.m_ViewData.IPv6DNSAddressEnable = true;
			}
			else if (this.m_ViewData.IPv6DNSIndex == 0)
			{
				if (this.m_ViewData.IPv6Visible == true && this.m_ViewData.IPv6AddressIndex != 0)
				{
					this.m_ViewData.IPv6AddressIndex = 0;
				}
				this.m_ViewData.IPv6DNSAddressEnable = false;
			}
			else
			{
				this.m_ViewData.IPv6DNSAddressEnable = false;
			}

			App.Log.Trace("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
		}

		/// <summary>
		/// Asks for confirmation when a device with a WSS op code is renamed. It then validates and
		/// sends the settings inside a ProgressWindow and reports the outcome after the dialog
		/// closes. On success it leaves the page and sets App.FindingDevice.
		/// </summary>
		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

			try
			{
				var apfpUtility = new APFPUtility();
				// The comparison is with the name the device reported, so only an actual rename
				// asks. Answering No returns before anything is validated or sent.
				if (apfpUtility.IsWSSOperationCode(SelectedDevice.apfp_op) &&
					SelectedDevice.APFP_DeviceName != this.m_ViewData.DeviceName)
				{
					if (MessageBox.Show(Properties.Resources.DeviceNameChangeMessage, Properties.Resources.ApplicationName,
										MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
					{
						return;
					}
				}

				// The action passed to ProgressWindow writes these locals, and the code after
				// ShowDialog reads them. Both success flags start false, so an exception thrown
				// inside the action is reported as a failure.
				String ErrMessage = null;
				bool bInputSuccess = false;
				bool bSetupSuccess = false;
				byte apfp_authstatus = 0;
				var progress = new ProgressWindow(Properties.Resources.NetworkSettingMessage, new Action(() =>
				{
					App.Log.Info("Task START", GetType().Name, "OKButton_Click");
	
					try
					{
						/*	ツールからの入力に対して入力許容範囲のチェックを行う	*/
						bInputSuccess = CheckInputParameters(ref ErrMessage);
						
						if (bInputSuccess)
						{
							// Wait blocks the action until the async send finishes. An exception
							// inside the send surfaces as an AggregateException, which the catch
							// below logs, leaving bSetupSuccess false.
							Task<CommunicationHelper.NetworkSetupResult> networkSetup = this.NetworkParametersChange();
							networkSetup.Wait();
							bSetupSuccess = networkSetup.Result.SetupSuccess;
							apfp_authstatus = networkSetup.Result.AuthStatus;

							// After validation passes, ErrMessage is non-empty only when
							// CheckInputParameters kept a soft warning: the IPv4 gateway-network
							// result or IPv6 code 7. That warning is shown after the send, not
							// instead of it.
							if (!String.IsNullOrEmpty(ErrMessage))
							{
								MessageBox.Show(ErrMessage, Properties.Resources.ApplicationName,
												MessageBoxButton.OK, MessageBoxImage.Error);
							}
						}
					}
					catch (Exception ex)
					{
						App.Log.Error(ex.ToString(), GetType().Name, "OKButton_Click");
					}
					
					App.Log.Info("Task END", GetType().Name, "OKButton_Click");
				}))
	    		{
	    			Owner = Window.GetWindow(this)
	    		};

	    		// Widens the progress window by 100 units and centers it on the page's window.
	    		// ShowDialog blocks this handler until the window closes.
	    		progress.Width = progress.Width + 100;
	    		progress.WindowStartupLocation = WindowStartupLocation.CenterOwner;
	    		progress.ShowDialog();
				
	    		// Input errors are reported before send failures. ErrMessage holds the text of the
	    		// check that failed, or the no-change message.
	    		if (bInputSuccess == false)
	    		{
	    			MessageBox.Show(ErrMessage, Properties.Resources.ApplicationName,
	    			                MessageBoxButton.OK, MessageBoxImage.Error);
	    		}
	    		else if (bSetupSuccess == false)
	    		{
	    			MessageBox.Show(Properties.Resources.NetworkSettingFailedMessage, Properties.Resources.ApplicationName,
	    			                MessageBoxButton.OK, MessageBoxImage.Error);
	    		}
				else
				{
		           	// On success the cached authenticated device is cleared. The message depends
		           	// on the returned auth status: the generic success text, or the text
		           	// ConvertAuthStatusString gives for that status.
		           	App.AuthenticatedDevice = null;
		           	string final_message = null;

		           	if (apfpUtility.IsSuccessAuthStatus(apfp_authstatus))
		           	{
						final_message = Properties.Resources.NetworkSettingSuccessMessage;
					}
					else
					{
						final_message = PlatformUniqueUtility.ConvertAuthStatusString(apfp_authstatus);
					}

					MessageBox.Show(final_message, Properties.Resources.ApplicationName,
					                MessageBoxButton.OK, MessageBoxImage.Information);
		            // Removes the back entry for the page that led here, goes back one step
		            // further, and then removes the newest back entry there as well.
		            NavigationService.RemoveBackEntry();
					NavigationService.GoBack();
		            NavigationService.RemoveBackEntry();
		            App.FindingDevice = true;
				}
			}
			catch (Exception ex)
			{
				App.Log.Error(ex.ToString(), GetType().Name, MethodInfo.GetCurrentMethod().Name);
			}

			App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
		}
		
		/// <summary>
		/// Clears the authenticated device and unlocks the device inside a ProgressWindow. It then
		/// returns to the previous page and removes the back entry behind it. Unlock errors are
		/// logged inside the action and do not stop the navigation.
		/// </summary>
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

			try
			{
				App.AuthenticatedDevice = null;
				var progress = new ProgressWindow(Properties.Resources.DeviceUnlockingMessage, new Action(() =>
				{
					App.Log.Info("Task START", GetType().Name, "CancelButton_Click");
	
					try
					{
						CommunicationHelper.DeviceUnlock(SelectedDevice);
					}
					catch (Exception ex)
					{
						App.Log.Error(ex.ToString(), GetType().Name, "CancelButton_Click");
					}
					
					App.Log.Info("Task END", GetType().Name, "CancelButton_Click");
				}))
	    		{
		    		Owner = Window.GetWindow(this),
					WindowStartupLocation = WindowStartupLocation.CenterOwner
	    		};
				progress.ShowDialog();
				NavigationService.GoBack();
				NavigationService.RemoveBackEntry();
			}
			catch (Exception ex)
			{
				App.Log.Error(ex.ToString(), GetType().Name, MethodInfo.GetCurrentMethod().Name);
			}

			App.Log.Info("END", GetType().Name, MethodInfo.GetCurrentMethod().Name);
		}

		/// <summary>
		/// Turns the view model into the arguments of CommunicationHelper.NetworkSetup, converting
		/// the DHCP box and the combo rows into device codes, and returns its result. It does no
		/// validation of its own; OKButton_Click calls it only after CheckInputParameters has
		/// passed. A checked DHCP box becomes flag 0 and an unchecked one flag 1, the value
		/// InitializeViewData reads as a static setting.
		/// </summary>
		private async Task<CommunicationHelper.NetworkSetupResult> NetworkParametersChange()
		{
			App.Log.Info("START", GetType().Name, "NetworkParametersChange");

			// 要求ビットの自動計算
			byte apfp_flags = (byte)(this.m_ViewData.IPv4DHCP ? 0 : 1);
			
			// The name is sent joined to the workgroup. With APFP_WorkGroup true, name PRN and
			// workgroup WG become "PRN@WG"; with false they become "PRN?WG".
			String apfp_dev_name = this.m_ViewData.DeviceName;
			if (SelectedDevice.APFP_WorkGroup == true)
			{
				apfp_dev_name = string.Format("{0}@{1}", this.m_ViewData.DeviceName, this.m_ViewData.DeviceWorkGroup);
			}
			else if (SelectedDevice.APFP_WorkGroup == false)
			{
				apfp_dev_name = string.Format("{0}?{1}", this.m_ViewData.DeviceName, this.m_ViewData.DeviceWorkGroup);
			}
			else
			{
				apfp_dev_name = this.m_ViewData.DeviceName;
			}
			
			// The IPv6 combo row is sent as the configuration code, except in the two cases below
			// where a row's entry does not match its index.
			byte apfp_ipv6_cfg = (byte)this.m_ViewData.IPv6AddressIndex;
		    // A code-4 device lists DHCPv6 on at row 2, which is sent as 3.
		    if ((SelectedDevice.apfp_ipv6_cfg == 4) && (this.m_ViewData.IPv6AddressIndex == 2))
		    {
		       apfp_ipv6_cfg = 3;
		    }
		    // A code-5 device with set flag 4 lists the single auto-IP entry at row 2, which is
		    // sent as 4.
		    if ((SelectedDevice.apfp_ipv6_cfg == 5) && (SelectedDevice.apfp_ipv6_set_flag == 4) && (this.m_ViewData.IPv6AddressIndex == 2))
		    {
		       apfp_ipv6_cfg = 4;
		    }
			    
			// IPv4 DNS rows are reversed into codes: row 0 (fixed) becomes 2 and row 1 (DHCP)
			// becomes 1. Any other index leaves 0.
			byte apfp_ipv4_dns_cfg = 0;
		    if (this.m_ViewData.IPv4DNSIndex == 0)
		    {
		       apfp_ipv4_dns_cfg = 2;
		    }
		    else if (this.m_ViewData.IPv4DNSIndex == 1)
		    {
		    	apfp_ipv4_dns_cfg = 1;
		    }
		    
		    // IPv6 DNS rows map directly to codes 0, 1 and 2.
		    byte apfp_ipv6_dns_cfg = (byte)(this.m_ViewData.IPv6DNSIndex);
			
			// The awaited result carries SetupSuccess and AuthStatus, which OKButton_Click reads.
			var fd_res = await CommunicationHelper.NetworkSetup(SelectedDevice, AUTHPassword,
		       			apfp_flags,
		       			this.m_ViewData.IPv4Address, this.m_ViewData.IPv4SubnetMask, this.m_ViewData.IPv4DefaultGateway,
		       			apfp_dev_name,
		       			apfp_ipv6_cfg, this.m_ViewData.IPv6GlobalAddress, this.m_ViewData.IPv6GatewayAddress,
		       			apfp_ipv4_dns_cfg, this.m_ViewData.IPv4PrimaryDNSServerAddress, this.m_ViewData.IPv4SecondaryDNSServerAddress,
		       			apfp_ipv6_dns_cfg, this.m_ViewData.IPv6PrimaryDNSServerAddress, this.m_ViewData.IPv6SecondaryDNSServerAddress);

			App.Log.Info("END", GetType().Name, "NetworkParametersChange");
			
			return fd_res;

		}

		/// <summary>
		/// Returns true only when every edited value equals what the device reported. The combo
		/// indexes are recomputed with the same APFPUtility calls InitializeViewData used. Strings
		/// are compared by value with ==, so null and an empty string count as different. Values
		/// are compared even when their controls are disabled or hidden.
		/// </summary>
		private bool CheckSameInputParameters()
		{
			var apfpUtility = new APFPUtility();
			
			//デバイス名・ワークグループ
			if (this.m_ViewData.DeviceName == SelectedDevice.APFP_DeviceName &&
				this.m_ViewData.DeviceWorkGroup == SelectedDevice.APFP_DeviceWorkGroup &&
				//IPv4各種
				this.m_ViewData.IPv4DHCP == !(SelectedDevice.apfp_flags == 1) &&
				this.m_ViewData.IPv4Address == SelectedDevice.apfp_dev_addr &&
				this.m_ViewData.IPv4SubnetMask == SelectedDevice.apfp_dev_mask &&
				this.m_ViewData.IPv4DefaultGateway == SelectedDevice.apfp_dev_gw &&
				this.m_ViewData.IPv4DNSIndex == apfpUtility.GetIPv4DNSIndex(SelectedDevice.apfp_ipv4_dns_cfg, SelectedDevice.apfp_ipv4_dns_set_flag) &&
				this.m_ViewData.IPv4PrimaryDNSServerAddress == SelectedDevice.apfp_ipv4_dns_primary_dns_addr &&
				this.m_ViewData.IPv4SecondaryDNSServerAddress == SelectedDevice.apfp_ipv4_dns_secondary_dns_addr &&
				//IPv6各種
			    this.m_ViewData.IPv6AddressIndex == apfpUtility.GetIPv6AddressIndex(SelectedDevice.apfp_ipv6_cfg, SelectedDevice.apfp_ipv6_set_flag, SelectedDevice.apfp_op) &&
			    this.m_ViewData.IPv6GlobalAddress == SelectedDevice.apfp_ipv6_global_addr &&
			    this.m_ViewData.IPv6GatewayAddress == SelectedDevice.apfp_ipv6_gateway_addr &&
			    this.m_ViewData.IPv6DNSIndex == apfpUtility.GetIPv6DNSIndex(SelectedDevice.apfp_ipv6_dns_cfg, SelectedDevice.apfp_ipv6_dns_set_flag) &&
			    this.m_ViewData.IPv6PrimaryDNSServerAddress == SelectedDevice.apfp_ipv6_dns_primary_dns_addr &&
			    this.m_ViewData.IPv6SecondaryDNSServerAddress == SelectedDevice.apfp_ipv6_dns_secondary_dns_addr)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Runs the checks in a fixed order and stops at the first hard failure, leaving that
		/// check's message in ErrMessage. Every helper overwrites ErrMessage, with an empty string
		/// on success. Two results are soft: the IPv4 DIFFERENTGATEWAYNETWORK code and IPv6 code 7
		/// save their message in ErrMessageSecond, and checking continues. DNS fields are checked
		/// only when their boxes are both editable and shown. For example, a gateway outside the
		/// address's network with valid DNS returns true, with ErrMessage holding the
		/// gateway-network text.
		/// </summary>
		private bool CheckInputParameters(ref String ErrMessage)
		{
			App.Log.Info("START", GetType().Name, MethodInfo.GetCurrentMethod().Name);

			//エラーメッセージ
			String ErrMessageSecond = null;
			
			// An unchanged form counts as an input error, so pressing OK without edits never
			// contacts the device.
			if (CheckSameInputParameters())
			{
				ErrMessage = Properties.Resources.NetworkSettingNoChangeMessage;
				App.Log.Error("IPSettingPage.CheckSameInputParameters Failed", GetType().Name, MethodInfo.GetCurrentMethod().Name);
				App.Log.Info("END false", GetType().Name, MethodInfo.GetCurrentMethod().Name);
				return false;
			}

			var commonUtility = new CommonUtility();
			
			// デバイス名・ワークグループ
			if (this.m_ViewData.DeviceNameEnable)
			{
				//CommonUtilityを利用して、デバイス名に対して入力許容範囲のチェックを行う
				var apfpUtility = new APFPUtility();
				// The WSS flag is passed on to the CommonUtility checks and selects the WSS
				// wording of the messages.
				var isWSS = apfpUtility.IsWSSOperationCode(SelectedDevice.apfp_op);
				if (!CheckDeviceName(this.m_ViewData.DeviceName, isWSS, ref ErrMessage))
				{
					App.Log.Error("CheckDeviceName Failed", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					App.Log.Info("END false", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					return false;
				}
				
				//CommonUtilityを利用して、ワークグループ履歴に対して入力許容範囲のチェックを行う
				if (!CheckWorkGroup(this.m_ViewData.DeviceWorkGroup, isWSS, ref ErrMessage))
				{
					App.Log.Error("CheckWorkGroup Failed", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					App.Log.Info("END false", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					return false;
				}
			}
			
			// IPv4各種
			if (this.m_ViewData.IPv4AddressEnable)
			{
				//サブネットマスク
				if (!CheckSubnetMask(this.m_ViewData.IPv4SubnetMask, ref ErrMessage))
				{
					App.Log.Error("CheckSubnetMask Failed", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					App.Log.Info("END false", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					return false;
				}

				//デフォルトゲートウェイ
				if (this.m_ViewData.IPv4DefaultGatewayEnable && !CheckDefaultGateway(this.m_ViewData.IPv4DefaultGateway, this.m_ViewData.IPv4SubnetMask, ref ErrMessage))
				{
					App.Log.Error("CheckDefaultGateway Failed", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					App.Log.Info("END false", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					return false;
				}
				
				//IPアドレス
				var ip_addrs = PlatformUniqueUtility.GetIPv4Address();
				// The mask, and the gateway when it is editable, are checked first. The gateway is
				// passed here even when it is not editable. The local machine's IPv4 addresses are
				// passed so the device address can be compared with them.
				var ret_ipv4 = CheckIPAddress(this.m_ViewData.IPv4Address, ip_addrs, this.m_ViewData.IPv4SubnetMask, this.m_ViewData.IPv4DefaultGateway, ref ErrMessage);
				// A gateway in another network only records the message; any other non-zero code
				// fails validation.
				if (ret_ipv4 == (int)CommonUtility.ERRCODE_IPV4ADDR.DIFFERENTGATEWAYNETWORK)
				{
					App.Log.Error("CheckIPAddress Failed", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					App.Log.Info("END false", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					ErrMessageSecond = ErrMessage;
				}
				else if (ret_ipv4 != (int)CommonUtility.ERRCODE_IPV4ADDR.NONE)
				{
					App.Log.Error("CheckIPAddress Failed", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					App.Log.Info("END false", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					return false;
				}
			}
			
			//IPv4DNS
			if (this.m_ViewData.IPv4DNSAddressEnable && this.m_ViewData.IPv4DNSVisible)
			{
				//プライマリDNSサーバアドレス
				if (!CheckDNS(this.m_ViewData.IPv4PrimaryDNSServerAddress, this.m_ViewData.IPv4SubnetMask, true, ref ErrMessage))
				{
					App.Log.Error("CheckDNS(1) Failed", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					App.Log.Info("END false", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					return false;
				}
				//セカンダリDNSサーバアドレス
				if (!CheckDNS(this.m_ViewData.IPv4SecondaryDNSServerAddress, this.m_ViewData.IPv4SubnetMask, false, ref ErrMessage))
				{
					App.Log.Error("CheckDNS(2) Failed", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					App.Log.Info("END false", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					return false;
				}
			}
			
			// IPv6各種
			if (this.m_ViewData.IPv6AddressEnable && this.m_ViewData.IPv6Visible)
			{
				//グローバルアドレス
				String ipv6addr = null;
				String prefix = null;
				// Splits an entry such as 2001:db8::1/64 into the address and the prefix, which
				// are checked separately. The DNS entries are passed so the address can be
				// compared with them.
				IPv6AddressRemovePrefix(this.m_ViewData.IPv6GlobalAddress ?? "", ref ipv6addr, ref prefix);
				var ipv6addrs = PlatformUniqueUtility.GetIPv6Address();
				var dnss = new List<String>(){
					this.m_ViewData.IPv6PrimaryDNSServerAddress,
					this.m_ViewData.IPv6SecondaryDNSServerAddress};
				var ret_ipv6 = CheckIPv6Address(ipv6addr, ipv6addrs, this.m_ViewData.IPv6GatewayAddress, dnss, ref ErrMessage);
				// Code 7 is handled like the IPv4 gateway-network result: its message is kept and
				// checking continues.
				if (ret_ipv6 == 7)
				{
					App.Log.Error("CheckIPv6Address Failed", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					App.Log.Info("END false", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					ErrMessageSecond = ErrMessage;
				}
				else if (ret_ipv6 != (int)CommonUtility.ERRCODE_IPV6ADDR.NONE)
				{
					App.Log.Error("CheckIPv6Address Failed", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					App.Log.Info("END false", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					return false;
				}

				// The prefix is still checked after a soft address result.
				if (!CheckIPv6AddressPrefix(prefix, ref ErrMessage))
				{
					App.Log.Error("CheckIPv6AddressPrefix Failed", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					App.Log.Info("END false", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					return false;
				}

				//デフォルトゲートウェイ
				if (this.m_ViewData.IPv6GatewayAddressEnable && !CheckIPv6DefaultGateway(this.m_ViewData.IPv6GatewayAddress, ref ErrMessage))
				{
					App.Log.Error("CheckIPv6DefaultGateway Failed", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					App.Log.Info("END false", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					return false;
				}
			}
			
			//IPv6DNS
			if (this.m_ViewData.IPv6DNSAddressEnable && this.m_ViewData.IPv6DNSVisible)
			{
				//プライマリDNSサーバアドレス
				if (!CheckIPv6DNS(this.m_ViewData.IPv6PrimaryDNSServerAddress, true, ref ErrMessage))
				{
					App.Log.Error("CheckIPv6DNS(1) Failed", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					App.Log.Info("END false", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					return false;
				}
				//セカンダリDNSサーバアドレス
				if (!CheckIPv6DNS(this.m_ViewData.IPv6SecondaryDNSServerAddress, false, ref ErrMessage))
				{
					App.Log.Error("CheckIPv6DNS(2) Failed", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					App.Log.Info("END false", GetType().Name, MethodInfo.GetCurrentMethod().Name);
					return false;
				}
			}
			
			// Replaces the empty message left by the last passing check with the saved warning.
			if (!String.IsNullOrEmpty(ErrMessageSecond))
			{
				ErrMessage = ErrMessageSecond;
			}
			
			App.Log.Info("END true", GetType().Name, MethodInfo.GetCurrentMethod().Name);
			
			return true;
		}
		
		/// <summary>
		/// Splits at the first '/'. For example, "2001:db8::1/64" gives addr "2001:db8::1" and
		/// prefix "64"; text without '/' gives the whole text and prefix "0". With more than one
		/// '/', only the first two parts are used. A null input throws.
		/// </summary>
		private void IPv6AddressRemovePrefix(string ipv6addr, ref String addr, ref String prefix)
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
		
		/// <summary>
		/// Used by every IPv4 text box, including the mask, gateway and DNS boxes. Tab always
		/// passes so focus can move; any other key is marked handled when CheckIPv4AddressKey
		/// rejects it.
		/// </summary>
		private void IPv4AddressText_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Tab)
			{
				return;
			}
			e.Handled = !PlatformUniqueUtility.CheckIPv4AddressKey(e.Key);
		}
		
		/// <summary>
		/// Same rule for the IPv6 boxes, using CheckIPv6AddressKey.
		/// </summary>
		private void IPv6AddressText_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Tab)
			{
				return;
			}
			e.Handled = !PlatformUniqueUtility.CheckIPv6AddressKey(e.Key);
		}
		
		/// <summary>
		/// Every Check helper follows one pattern. It calls the matching CommonUtility check, sets
		/// errormessage from the returned byte code (an empty string for code 0), and returns
		/// whether the code was 0.
		/// </summary>
		private bool CheckDeviceName(String devicename, bool windows, ref String errormessage)
		{
			var commonUtility = new CommonUtility();
			var errorcode = commonUtility.CheckDeviceName(this.m_ViewData.DeviceName, windows);
		    errormessage = ConvertDeviceNameErrorCodeToString(errorcode, windows);
		    
		    if (errorcode != 0)
		    {
		    	return false;
		    }
		    return true;
		}
		
		/// <summary>
		/// Unknown codes fall back to the internal-error text. The windows flag picks the WSS
		/// wording for the leading-character and length errors.
		/// </summary>
		private String ConvertDeviceNameErrorCodeToString(byte errorcode, bool windows)
		{
			switch (errorcode)
			{
				case (byte)CommonUtility.ERRCODE_DEVNAME.NONE:
					return "";
				case (byte)CommonUtility.ERRCODE_DEVNAME.HEADINVCHAR:
					return windows?Properties.Resources.DeviceNameWSSHeaderInvalidCharMessage:Properties.Resources.DeviceNameHeaderInvalidCharMessage;
				case (byte)CommonUtility.ERRCODE_DEVNAME.INVCHAR:
					return Properties.Resources.DeviceNameInvalidCharMessage;
				case (byte)CommonUtility.ERRCODE_DEVNAME.CHARLENOVR:
					return windows?Properties.Resources.DeviceNameWSSCharLengthOverMessage:Properties.Resources.DeviceNameCharLengthOverMessage;
				default:
					return Properties.Resources.InternalErrorOccurredMessage;
			}
		}
		
		/// <summary>
		/// Same pattern as CheckDeviceName, applied to the workgroup.
		/// </summary>
		private bool CheckWorkGroup(String workgroup, bool windows, ref String errormessage)
		{
			var commonUtility = new CommonUtility();
			var errorcode = commonUtility.CheckWorkGroup(workgroup, windows);
		    errormessage = ConvertWorkGroupErrorCodeToString(errorcode, windows);
		    
		    if (errorcode != 0)
		    {
		    	return false;
		    }
		    return true;
		}
		
		/// <summary>
		/// Only the length error has a WSS variant here.
		/// </summary>
		private String ConvertWorkGroupErrorCodeToString(byte errorcode, bool windows)
		{
			switch (errorcode)
			{
				case (byte)CommonUtility.ERRCODE_WORKGROUP.NONE:
					return "";
				case (byte)CommonUtility.ERRCODE_WORKGROUP.HEADINVCHAR:
					return Properties.Resources.WorkGroupHeaderInvalidCharMessage;
				case (byte)CommonUtility.ERRCODE_WORKGROUP.INVCHAR:
					return Properties.Resources.WorkGroupInvalidCharMessage;
				case (byte)CommonUtility.ERRCODE_WORKGROUP.CHARLENOVR:
					return windows?Properties.Resources.WorkGroupWSSCharLengthOverMessage:Properties.Resources.WorkGroupCharLengthOverMessage;
				default:
					return Properties.Resources.InternalErrorOccurredMessage;
			}
		}
		
		// IPv4機能
		
		private byte CheckIPAddress(String ipaddr, List<String> app_ipaddr, String subnetmask, String gateway, ref String errormessage)
		{
			// Returns the raw code instead of a bool, so CheckInputParameters can tell the soft
			// gateway-network result from hard errors.
			var commonUtility = new CommonUtility();
			var errorcode = commonUtility.CheckIPAddress(ipaddr, app_ipaddr, subnetmask, gateway);
		    errormessage = ConvertIPv4AddressErrorCodeToString(errorcode);
		    
		    return errorcode;
		}
		
		private String ConvertIPv4AddressErrorCodeToString(byte errorcode)
		{
			switch (errorcode)
			{
				case (byte)CommonUtility.ERRCODE_IPV4ADDR.NONE:
					return "";
				case (byte)CommonUtility.ERRCODE_IPV4ADDR.INPUTFAILED:
					return Properties.Resources.IPv4AddressInputFailedMessage;
				case (byte)CommonUtility.ERRCODE_IPV4ADDR.INVALIDADDR:
					return Properties.Resources.IPv4AddressInvalidAddressMessage;
				case (byte)CommonUtility.ERRCODE_IPV4ADDR.SAMESENDADDR:
					return Properties.Resources.IPv4AddressSameSendAddressMessage;
				case (byte)CommonUtility.ERRCODE_IPV4ADDR.SAMEGATEWAY:
					return Properties.Resources.IPv4AddressSameGatewayMessage;
				case (byte)CommonUtility.ERRCODE_IPV4ADDR.SAMENETADDR:
					return Properties.Resources.IPv4AddressSameNetworkAddressMessage;
				case (byte)CommonUtility.ERRCODE_IPV4ADDR.SAMEBROADCASTADDR:
					return Properties.Resources.IPv4AddressSameBroadcastAddressMessage;
				case (byte)CommonUtility.ERRCODE_IPV4ADDR.DIFFERENTGATEWAYNETWORK:
					return Properties.Resources.IPv4AddressDifferentGatewayNetworkMessage;
				default:
					return Properties.Resources.InternalErrorOccurredMessage;
			}
		}
		
		private bool CheckSubnetMask(String subnetmask, ref String errormessage)
		{
			var commonUtility = new CommonUtility();
			// This runs before the gateway and address checks, which depend on the mask.
			var errorcode = commonUtility.CheckSubnetMask(subnetmask);
		    errormessage = ConvertIPv4SubnetMaskErrorCodeToString(errorcode);
		    
		    if (errorcode != 0)
		    {
		    	return false;
		    }
			return true;
		}
		
		private String ConvertIPv4SubnetMaskErrorCodeToString(byte errorcode)
		{
			switch (errorcode)
			{
				case (byte)CommonUtility.ERRCODE_IPV4SUBNET.NONE:
					return "";
				case (byte)CommonUtility.ERRCODE_IPV4SUBNET.INPUTFAILED:
					return Properties.Resources.IPv4SubnetMaskInputFailedMessage;
				case (byte)CommonUtility.ERRCODE_IPV4SUBNET.INVALIDADDR:
					return Properties.Resources.IPv4SubnetMaskInvalidAddressMessage;
				default:
					return Properties.Resources.InternalErrorOccurredMessage;
			}
		}
		
		/// <summary>
		/// The mask is passed so the gateway can be tested against the network and broadcast
		/// addresses the mask defines. In CheckInputParameters, the mask has already been accepted
		/// when this runs.
		/// </summary>
		private bool CheckDefaultGateway(String gateway, String subnetmask, ref String errormessage)
		{
			var commonUtility = new CommonUtility();
			var errorcode = commonUtility.CheckDefaultGateway(gateway, subnetmask);
		    errormessage = ConvertIPv4DefaultGatewayErrorCodeToString(errorcode);
		    
		    if (errorcode != 0)
		    {
		    	return false;
		    }
		    return true;
		}
		
		private String ConvertIPv4DefaultGatewayErrorCodeToString(byte errorcode)
		{
			switch (errorcode)
			{
				case (byte)CommonUtility.ERRCODE_IPV4GATEWAY.NONE:
					return "";
				case (byte)CommonUtility.ERRCODE_IPV4GATEWAY.INPUTFAILED:
					return Properties.Resources.IPv4DefaultGatewayInputFailedMessage;
				case (byte)CommonUtility.ERRCODE_IPV4GATEWAY.SAMENETADDR:
					return Properties.Resources.IPv4DefaultGatewaySameNetworkAddressMessage;
				case (byte)CommonUtility.ERRCODE_IPV4GATEWAY.SAMEBROADCASTADDR:
					return Properties.Resources.IPv4DefaultGatewaySameBroadcastAddressMessage;
				default:
					return Properties.Resources.InternalErrorOccurredMessage;
			}
		}
		
		/// <summary>
		/// primary selects the primary or the secondary wording of each message. The mask is passed
		/// for the broadcast-address test.
		/// </summary>
		private bool CheckDNS(String dnsaddr, String subnetmask, bool primary, ref String errormessage)
		{
			var commonUtility = new CommonUtility();
			var errorcode = commonUtility.CheckDNS(dnsaddr, subnetmask, primary);
		    errormessage = ConvertIPv4DNSErrorCodeToString(errorcode, primary);
		    
		    if (errorcode != 0)
		    {
		    	return false;
		    }
		    return true;
		}
		
		private String ConvertIPv4DNSErrorCodeToString(byte errorcode, bool primary)
		{
			switch (errorcode)
			{
				case (byte)CommonUtility.ERRCODE_IPV4DNS.NONE:
					return "";
				case (byte)CommonUtility.ERRCODE_IPV4DNS.INPUTFAILED:
					return primary ? Properties.Resources.IPv4PrimaryDNSInputFailedMessage
						: Properties.Resources.IPv4SecondaryDNSInputFailedMessage;
				case (byte)CommonUtility.ERRCODE_IPV4DNS.INVALIDADDR:
					return primary ? Properties.Resources.IPv4PrimaryDNSInvalidAddressMessage
						: Properties.Resources.IPv4SecondaryDNSInvalidAddressMessage;
				case (byte)CommonUtility.ERRCODE_IPV4DNS.SAMEBROADCASTADDR:
					return primary ? Properties.Resources.IPv4PrimaryDNSSameBroadcastAddressMessage
						: Properties.Resources.IPv4SecondaryDNSSameBroadcastAddressMessage;
				default:
					return Properties.Resources.InternalErrorOccurredMessage;
			}
			
		}
				
		// IPv6機能
		private byte CheckIPv6Address(String ipaddr, List<String> app_ipaddr, String gateway, List<String> dns, ref String errormessage)
		{
			// Like CheckIPAddress, this returns the raw code so the caller can treat code 7 as a
			// warning.
			var commonUtility = new CommonUtility();
			var errorcode = commonUtility.CheckIPv6Address(ipaddr, app_ipaddr, gateway, dns);
		    errormessage = ConvertIPv6AddressErrorCodeToString(errorcode);
		    return errorcode;
		}
		
		private String ConvertIPv6AddressErrorCodeToString(byte errorcode)
		{
			switch (errorcode)
			{
				case (byte)CommonUtility.ERRCODE_IPV6ADDR.NONE:
					return "";
				case (byte)CommonUtility.ERRCODE_IPV6ADDR.INPUTFAILED:
					return Properties.Resources.IPv6AddressInputFailedMessage;
				case (byte)CommonUtility.ERRCODE_IPV6ADDR.INVALIDADDR:
					return Properties.Resources.IPv6AddressInvalidAddressMessage;
				case (byte)CommonUtility.ERRCODE_IPV6ADDR.SAMESENDADDR:
					return Properties.Resources.IPv6AddressSameSendAddressMessage;
				case (byte)CommonUtility.ERRCODE_IPV6ADDR.SAMEGATEWAY:
					return Properties.Resources.IPv6AddressSameGatewayMessage;
				case (byte)CommonUtility.ERRCODE_IPV6ADDR.SAMEDNS:
					return Properties.Resources.IPv6AddressSameDNSMessage;
				default:
					return Properties.Resources.InternalErrorOccurredMessage;
			}
		}

		private bool CheckIPv6AddressPrefix(String prefix, ref String errormessage)
		{
			var commonUtility = new CommonUtility();
			// Receives the text after '/', or "0" when the entry had none.
			var errorcode = commonUtility.CheckIPv6AddressPrefix(prefix);
		    errormessage = ConvertIPv6AddressPrefixErrorCodeToString(errorcode);
		    
		    if (errorcode != 0)
		    {
		    	return false;
		    }
		    return true;
		}
		
		private String ConvertIPv6AddressPrefixErrorCodeToString(byte errorcode)
		{
			switch (errorcode)
			{
				case (byte)CommonUtility.ERRCODE_IPV6ADDRPREFIX.NONE:
					return "";
				case (byte)CommonUtility.ERRCODE_IPV6ADDRPREFIX.INVALIDPREFIX:
					return Properties.Resources.IPv6AddressPrefixInvalidPrefixMessage;
				default:
					return Properties.Resources.InternalErrorOccurredMessage;
			}
		}
		
		private bool CheckIPv6DefaultGateway(String gateway, ref String errormessage)
		{
			var commonUtility = new CommonUtility();
			// Called only when the IPv6 gateway is editable.
			var errorcode = commonUtility.CheckIPv6DefaultGateway(gateway);
		    errormessage = ConvertIPv6DefaultGatewayErrorCodeToString(errorcode);
		    
		    if (errorcode!=0)
		    {
		    	return false;
		    }
		    return true;
		}
		
		private String ConvertIPv6DefaultGatewayErrorCodeToString(byte errorcode)
		{
			switch (errorcode)
			{
				case (byte)CommonUtility.ERRCODE_IPV6GATEWAY.NONE:
					return "";
				case (byte)CommonUtility.ERRCODE_IPV6GATEWAY.INPUTFAILED:
					return Properties.Resources.IPv6DefaultGatewayInputFailedMessage;
				case (byte)CommonUtility.ERRCODE_IPV6GATEWAY.INVALIDADDR:
					return Properties.Resources.IPv6DefaultGatewayInvalidAddressMessage;
				default:
					return Properties.Resources.InternalErrorOccurredMessage;
			}
		}

		public bool CheckIPv6DNS(String dnsaddr, bool primary, ref String errormessage)
		{
			var commonUtility = new CommonUtility();
			// Called twice from CheckInputParameters, first with primary true for the primary
			// server and then with false for the secondary.
			var errorcode = commonUtility.CheckIPv6DNS(dnsaddr, primary);
		    errormessage = ConvertIPv6DNSErrorCodeToString(errorcode, primary);
		    
		    if (errorcode != 0)
		    {
		    	return false;
		    }
		    return true;
		}
		
		private String ConvertIPv6DNSErrorCodeToString(byte errorcode, bool primary)
		{
			switch (errorcode)
			{
				case (byte)CommonUtility.ERRCODE_IPV6DNS.NONE:
					return "";
				case (byte)CommonUtility.ERRCODE_IPV6DNS.INPUTFAILED:
					return primary ? Properties.Resources.IPv6PrimaryDNSInputFailedMessage
						: Properties.Resources.IPv6SecondaryDNSInputFailedMessage;
				case (byte)CommonUtility.ERRCODE_IPV6DNS.INVALIDADDR:
					return primary ? Properties.Resources.IPv6PrimaryDNSInvalidAddressMessage
						: Properties.Resources.IPv6SecondaryDNSInvalidAddressMessage;
				default:
					return Properties.Resources.InternalErrorOccurredMessage;
			}
		}
	}
}

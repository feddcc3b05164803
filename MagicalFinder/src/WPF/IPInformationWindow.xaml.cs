/*
 * Shows the computer's network adapters in a window, with one bordered block per adapter listing
 * its name and its IPv4 and IPv6 settings. The constructor fills the title from the machine name.
 * When the window loads, the handler asks PlatformUniqueUtility.GetNicInformation for the adapters
 * and passes each one to AddRow, which builds the controls in code and appends them to NICList.
 * The number of children in NICList is the shared state that stops the list from being built
 * twice, and NICInfoIndex numbers the blocks across AddRow calls. Inside AddRow, controls are
 * placed by row and column. Any value that is null or empty then has its label and text collapsed,
 * and a whole IPv4 or IPv6 heading is collapsed when none of its values is present.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MagicalFinder.WPF.Properties;
using MagicalFinder.WPF;

namespace MagicalFinder.WPF
{
    /// <summary>
    /// IPInformationWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class IPInformationWindow : Window
    {
        /// <summary>
        /// Running counter for the "Network N" headings. AddRow pre-increments it, so the first
        /// adapter shows 1 and the second shows 2. It is never reset, and the Loaded guard means it
        /// counts through the adapters at most once per window instance, unless the first build
        /// found no adapters.
        /// </summary>
        int NICInfoIndex = 0;

        /// <summary>
        /// InitializeComponent has to run first, because it creates TitleTextBox, NICList and the
        /// other elements named in the XAML that this constructor and the Loaded handler use.
        /// </summary>
        public IPInformationWindow()
        {
            InitializeComponent();

            // Environment.MachineName fills the placeholder in the IPAddressInfoTitle format
            // string. The second resource is used without formatting as the fallback when the name
            // comes back null or empty.
            if (!String.IsNullOrEmpty(Environment.MachineName))
            {
                this.TitleTextBox.Text = String.Format(Properties.Resources.IPAddressInfoTitle, Environment.MachineName);
            }
            else
            {
                this.TitleTextBox.Text = Properties.Resources.IPAddressInfoTitle2;
            }
        }

        // Window が表示される直前に呼ばれる
        private void IPInformationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Each log call passes a tag, the class name and the current method name found by
            // reflection, so the START and END entries bracket the method's work.
            App.Log.Info("START", GetType().Name, MethodBase.GetCurrentMethod().Name);

            // すでに IP Addresses のドロップダウンが表示されていれば何もしない
            // Window が表示される直前のみ評価する、メニュー選択毎に呼ばれるため
            if (NICList.Children.Count != 0)
            {
                // The blocks already built are kept as they are, and nothing is re-read from the
                // adapters. No END entry is written on this path.
                return;
            }

            // IP Addresses のドロップダウンを表示
            foreach (PlatformUniqueUtility.NICParameter NICInfo in PlatformUniqueUtility.GetNicInformation())
            {
                // Blocks are appended in enumeration order. If no adapters come back, NICList
                // stays empty, so the guard above lets the next Loaded event try again.
                AddRow(NICInfo);
            }

            App.Log.Info("END", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Builds one adapter's block: a Border holding an outer one-row Grid, which in turn holds
        /// an inner Grid of label and value pairs with two columns and twelve rows. Every control
        /// is created new on each call, so no two blocks share an element.
        /// </summary>
        private void AddRow(PlatformUniqueUtility.NICParameter NICInfo)
        {
            App.Log.Info("START", GetType().Name, MethodBase.GetCurrentMethod().Name);

            Border b = new Border();
            // The border is added to NICList before it is configured. Adapters therefore appear
            // top to bottom in the order GetNicInformation returns them.
            NICList.Children.Add(b);
            // Thickness takes left, top, right and bottom in that order, so (0,0,0,1) draws only a
            // one-unit silver line under each block, which separates adjacent adapters.
            b.BorderBrush = Brushes.Silver;
            b.BorderThickness = new Thickness(0, 0, 0, 1);

            Grid g = new Grid();
            b.Child = g;
            // The margin of 10 above and below, inside the border, keeps the text clear of the
            // separator lines.
            g.Margin = new Thickness(0, 10, 0, 10);
            // The outer grid has a single Auto row. The inner grid added below sits in it at the
            // default row and column 0. The collapse code later reaches the inner grid as
            // g.Children[0], so nothing may be added to g before it.
            g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            // ++NICInfoIndex increments before formatting, so with the counter at 0 the first
            // block shows NetworkText formatted with 1. Headings in column 0 use a left margin of
            // 10 and field labels use 20, which indents the field labels under their heading.
            Label networkLabel = new Label() { Content = String.Format(Properties.Resources.NetworkText, ++NICInfoIndex), FontSize = 14, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, FontWeight = FontWeights.Bold };
            Label ipv4TitleLabel = new Label() { Content = Properties.Resources.IPv4Information, Margin = new Thickness(10, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label ipv4AddressLabel = new Label() { Content = Properties.Resources.IPv4AddressLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label ipv4SubnetMaskLabel = new Label() { Content = Properties.Resources.SubnetMaskLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label ipv4GatewayLabel = new Label() { Content = Properties.Resources.DefaultGatewayLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label ipv4PrimaryDNSLabel = new Label() { Content = Properties.Resources.PrimaryDNSLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label ipv4SecondaryDNSLabel = new Label() { Content = Properties.Resources.SecondaryDNSLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label ipv6TitleLabel = new Label() { Content = Properties.Resources.IPv6Information, Margin = new Thickness(10, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label ipv6AddressLabel = new Label() { Content = Properties.Resources.IPv6AddressLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            // The gateway, primary DNS and secondary DNS labels reuse the same resource texts as
            // the IPv4 block. Only the IPv4 and IPv6 headings differ.
            Label ipv6GatewayLabel = new Label() { Content = Properties.Resources.DefaultGatewayLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label ipv6PrimaryDNSLabel = new Label() { Content = Properties.Resources.PrimaryDNSLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label ipv6SecondaryDNSLabel = new Label() { Content = Properties.Resources.SecondaryDNSLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            // A read-only TextBox with no border looks like a label but still lets the user select
            // and copy the adapter name.
            TextBox nicNameText = new TextBox() { Text = NICInfo.NICName, FontSize = 14, VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            Label ipv4TitleSpacer = new Label() { Content = " " }; // 隙間スペース用
            // Null or empty values become "", so Text is never assigned null. Rows whose value is
            // empty are collapsed further down. Values use font size 13, while their labels use
            // 11.
            TextBox ipv4AddressText = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv4Address) ? NICInfo.IPv4Address : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            TextBox ipv4SubnetMaskText = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv4SubnetMask) ? NICInfo.IPv4SubnetMask : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            TextBox ipv4GatewayText = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv4DefaultGateway) ? NICInfo.IPv4DefaultGateway : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            TextBox ipv4PrimaryDNSText = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv4PrimaryDNS) ? NICInfo.IPv4PrimaryDNS : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            TextBox ipv4SecondaryDNSText = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv4SecondaryDNS) ? NICInfo.IPv4SecondaryDNS : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            Label ipv6TitleSpacer = new Label() { Content = " " }; // 隙間スペース用
            TextBox ipv6AddressText = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv6GlobalAddress) ? NICInfo.IPv6GlobalAddress : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            TextBox ipv6GatewayText = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv6DefaultGateway) ? NICInfo.IPv6DefaultGateway : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            TextBox ipv6PrimaryDNSText = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv6PrimaryDNS) ? NICInfo.IPv6PrimaryDNS : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            TextBox ipv6SecondaryDNSText = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv6SecondaryDNS) ? NICInfo.IPv6SecondaryDNS : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };

            // "Network <One>" のタイトルと、IP 情報用テーブルはセットで追加
            g.Children.Add(new Grid()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition()
                },
                RowDefinitions =
                {
                    new RowDefinition(),
                    new RowDefinition(),
                    new RowDefinition(),
                    new RowDefinition(),
                    new RowDefinition(),
                    new RowDefinition(),
                    new RowDefinition(),
                    new RowDefinition(),
                    new RowDefinition(),
                    new RowDefinition(),
                    new RowDefinition(),
                    new RowDefinition()
                },
                Children =
                {
                    networkLabel, ipv4TitleLabel, ipv4AddressLabel, ipv4SubnetMaskLabel, ipv4GatewayLabel, ipv4PrimaryDNSLabel, ipv4SecondaryDNSLabel, ipv6TitleLabel, ipv6AddressLabel, ipv6GatewayLabel, ipv6PrimaryDNSLabel, ipv6SecondaryDNSLabel, nicNameText, ipv4TitleSpacer, ipv4AddressText, ipv4SubnetMaskText,
                        ipv4GatewayText, ipv4PrimaryDNSText, ipv4SecondaryDNSText, ipv6TitleSpacer, ipv6AddressText, ipv6GatewayText, ipv6PrimaryDNSText, ipv6SecondaryDNSText,
                }
            });
            // 「行」と「列」を指定※左上の座標を「0行0列」と捉える
            Grid.SetRow(networkLabel, 0);
            // Column 0 has Auto width, so it becomes as wide as the widest label across all twelve
            // rows. This lines up every value in column 1, which keeps the default star width.
            Grid.SetColumn(networkLabel, 0);
            // The adapter name shares row 0 with the Network heading and sits to its right.
            Grid.SetRow(nicNameText, 0);
            Grid.SetColumn(nicNameText, 1);

            // Rows 1 to 6 form the IPv4 block: the heading, then address, subnet mask, gateway,
            // primary DNS and secondary DNS. Each row pairs a label in column 0 with its value in
            // column 1.
            Grid.SetRow(ipv4TitleLabel, 1);
            Grid.SetColumn(ipv4TitleLabel, 0);
            Grid.SetRow(ipv4TitleSpacer, 1);
            Grid.SetColumn(ipv4TitleSpacer, 1);
            Grid.SetRow(ipv4AddressLabel, 2);
            Grid.SetColumn(ipv4AddressLabel, 0);
            Grid.SetRow(ipv4AddressText, 2);
            Grid.SetColumn(ipv4AddressText, 1);
            Grid.SetRow(ipv4SubnetMaskLabel, 3);
            Grid.SetColumn(ipv4SubnetMaskLabel, 0);
            Grid.SetRow(ipv4SubnetMaskText, 3);
            Grid.SetColumn(ipv4SubnetMaskText, 1);
            Grid.SetRow(ipv4GatewayLabel, 4);
            Grid.SetColumn(ipv4GatewayLabel, 0);
            Grid.SetRow(ipv4GatewayText, 4);
            Grid.SetColumn(ipv4GatewayText, 1);
            Grid.SetRow(ipv4PrimaryDNSLabel, 5);
            Grid.SetColumn(ipv4PrimaryDNSLabel, 0);
            Grid.SetRow(ipv4PrimaryDNSText, 5);
            Grid.SetColumn(ipv4PrimaryDNSText, 1);
            Grid.SetRow(ipv4SecondaryDNSLabel, 6);
            Grid.SetColumn(ipv4SecondaryDNSLabel, 0);
            Grid.SetRow(ipv4SecondaryDNSText, 6);
            Grid.SetColumn(ipv4SecondaryDNSText, 1);

            // Rows 7 to 11 form the IPv6 block, which has no subnet mask row. That is why the
            // inner grid declares twelve row definitions in all: one for the name row, six for
            // IPv4 and five for IPv6.
            Grid.SetRow(ipv6TitleLabel, 7);
            Grid.SetColumn(ipv6TitleLabel, 0);
            Grid.SetRow(ipv6TitleSpacer, 7);
            Grid.SetColumn(ipv6TitleSpacer, 1);
            Grid.SetRow(ipv6AddressLabel, 8);
            Grid.SetColumn(ipv6AddressLabel, 0);
            Grid.SetRow(ipv6AddressText, 8);
            Grid.SetColumn(ipv6AddressText, 1);
            Grid.SetRow(ipv6GatewayLabel, 9);
            Grid.SetColumn(ipv6GatewayLabel, 0);
            Grid.SetRow(ipv6GatewayText, 9);
            Grid.SetColumn(ipv6GatewayText, 1);
            Grid.SetRow(ipv6PrimaryDNSLabel, 10);
            Grid.SetColumn(ipv6PrimaryDNSLabel, 0);
            Grid.SetRow(ipv6PrimaryDNSText, 10);
            Grid.SetColumn(ipv6PrimaryDNSText, 1);
            Grid.SetRow(ipv6SecondaryDNSLabel, 11);
            Grid.SetColumn(ipv6SecondaryDNSLabel, 0);
            Grid.SetRow(ipv6SecondaryDNSText, 11);
            Grid.SetColumn(ipv6SecondaryDNSText, 1);

            // IPアドレス情報が無い場合はそのエリアを非表示にする
            bool visibleIPv4Title = false;
            // Each flag turns true as soon as any value in its family is present. Each check below
            // either collapses a pair or sets the flag, never both. Collapsed, unlike Hidden,
            // gives up the control's layout space, so the values that remain close up with no
            // gaps.
            bool visibleIPv6Title = false;

            // Children are addressed by their position in the inner grid's Children initializer,
            // not by row: 0–11 are networkLabel–ipv6SecondaryDNSLabel, 12 is nicNameText, 13 is
            // ipv4TitleSpacer, 14–18 are ipv4AddressText–ipv4SecondaryDNSText, 19 is
            // ipv6TitleSpacer, 20–23 are ipv6AddressText–ipv6SecondaryDNSText. So IPv4 Address
            // pairs Children[2] (ipv4AddressLabel) with Children[14] (ipv4AddressText). Reordering
            // or inserting anything in that initializer silently hides the wrong controls.
            if (String.IsNullOrEmpty(NICInfo.IPv4Address))
            {
                ((Grid)g.Children[0]).Children[2].Visibility = Visibility.Collapsed;
                ((Grid)g.Children[0]).Children[14].Visibility = Visibility.Collapsed;
            }
            else
            {
                visibleIPv4Title = true;
            }

            if (String.IsNullOrEmpty(NICInfo.IPv4SubnetMask))
            {
                ((Grid)g.Children[0]).Children[3].Visibility = Visibility.Collapsed;
                ((Grid)g.Children[0]).Children[15].Visibility = Visibility.Collapsed;
            }
            else
            {
                visibleIPv4Title = true;
            }

            // Example: for an adapter with only an address and a subnet mask, the gateway and both
            // DNS pairs collapse here and below. The flag was already set by the address, so the
            // IPv4 heading stays, with two rows beneath it.
            if (String.IsNullOrEmpty(NICInfo.IPv4DefaultGateway))
            {
                ((Grid)g.Children[0]).Children[4].Visibility = Visibility.Collapsed;
                ((Grid)g.Children[0]).Children[16].Visibility = Visibility.Collapsed;
            }
            else
            {
                visibleIPv4Title = true;
            }

            if (String.IsNullOrEmpty(NICInfo.IPv4PrimaryDNS))
            {
                ((Grid)g.Children[0]).Children[5].Visibility = Visibility.Collapsed;
                ((Grid)g.Children[0]).Children[17].Visibility = Visibility.Collapsed;
            }
            else
            {
                visibleIPv4Title = true;
            }

            if (String.IsNullOrEmpty(NICInfo.IPv4SecondaryDNS))
            {
                ((Grid)g.Children[0]).Children[6].Visibility = Visibility.Collapsed;
                ((Grid)g.Children[0]).Children[18].Visibility = Visibility.Collapsed;
            }
            else
            {
                visibleIPv4Title = true;
            }

            // IPv6 uses only the global address. The row for it is Children[8] (ipv6AddressLabel)
            // and Children[20] (ipv6AddressText).
            if (String.IsNullOrEmpty(NICInfo.IPv6GlobalAddress))
            {
                ((Grid)g.Children[0]).Children[8].Visibility = Visibility.Collapsed;
                ((Grid)g.Children[0]).Children[20].Visibility = Visibility.Collapsed;
            }
            else
            {
                visibleIPv6Title = true;
            }

            // Example: with an empty global address but a default gateway present, the address
            // pair collapses above and this branch sets the flag. The IPv6 heading then stays,
            // with only the gateway row beneath it.
            if (String.IsNullOrEmpty(NICInfo.IPv6DefaultGateway))
            {
                ((Grid)g.Children[0]).Children[9].Visibility = Visibility.Collapsed;
                ((Grid)g.Children[0]).Children[21].Visibility = Visibility.Collapsed;
            }
            else
            {
                visibleIPv6Title = true;
            }

            if (String.IsNullOrEmpty(NICInfo.IPv6PrimaryDNS))
            {
                ((Grid)g.Children[0]).Children[10].Visibility = Visibility.Collapsed;
                ((Grid)g.Children[0]).Children[22].Visibility = Visibility.Collapsed;
            }
            else
            {
                visibleIPv6Title = true;
            }

            if (String.IsNullOrEmpty(NICInfo.IPv6SecondaryDNS))
            {
                ((Grid)g.Children[0]).Children[11].Visibility = Visibility.Collapsed;
                ((Grid)g.Children[0]).Children[23].Visibility = Visibility.Collapsed;
            }
            else
            {
                visibleIPv6Title = true;
            }

            // The IPv4 heading row is collapsed only when all five IPv4 values are null or empty.
            // Children[1] is ipv4TitleLabel and Children[13] is the spacer ipv4TitleSpacer in the
            // same row, so the whole row goes.
            if (!visibleIPv4Title)
            {
                ((Grid)g.Children[0]).Children[1].Visibility = Visibility.Collapsed;
                ((Grid)g.Children[0]).Children[13].Visibility = Visibility.Collapsed;
            }

            // Same rule for IPv6: Children[7] is ipv6TitleLabel and Children[19] is the spacer
            // ipv6TitleSpacer, collapsed only when all four IPv6 values are empty.
            if (!visibleIPv6Title)
            {
                ((Grid)g.Children[0]).Children[7].Visibility = Visibility.Collapsed;
                ((Grid)g.Children[0]).Children[19].Visibility = Visibility.Collapsed;
            }

            // This line is reached only if nothing above throws. The block is already in NICList
            // by this point, because the border was added before its contents were built.
            App.Log.Info("END", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }
    }
}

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
        /// Running adapter number shown in each "Network n" heading; only AddRow increments it.
        /// </summary>
        int NICInfoIndex = 0;

        public IPInformationWindow()
        {
            InitializeComponent();

            // The title falls back to a text without the machine name when the name is null or
            // empty, so the format string is never given an empty argument.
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
            App.Log.Info("START", GetType().Name, MethodBase.GetCurrentMethod().Name);

            // すでに IP Addresses のドロップダウンが表示されていれば何もしない
            // Window が表示される直前のみ評価する、メニュー選択毎に呼ばれるため
            if (NICList.Children.Count != 0)
            {
                return;
            }

            // IP Addresses のドロップダウンを表示
            foreach (PlatformUniqueUtility.NICParamter NICInfo in PlatformUniqueUtility.GetNicInfomation())
            {
                AddRow(NICInfo);
            }

            App.Log.Info("END", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Builds one bordered block per adapter: an outer grid holding one inner two-column grid
        /// of 12 rows. Column 0 holds the captions and column 1 the values. Rows 0 to 6 are the
        /// adapter name and the IPv4 section, and rows 7 to 11 the IPv6 section. Values are
        /// read-only TextBoxes with no border so they can be selected and copied.
        /// </summary>
        private void AddRow(PlatformUniqueUtility.NICParamter NICInfo)
        {
            App.Log.Info("START", GetType().Name, MethodBase.GetCurrentMethod().Name);

            Border b = new Border();
            // The border is added to NICList before it is configured. Adapters therefore appear
            // top to bottom in the order GetNicInfomation returns them.
            NICList.Children.Add(b);
            b.BorderBrush = Brushes.Silver;
            // Only the bottom edge is drawn, giving a separator line under each adapter.
            b.BorderThickness = new Thickness(0, 0, 0, 1);

            Grid g = new Grid();
            b.Child = g;
            g.Margin = new Thickness(0, 10, 0, 10);
            g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            // NICInfoIndex is pre-incremented, so the first adapter is numbered 1, the second 2,
            // and so on. The count is kept per window instance and is never reset, which is why
            // Loaded must not add rows a second time.
            Label label0 = new Label() { Content = String.Format(Properties.Resources.NetworkText, ++NICInfoIndex), FontSize = 14, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, FontWeight = FontWeights.Bold };
            Label label1 = new Label() { Content = Properties.Resources.IPv4Information, Margin = new Thickness(10, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label label2 = new Label() { Content = Properties.Resources.IPv4AddressLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label label3 = new Label() { Content = Properties.Resources.SubnetMaskLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label label4 = new Label() { Content = Properties.Resources.DefaultGatewayLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label label5 = new Label() { Content = Properties.Resources.PrimaryDNSLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label label6 = new Label() { Content = Properties.Resources.SecondaryDNSLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label label7 = new Label() { Content = Properties.Resources.IPv6Information, Margin = new Thickness(10, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label label8 = new Label() { Content = Properties.Resources.IPv6AddressLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            // Default gateway and DNS caption resources are reused for the IPv6 rows. The section
            // heading above them tells the two sets apart.
            Label label9 = new Label() { Content = Properties.Resources.DefaultGatewayLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label label10 = new Label() { Content = Properties.Resources.PrimaryDNSLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            Label label11 = new Label() { Content = Properties.Resources.SecondaryDNSLabelText, FontSize = 11, Margin = new Thickness(20, 0, 0, 0), HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
            TextBox text0 = new TextBox() { Text = NICInfo.NICName, FontSize = 14, VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            // A blank label fills column 1 of a section heading row so that row keeps a value cell
            // like the others; it is collapsed with its heading.
            Label label12 = new Label() { Content = " " }; // 隙間スペース用
            // A null value becomes an empty string so the TextBox never receives null. The
            // emptiness test here matches the one that later hides the row.
            TextBox text1 = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv4Address) ? NICInfo.IPv4Address : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            TextBox text2 = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv4SubnetMask) ? NICInfo.IPv4SubnetMask : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            TextBox text3 = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv4DefaultGateway) ? NICInfo.IPv4DefaultGateway : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            TextBox text4 = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv4PrimaryDNS) ? NICInfo.IPv4PrimaryDNS : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            TextBox text5 = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv4SecondaryDNS) ? NICInfo.IPv4SecondaryDNS : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            Label label13 = new Label() { Content = " " }; // 隙間スペース用
            TextBox text6 = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv6GlobalAddress) ? NICInfo.IPv6GlobalAddress : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            TextBox text7 = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv6DefaultGateway) ? NICInfo.IPv6DefaultGateway : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            TextBox text8 = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv6PrimaryDNS) ? NICInfo.IPv6PrimaryDNS : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };
            TextBox text9 = new TextBox() { Text = (!String.IsNullOrEmpty(NICInfo.IPv6SecondaryDNS) ? NICInfo.IPv6SecondaryDNS : ""), FontSize = 13, Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, IsReadOnly = true, BorderThickness = new Thickness(0) };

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
                    label0, label1, label2, label3, label4, label5, label6, label7, label8, label9, label10, label11, text0, label12, text1, text2,
                        text3, text4, text5, label13, text6, text7, text8, text9,
                }
            });
            // 「行」と「列」を指定※左上の座標を「0行0列」と捉える
            Grid.SetRow(label0, 0);
            Grid.SetColumn(label0, 0);
            Grid.SetRow(text0, 0);
            Grid.SetColumn(text0, 1);

            Grid.SetRow(label1, 1);
            Grid.SetColumn(label1, 0);
            Grid.SetRow(label12, 1);
            Grid.SetColumn(label12, 1);
            Grid.SetRow(label2, 2);
            Grid.SetColumn(label2, 0);
            Grid.SetRow(text1, 2);
            Grid.SetColumn(text1, 1);
            Grid.SetRow(label3, 3);
            Grid.SetColumn(label3, 0);
            Grid.SetRow(text2, 3);
            Grid.SetColumn(text2, 1);
            Grid.SetRow(label4, 4);
            Grid.SetColumn(label4, 0);
            Grid.SetRow(text3, 4);
            Grid.SetColumn(text3, 1);
            Grid.SetRow(label5, 5);
            Grid.SetColumn(label5, 0);
            Grid.SetRow(text4, 5);
            Grid.SetColumn(text4, 1);
            Grid.SetRow(label6, 6);
            Grid.SetColumn(label6, 0);
            Grid.SetRow(text5, 6);
            Grid.SetColumn(text5, 1);

            Grid.SetRow(label7, 7);
            Grid.SetColumn(label7, 0);
            Grid.SetRow(label13, 7);
            Grid.SetColumn(label13, 1);
            Grid.SetRow(label8, 8);
            Grid.SetColumn(label8, 0);
            Grid.SetRow(text6, 8);
            Grid.SetColumn(text6, 1);
            Grid.SetRow(label9, 9);
            Grid.SetColumn(label9, 0);
            Grid.SetRow(text7, 9);
            Grid.SetColumn(text7, 1);
            Grid.SetRow(label10, 10);
            Grid.SetColumn(label10, 0);
            Grid.SetRow(text8, 10);
            Grid.SetColumn(text8, 1);
            Grid.SetRow(label11, 11);
            Grid.SetColumn(label11, 0);
            Grid.SetRow(text9, 11);
            Grid.SetColumn(text9, 1);

            // IPアドレス情報が無い場合はそのエリアを非表示にする
            bool visibleIPv4Title = false;
            bool visibleIPv6Title = false;

            // Children are addressed by their position in the inner grid's Children initializer,
            // not by row: 0–11 are label0–label11, 12 is text0, 13 is label12, 14–18 are
            // text1–text5, 19 is label13, 20–23 are text6–text9. So IPv4 Address pairs Children[2]
            // (label2) with Children[14] (text1). Reordering or inserting anything in that
            // initializer silently hides the wrong controls.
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

            // IPv6 uses only the global address. The row for it is Children[8] (label8) and
            // Children[20] (text6).
            if (String.IsNullOrEmpty(NICInfo.IPv6GlobalAddress))
            {
                ((Grid)g.Children[0]).Children[8].Visibility = Visibility.Collapsed;
                ((Grid)g.Children[0]).Children[20].Visibility = Visibility.Collapsed;
            }
            else
            {
                visibleIPv6Title = true;
            }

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
            // Children[1] is label1 and Children[13] is the spacer label12 in the same row, so the
            // whole row goes.
            if (!visibleIPv4Title)
            {
                ((Grid)g.Children[0]).Children[1].Visibility = Visibility.Collapsed;
                ((Grid)g.Children[0]).Children[13].Visibility = Visibility.Collapsed;
            }

            // Same rule for IPv6: Children[7] is label7 and Children[19] is the spacer label13,
            // collapsed only when all four IPv6 values are empty.
            if (!visibleIPv6Title)
            {
                ((Grid)g.Children[0]).Children[7].Visibility = Visibility.Collapsed;
                ((Grid)g.Children[0]).Children[19].Visibility = Visibility.Collapsed;
            }

            App.Log.Info("END", GetType().Name, MethodBase.GetCurrentMethod().Name);
        }
    }
}

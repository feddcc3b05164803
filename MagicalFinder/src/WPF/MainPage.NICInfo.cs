/*
 * Holds the per-adapter send records that MainPage writes when sending discovery packets and reads
 * when matching replies.
 */
using MagicalFinder.Shared;
using MagicalFinderLib.Shared;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace MagicalFinder.WPF
{
    /// <summary>
    /// MainPage.xaml の相互作用ロジック
    /// </summary>
    public partial class MainPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// One adapter's random xid with its IPv4 and link-local IPv6 address, kept to label the
        /// replies.
        /// </summary>
        public struct NICInfoParameter
        {
            public uint apfp_xid;   // 16進で表示するときはToString()で"x8"を指定する
            public string IPv4Address;
            public string IPv6Address;
        }

        // 送信用UDPパケット作成時に作成した
        //  xidと
        //  IPv4とリンクローカルIPv6アドレス（「送信先」というわけではない）
        // 各NICごとに保管している
        private static List<NICInfoParameter> NICInfoParamList = new List<NICInfoParameter>();
    }
}

/*
 * Shows a progress window that runs a supplied action on a thread-pool thread once loaded, then
 * closes itself when the action returns or throws. The title passed to the constructor reaches the
 * XAML through a small view model set as DataContext, which raises PropertyChanged on each
 * assignment.
 */
using MagicalFinder.WPF.Properties;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MagicalFinder.WPF
{
    /// <summary>
    /// 検索中ウィンドウ
    /// </summary>
    public partial class ProgressWindow : Window
    {
        /// <summary>
        /// ビューモデル基底クラス
        /// </summary>
        public class ViewModelBase : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// プロパティ変更通知
            /// </summary>
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// プロパティ変更通知メソッド
            /// </summary>
            /// <param name="propertyName"></param>
            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
            {
                // The event is raised only when a listener is attached; CallerMemberName fills the
                // name, so a call from the DialogTitle setter reports "DialogTitle" without
                // passing it.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// ビューモデル
        /// </summary>
        public class ViewModel : ViewModelBase
        {
            private string _DialogTitle;
            /// <summary>
            /// ダイアログタイトル文字列
            /// </summary>
            public string DialogTitle
            {
                get { return this._DialogTitle; }
                set
                {
                    this._DialogTitle = value;
                    // Notifies on every assignment, even when the value is unchanged.
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// ビューモデル内部インスタンス
        /// </summary>
        private ViewModel m_ViewData;

        /// <summary>
        /// 実行メソッド
        /// </summary>
        private Action m_action;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="ActionTitle">アクションタイトル、ウィンドウ中央に表示</param>
        /// <param name="action">非同期で実行するメソッド</param>
        public ProgressWindow(string ActionTitle, Action action)
        {
            InitializeComponent();

            this.m_ViewData = new ViewModel();
            this.m_ViewData.DialogTitle = ActionTitle;
            // The action is only stored here; it does not start until the Loaded event.
            this.m_action = action;
            this.DataContext = this.m_ViewData;
        }

        /// <summary>
        /// ロード関数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The action runs off the UI thread, so it must not touch this window's controls
            // directly. Any exception goes to debug output only, and the caller receives no
            // failure signal.
            Task.Run(() =>
            {
				try
				{
					// 実行
					m_action.Invoke();
				}catch(Exception ex)
				{
					// 例外時
					System.Diagnostics.Debug.WriteLine(ex.ToString());
				}
                // Close must run on the UI thread, hence the dispatcher hop. It runs after success
                // or failure alike, and Invoke blocks the worker until the close completes.
                this.Dispatcher.Invoke(() =>
                {
                    //  アクション終了時はウィンドウ終了
                    this.Close();
                });
            });
        }
    }
}

using System.Windows;

namespace MagicalFinder.WPF
{
    /// <summary>
    /// パスワード入力ダイアログ
    /// ShowDialog returns true on OK; Cancel or closing the window returns false.
    /// </summary>
    public partial class PasswordWindow : Window
    {
        /// <summary>
        /// The password entered, stored when OK is pressed, so that it can be read from another
        /// thread without touching the control.
        /// </summary>
        public string PasswordText { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="DeviceName">表示するデバイス名</param>
        public PasswordWindow(string DeviceName)
        {
            InitializeComponent();

            this.DeviceNameText.Text = DeviceName;
            this.PasswordInput.Focus();
        }

        /// <summary>
        /// OKボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", GetType().Name, "OKButton_Click");

            this.PasswordText = this.PasswordInput.Password;
            this.DialogResult = true;

            App.Log.Info("END", GetType().Name, "OKButton_Click");
        }
    }
}

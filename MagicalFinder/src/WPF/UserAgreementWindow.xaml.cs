/*
 * Dialog that shows the licence HTML and reports the user's choice through DialogResult: true when
 * they agree, and false after a closing message when they decline. It has to be opened with
 * ShowDialog, because assigning DialogResult throws on a window shown any other way.
 */
using MagicalFinder.WPF.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace MagicalFinder.WPF
{
    /// <summary>
    /// UserAgreementWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class UserAgreementWindow : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UserAgreementWindow()
        {
            InitializeComponent();

            // Uses the same one-shot zoom setup as the licence page: the handler detaches itself
            // after the first navigation.
            this.SoftwareLicenseAgreementBrowser.Navigated += new WebBrowserNavigatedEventHandler(SoftwareLicenseAgreementBrowser_Navigated);
            this.SoftwareLicenseAgreementBrowser.Navigate(new Uri(PlatformUniqueUtility.GetSoftwareLicensePath()));
        }

        private void SoftwareLicenseAgreementBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            this.SoftwareLicenseAgreementBrowser.Navigated -= new WebBrowserNavigatedEventHandler(SoftwareLicenseAgreementBrowser_Navigated);
            this.SoftwareLicenseAgreementBrowser.Document.Body.Style = "zoom:65%";
        }

        /// <summary>
        /// 同意するボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AgreementButton_Click(object sender, RoutedEventArgs e)
        {
            // 終了
            this.DialogResult = true;
            // Setting DialogResult on a dialog already closes it; this Close call leaves the
            // result unchanged.
            this.Close();
        }

        /// <summary>
        /// 同意しないボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotAgreementButton_Click(object sender, RoutedEventArgs e)
        {
            // The message box is shown before the result is set, so the dialog stays open until
            // the user dismisses it; the caller then sees false.
            System.Windows.MessageBox.Show(
                        Properties.Resources.ApplicationCloseMessage, "MagicalFinder",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);

            // 終了
            this.DialogResult = false;
            this.Close();
        }
    }
}

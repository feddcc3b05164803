/*
 * Shows the licence HTML for the current culture in a Windows Forms WebBrowser control, shrinks it
 * once loaded, and offers a back button that returns to the previous page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using MagicalFinder.WPF.Properties;
using System.Windows.Forms;

namespace MagicalFinder.WPF
{
    /// <summary>
    /// SoftwareLicenseAgreementPage.xaml の相互作用ロジック
    /// </summary>
    public partial class SoftwareLicenseAgreementPage : Page
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SoftwareLicenseAgreementPage()
        {
            InitializeComponent();

            // The handler is attached before Navigate so the first completed navigation is not
            // missed.
            this.SoftwareLicenseAgreementBrowser.Navigated += new WebBrowserNavigatedEventHandler(SoftwareLicenseAgreementBrowser_Navigated);
            this.SoftwareLicenseAgreementBrowser.Navigate(new Uri(PlatformUniqueUtility.GetSoftwareLicensePath()));
        }

        private void SoftwareLicenseAgreementBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Detaching here makes the zoom apply once, after the first navigation; assigning the
            // body style replaces any inline style the document had.
            this.SoftwareLicenseAgreementBrowser.Navigated -= new WebBrowserNavigatedEventHandler(SoftwareLicenseAgreementBrowser_Navigated);
            this.SoftwareLicenseAgreementBrowser.Document.Body.Style = "zoom:65%";
        }

        /// <summary>
        /// 戻るボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, "BackButton_Click");

            // 戻る
            try
            {
                // GoBack is followed by RemoveBackEntry, which also drops a journal entry.
                // Failures, such as there being no page to go back to, are logged and not
                // rethrown.
                this.NavigationService.GoBack();
                this.NavigationService.RemoveBackEntry();
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), this.GetType().Name, "BackButton_Click");
            }

            App.Log.Info("END", this.GetType().Name, "BackButton_Click");
        }
    }
}

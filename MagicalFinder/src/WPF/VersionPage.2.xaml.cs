using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MagicalFinder.WPF
{
    /// <summary>
    /// VersionPage.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionPage : System.Windows.Controls.Page
    {
        public VersionPage()
        {
            App.Log.Info("START", this.GetType().Name, ".ctor");

            //初期化処理
            InitializeComponent();

            App.Log.Info("END", this.GetType().Name, ".ctor");
        }

        /// <summary>
        /// Vendor web site button click event processing
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">object</param>
        private void DraleNoOpenButton_Click(object sender, RoutedEventArgs e)
        {
            // Each handler logs START and END under its own method name. END is written even when
            // the body threw, because the catch only logs.
            App.Log.Info("START", this.GetType().Name, "DraleNoOpenButton_Click");

            // Process.Start with a URL opens it in the default browser. If that fails, the error
            // is only logged and the click has no visible effect.
            try
            {
                //Display vendor Web Site
                System.Diagnostics.Process.Start("http://www.vendor.example/");
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), this.GetType().Name, "DraleNoOpenButton_Click");
            }

            App.Log.Info("END", this.GetType().Name, "DraleNoOpenButton_Click");
        }

        /// <summary>
        /// End User License Agreement (EULA) button click event process
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">object</param>
        private void SoftwareLicenseAgreementButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, "SoftwareLicenseAgreementButton_Click");

            try
            {
                //End User License Agreement (EULA) screen display
                var p = new SoftwareLicenseAgreementPage();
                // NavigationService is null when the page is not hosted in a navigation frame or
                // window; the resulting exception is caught and logged.
                this.NavigationService.Navigate(p);
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), this.GetType().Name, "SoftwareLicenseAgreementButton_Click");
            }

            App.Log.Info("END", this.GetType().Name, "SoftwareLicenseAgreementButton_Click");
        }

        /// <summary>
        /// Privacy policy button click event process
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">object</param>
        private void PrivacyPolicyButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, "PrivacyPolicyButton_Click");

            try
            {
                //Display vendor Privacy Policy Site
                System.Diagnostics.Process.Start("http://www.vendor.example/privacy.htm");
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), this.GetType().Name, "PrivacyPolicyButton_Click");
            }

            App.Log.Info("END", this.GetType().Name, "PrivacyPolicyButton_Click");
        }

        /// <summary>
        /// Back Button Click Event Processing
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">Event Data</param>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", this.GetType().Name, "BackButton_Click");

            try
            {
                //Back to Device Screen
                this.NavigationService.GoBack();
                // GoBack throws when there is no back entry, and the catch below only logs it.
                // Otherwise the newest remaining back entry is removed after going back.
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

/*
 * Version and about page whose buttons open web pages, show the licence page or go back. Each
 * click handler logs START and END around its work and catches every exception, logging it instead
 * of letting it escape the event. Two handlers hand a URL to the operating system, one navigates
 * this page's host to the licence page, and one returns to the previous page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace MagicalFinder.WPF
{
    public partial class VersionPage : Page
    {
        public VersionPage()
        {
            App.Log.Info("START", GetType().Name, ".ctor");

            // Loads the page's markup, which is also where the buttons are wired to the click
            // handlers below.
            InitializeComponent();

            App.Log.Info("END", GetType().Name, ".ctor");
        }

        private void DraleNoOpenButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", GetType().Name, "DraleNoOpenButton_Click");

            try
            {
                // The URL goes to the system's default handler; if none is available, the
                // exception is logged and the page stays put.
                System.Diagnostics.Process.Start("http://www.vendor.example/");
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, "DraleNoOpenButton_Click");
            }

            App.Log.Info("END", GetType().Name, "DraleNoOpenButton_Click");
        }

        private void SoftwareLicenseAgreementButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", GetType().Name, "SoftwareLicenseAgreementButton_Click");

            try
            {
                SoftwareLicenseAgreementPage page = new SoftwareLicenseAgreementPage();
                // NavigationService is null when the page is not hosted in a navigation container;
                // the resulting exception is caught below.
                this.NavigationService.Navigate(page);
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, "SoftwareLicenseAgreementButton_Click");
            }

            App.Log.Info("END", GetType().Name, "SoftwareLicenseAgreementButton_Click");
        }

        private void PrivacyPolicyButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", GetType().Name, "PrivacyPolicyButton_Click");

            try
            {
                System.Diagnostics.Process.Start("http://www.vendor.example/privacy.htm");
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, "PrivacyPolicyButton_Click");
            }

            App.Log.Info("END", GetType().Name, "PrivacyPolicyButton_Click");
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            App.Log.Info("START", GetType().Name, "BackButton_Click");

            try
            {
                NavigationService.GoBack();
                // Drops the newest back-history entry. If GoBack throws, for example because there
                // is no back history, this line is skipped.
                NavigationService.RemoveBackEntry();
            }
            catch (Exception ex)
            {
                App.Log.Error(ex.ToString(), GetType().Name, "BackButton_Click");
            }

            App.Log.Info("END", GetType().Name, "BackButton_Click");
        }
    }
}

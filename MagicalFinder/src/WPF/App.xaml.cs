using System;
using System.Threading;
using System.Windows;
using MagicalFinder.Shared;
using MagicalFinder.WPF.Properties;

namespace MagicalFinder.WPF
{
    /// <summary>
    ///   Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private const string classname = "App";

        private static LoggingService _Log;

        /// <summary>
        /// Named mutex seen by every copy on the machine; this copy does not own it until WaitOne
        /// succeeds in Application_Startup.
        /// </summary>
        private Mutex mutex = new Mutex(false, "MagicalFinder.WPF");

        public App()
        {
            FindingDevice = false;
            AuthenticatedDevice = null;

            // Initialized before the handler is hooked, so early unhandled errors can still be
            // logged.
            Log.Initialize();

            //To handle any remaining exceptions
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
        }

        public static bool FindingDevice { get; set; }

        public static FindDeviceInfo AuthenticatedDevice { get; set; }

        public static LoggingService Log
        {
            get
            {
                if (_Log == null)
                    _Log = new LoggingService();
                return _Log;
            }
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exception = (Exception)e.ExceptionObject;
            Log.Error(exception.ToString(), GetType().Name, "CurrentDomainOnUnhandledException");
        }


        protected override void OnExit(ExitEventArgs e)
        {
            Log.Info("START", GetType().Name, "OnExit");
            
            //Unlock before terminating the application
            try
            {
                if (AuthenticatedDevice != null)
                {
                    // A failed unlock is only logged, so shutdown still completes.
                    CommunicationHelper.DeviceUnlock(AuthenticatedDevice);
                }
            }
            catch (Exception exception)
            {
                Log.Debug(exception.ToString(), GetType().Name, "OnExit");;
            }
            // This raises the Exit event, so Application_Exit releases the mutex only after the
            // device unlock attempt.
            base.OnExit(e);
            Log.Info("END", GetType().Name, "OnExit");
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Don't let us start a second instance of the WPF!
            if (!mutex.WaitOne(0, false))
            {
                MessageBox.Show(MagicalFinder.WPF.Properties.Resources.ApplicationAlreadyRunningMessage, MagicalFinder.WPF.Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Hand);
                mutex.Close();
                // Null tells Application_Exit that this copy never owned the mutex, since
                // ReleaseMutex throws for a mutex the caller does not hold.
                mutex = null;
                Shutdown();
                return;
            }

            // The licence agreement is shown before the main window opens and searches. The
            // dialog is the only window while it shows, so closing it must not end the program.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            if (new UserAgreementWindow().ShowDialog() != true)
            {
                Shutdown();
                return;
            }
            ShutdownMode = ShutdownMode.OnLastWindowClose;
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // If the mutex is in use then indicate that we are finished with it
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }
    }
}

using System.Windows;

namespace MagicalFinder.WPF
{
    /// <summary>
    /// メインウィンドウ
    /// Hosts MainPage in a frame; the row above it shows the search indicator while
    /// AppSettings.FindViewVisible is true.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            App.Log.Info("START", GetType().Name, ".ctor");

            InitializeComponent();

            this.Title = Properties.Resources.ApplicationName;
            // MainPage and the pages after it move with this frame's NavigationService.
            this.MainFrame.Navigate(new MainPage());

            App.Log.Info("END", GetType().Name, ".ctor");
        }
    }
}

/*
 * Code-behind for the main window. It publishes itself through the static Instance and uses
 * MainViewModel as its data context. Once loaded, it starts SocketServer.StartListening on a
 * thread-pool task for the loopback address on port 56201, then logs startup. Its public methods
 * let other code switch the page, open the vulnerability dialog and show or hide the window.
 */
using WelriVan.Infrastructure.Services;
using SecurityManger.model;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SecurityManger.Pages;
using System.Windows.Media.Animation;
using SecurityManger.Win;
using SecurityManger.Helper;

namespace SecurityManger
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public static MainWindow Instance { get; private set; }
        private MainViewModel mainViewModel;
        public MainWindow()
        {
            InitializeComponent();
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            // Reads the system DPI through non-public static SystemParameters properties by
            // reflection. The factor is relative to 96 DPI, so 144 DPI gives 1.5.
            PropertyInfo systemDpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
            PropertyInfo systemDpiYProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);
            int dpiX = (int)systemDpiXProperty.GetValue(null, null);
            int dpiY = (int)systemDpiYProperty.GetValue(null, null);
            double scalingFactor = dpiX / 96.0;
            // Instance points to the most recently constructed window.
            Instance = this;
            mainViewModel = new MainViewModel();
            this.DataContext = mainViewModel;
            this.Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Run(() => {
                SocketServer.StartListening("127.0.0.1", 56201);
            });
            LogerHelper.Info("程序启动");
        }
        public void ChagePage()
        {
            // Changes only SelectedPage; the radio buttons keep their checked state and icons.
            mainViewModel.SelectedPage = "Pages/VirusScan.xaml";
        }

        public void ShowVulnerabilityPage()
        {
            var setting = new VulnerabilityRecovers
            {
                Owner = this, // 设置父窗口

            };

            // 显示设置窗口
            var result = setting.ShowDialog();
        }

        public void isWindowState(bool ishow)
        {
            if (ishow)
            {
                this.Visibility = Visibility.Visible;
            }
            else
            {
                this.Visibility = Visibility.Hidden;
            }

        }

        private void win_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove needs the left button held down, hence the check.
                DragMove();
            }
        }
        private void Btn_security_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadioButton;
            if (radioButton != null)
            {

            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }

        private void btn_setting_click(object sender, RoutedEventArgs e)
        {
            // The window stays hidden while the modal settings dialog is open. ShowDialog blocks
            // until the dialog closes, then the window is shown again.
            this.Visibility = Visibility.Hidden;
            var setting = new SettingWin
            {
                Owner = this // 设置父窗口
            };

            // 显示设置窗口
            var result = setting.ShowDialog();
            this.Visibility = Visibility.Visible;
        }

        private void Button_Click_small(object sender, RoutedEventArgs e)
        {
                this.WindowState = WindowState.Minimized;
            
        }
    }
}

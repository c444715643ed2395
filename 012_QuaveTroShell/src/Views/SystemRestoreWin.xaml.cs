/*
 * Keeps at most one restore/backup window open through a static instance. The instance is created
 * on first request, brought forward on later requests and cleared when the window closes. Each
 * button asks for confirmation in a message box and closes the window on Yes; neither handler does
 * anything else.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaveTro.Shell.Views
{
    public partial class SystemRestoreWin : Window
    {
        private static SystemRestoreWin _instance;

        /// <summary>
        /// 公开静态方法：唯一实例入口
        /// </summary>
        public static void ShowInstance()
        {
            // A new window is made only when none is open; an open one that is minimized is
            // restored before being activated.
            if (_instance == null)
            {
                _instance = new SystemRestoreWin();
                _instance.Show();
            }
            else
            {
                if (_instance.WindowState == WindowState.Minimized) _instance.WindowState = WindowState.Normal;
                _instance.Activate();
            }
        }

        /// <summary>
        /// Private, so ShowInstance is the only way to create the window.
        /// </summary>
        private SystemRestoreWin()
        {
            InitializeComponent();
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // Clearing the field lets the next ShowInstance build a fresh window instead of
            // activating a closed one.
            _instance = null;
            base.OnClosed(e);
        }

        private void BtnRestore_Click(object sender, RoutedEventArgs e)
        {
            // 执行“一键还原”前的最后一次确认
            MessageBoxResult result = MessageBox.Show(this,
                "系统即将进行“一键还原”操作，这将会把所有分区状态恢复至预设的初始基线。\n\n" +
                "该过程需要强制重启并锁定输入设备，是否确认继续？",
                "系统还原",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            // Any other answer leaves the window open.
            if (result == MessageBoxResult.Yes)
            {
                this.Close();
            }
        }

        private void BtnBackup_Click(object sender, RoutedEventArgs e)
        {
            // 执行“系统备份”确认
            MessageBoxResult result = MessageBox.Show(this,
                "正在准备创建“系统全量备份快照”。此操作将保存当前的系统配置、注册表状态及应用数据，预计耗时15-20分钟。\n\n" +
                "是否立即开始备份？",
                "系统备份",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            // Any other answer leaves the window open.
            if (result == MessageBoxResult.Yes)
            {
                this.Close();
            }
        }
    }
}

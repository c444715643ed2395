/*
 * Plays a local video file in a loop for a set time and lets it be closed only through the unlock
 * window. Loading the window starts playback when the file exists. When the duration parses as a
 * positive number of seconds, it also starts a one-shot timer that closes the window. The close
 * button opens a PasswordWin owned by this window, which closes it when the right code is entered.
 * Closing the window stops the timer and closes that keypad.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using QuaveTro.Infrastructure.Services; // 引入 SQLite 服务
using QuaveTro.Infrastructure.Utils;    // 引入 QR 码生成工具
using QuaveTro.Shell.Services;          // 引入 CurrentAffairsManager 管理器
using System.Windows.Threading;       // Timer 命名空间引入

namespace QuaveTro.Shell.Views.CurrentAffairs
{
    /// <summary>
    /// VideoAffairsWin.xaml 的交互逻辑
    /// </summary>
    public partial class VideoAffairsWin : Window
    {
        private const string LogPrefix = "[VideoAffairsWin]";
        /// <summary>
        /// Only one keypad is kept. A new one is made when none exists or the last one is hidden.
        /// </summary>
        private PasswordWin _passwordWin;
        private string _filePath;
        private string _equipId;
        private string _duration;
        private DispatcherTimer _timer; // 用于倒计时的计时器

        public VideoAffairsWin(string filePath, string equipId, string duration)
        {
            InitializeComponent();
            _filePath = filePath;
            _equipId = equipId;
            _duration = duration;
        }

        private void OnVideoAffairsWinLoaded(object sender, RoutedEventArgs e)
        {
            InitApp();
        }

        /// <summary>
        /// 初始化本地视频播放逻辑
        /// </summary>
        private void InitApp()
        {
            // 播放本地视频
            PlayLocalVideo(_filePath);

            // 开启计时器倒计时
            StartDurationCountdown();
        }

        /// <summary>
        /// 按 duration 秒启动播放倒计时
        /// </summary>
        private void StartDurationCountdown()
        {
            // Empty, non-numeric, zero or negative values start no timer, so the video loops until
            // the window is unlocked. A value of "60" closes the window after one 60-second tick.
            if (!string.IsNullOrEmpty(_duration) &&
                int.TryParse(_duration, out int seconds) && seconds > 0)
            {
                WelriVan.Infrastructure.Logging.AppLog.Info($"视频转播已开启播放倒计时: {seconds} 秒", LogPrefix);

                _timer = new DispatcherTimer();
                _timer.Interval = TimeSpan.FromSeconds(seconds);
                _timer.Tick += (s, e) =>
                {
                    // Stopping the timer in its first tick makes it fire only once.
                    _timer.Stop();
                    WelriVan.Infrastructure.Logging.AppLog.Info($"播放时长 {seconds} 秒已到，关闭视频转播窗口", LogPrefix);
                    this.Close();
                };
                _timer.Start();
            }
        }

        /// <summary>
        /// 加载并播放本地视频文件
        /// </summary>
        /// <param name="filePath">本地视频物理路径</param>
        private void PlayLocalVideo(string filePath)
        {
            // A missing file is only logged, and the window stays open with nothing playing.
            if (System.IO.File.Exists(filePath))
            {
                mediaElement.Source = new Uri(filePath);
                mediaElement.Play();
                WelriVan.Infrastructure.Logging.AppLog.Info($"开始播放视频: {filePath}", LogPrefix);
            }
            else
            {
                WelriVan.Infrastructure.Logging.AppLog.Warn($"视频文件不存在，无法播放: {filePath}", LogPrefix);
            }
        }

        /// <summary>
        /// 视频播放结束时的回调（实现无缝重复播放，即 loop 逻辑）
        /// </summary>
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewinding to zero and playing again is what makes the video loop.
            mediaElement.Position = TimeSpan.Zero;
            mediaElement.Play();
        }

        /// <summary>
        /// 点击右上角关闭按钮
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            WelriVan.Infrastructure.Logging.AppLog.Info("点击右上角关闭按钮，打开解锁密码弹窗", LogPrefix);
            // 打开解锁密码窗口（以当前窗口作为 Owner）
            if (_passwordWin == null || !_passwordWin.IsVisible)
            {
                _passwordWin = new PasswordWin(this, _equipId);
                _passwordWin.Show();
            }
        }

        /// <summary>
        /// 窗口关闭时的清理操作
        /// </summary>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // 强制关闭密码弹窗
            _passwordWin?.Close();
            _passwordWin = null;

            // Stopping the timer here also covers a close by unlocking before the duration ends,
            // so the tick does not fire afterwards.
            _timer?.Stop();
            _timer = null;

            WelriVan.Infrastructure.Logging.AppLog.Info("视频转播窗口已完全关闭并释放资源", LogPrefix);
        }
    }
}

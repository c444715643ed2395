/*
 * Plays one video file from a fixed download folder in a window. It repeats the video a set number
 * of times and closes after the last play or when a timer of the given seconds fires, whichever
 * comes first. The constructor builds the path, wires a close button that reacts only to mouse
 * clicks, starts playback, starts the timer and then shows the window. Constructor errors are only
 * logged. A missing file, a playback error, the final MediaEnded and the close button all end in
 * CloseWinVideo, which stops the timer, removes the button handler and closes the window.
 */
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace QuaveTro.Shell.Views
{
    public partial class vedioCarousel : Window
    {
        // 注入路径
        private string _videoPath;
        /// <summary>
        /// Fixed folder that fileName is combined with to form the video path.
        /// </summary>
        private string _fileDir = "C:\\MG\\MG文件下载";
        private int _currentLoop = 0;
        // 配置参数
        private int _loopCount = 0;
        /// <summary>
        /// Replaced by timesecond in the constructor before the timer is built.
        /// </summary>
        private int _playDuration = 9999999;
        private DispatcherTimer _timer;
        private MouseButtonEventHandler _mouseHandler;
        public vedioCarousel(string fileName, int count, int timesecond)
        {
            
            try
            {
                
                InitializeComponent();
                // 校验目录路径，为空则关闭窗口
                if (string.IsNullOrEmpty(_fileDir))
                {
                    _timer.Stop(); // 重要：先停止循环的计时器
                    Close();       // 目录为空，直接关闭窗口
                    return;        // 阻断后续逻辑
                }
                // timesecond is the total play time in seconds before Timer_Tick closes the
                // window.
                _playDuration = timesecond;

                _videoPath = Path.Combine(_fileDir, fileName);
                
                _loopCount = count;
                RegisterMouseOnlyClick(closeBtn, () => CloseWinVideo());
                // StartVideoPlayback runs before _timer is created, which is why CloseWinVideo
                // checks _timer for null.
                StartVideoPlayback();
                _timer = new DispatcherTimer();
                _timer.Interval = TimeSpan.FromSeconds(_playDuration);
                _timer.Tick += Timer_Tick;
                _timer.Start();
                // 最后再显示窗口
                Show();
            }
            catch (Exception ex)
            {
                LogerHelper.Error("视频轮播ui" + ex);
            }
        }
        //到时间停止播放
        private void Timer_Tick(object sender, EventArgs e)
        {
            // The timer limit ends playback whatever loops remain.
            _timer.Stop();                // 停止计时器
            Close();
        }

        /// <summary>
        /// 启动视频播放逻辑
        /// </summary>
        public void StartVideoPlayback()
        {
            try
            {
                // 仅当文件存在时执行
                if (File.Exists(_videoPath))
                {
                    // 加载并播放本地视频文件
                    mediaElement.Source = new Uri(_videoPath);
                    mediaElement.Play();
                }
                else
                {
                    LogerHelper.Error("视频宣发文件不存在"+_videoPath);
                    CloseWinVideo();//直接退出
                }
            }
            catch (Exception ex)
            {
                // 异常处理：记录日志，避免视频启动失败导致整个窗口崩溃
               LogerHelper.Error("开始视频轮播错误1" + ex);
                CloseWinVideo();//直接退出
            }
        }

        //视频播放完成
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // With count 3, ends one and two replay and the third end closes, for three plays; a
            // count of 0 or 1 gives a single play.
            _currentLoop++; // 循环计数+1

            // 如果没播满配置次数，重新播放
            if (_currentLoop < _loopCount)
            {
                // Rewinding to zero before Play restarts the same file from the beginning.
                mediaElement.Position = TimeSpan.Zero;
                mediaElement.Play();
            }
            else
            {
                CloseWinVideo();
            }
        }

        /// <summary>
        /// 注册仅鼠标单击的事件处理器（禁用触摸触发）
        /// </summary>
        /// <param name="btn">目标按钮</param>
        /// <param name="onClick">单击后要执行的操作</param>
        private void RegisterMouseOnlyClick(Button btn, Action onClick)
        {
            // e.StylusDevice is null for a real mouse and set for mouse events promoted from
            // stylus or touch, so touches do not close. The handler is added with handledEventsToo
            // set to true, so it still runs after the Button marks the event handled.
            _mouseHandler = (s, e) =>
            {
                // 核心：仅当输入设备是鼠标（而非触摸）时，才执行单击逻辑
                if (e.StylusDevice == null)
                {
                    onClick?.Invoke();
                }
            };
            // 监听鼠标左键事件（MouseLeftButtonUp）
            btn.AddHandler(Button.MouseLeftButtonUpEvent, _mouseHandler, true);
        }
        /// <summary>
        /// 清理事件处理器
        /// </summary>
        public void CleanupMouseOnlyClick(Button btn)
        {
            // Nulling the field makes a second cleanup call do nothing.
            if (_mouseHandler != null)
            {
                btn.RemoveHandler(Button.MouseLeftButtonUpEvent, _mouseHandler);
                _mouseHandler = null;
            }
        }

        // ========== 保留原有功能 ==========

        /// <summary>
        /// 关闭视频轮播窗口
        /// </summary>
        public void CloseWinVideo()
        {
            try
            {
                // 清理定时器资源
                if (_timer != null)
                {
                    // Stopping the timer keeps Timer_Tick from calling Close again after this
                    // close.
                    _timer.Stop();
                }
                // 清理事件处理器
                if (closeBtn != null)
                {
                    CleanupMouseOnlyClick(closeBtn);
                }
                // Closing happens after the cleanup steps; an exception in any of them is logged
                // and the window may stay open.
                this.Close();
            }
            catch (Exception ex)
            {
                LogerHelper.Error("停止视频轮播错误" + ex);
            }
        }
    }
}

/*
 * Shows a list of images one at a time in a separate black, maximized, topmost window built in
 * code, switching images every 10 seconds with a DispatcherTimer. It closes that window once the
 * list has been shown the requested number of rounds. StartSlideshow resets the counters, builds
 * the window, image and close button, starts the timer and calls Timer_Tick at once so the first
 * image needs no wait. CloseFullscreenWindow stops the timer, removes the button's mouse handler
 * and closes the window. It is reached from the button, from the end of the rounds, and before
 * each new slideshow. The picCarousel window hides itself in its constructor and only holds this
 * logic.
 */
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace QuaveTro.Shell.Views
{
    /// <summary>
    /// picCarousel.xaml 的交互逻辑
    /// </summary>
    public partial class picCarousel : Window
    {
        /// <summary>
        /// Default list, replaced by the paths given to StartSlideshow.
        /// </summary>
        private string[] imagePaths = new string[]
            {
                System.IO.Path.Combine(@"C:\MG\MG文件下载", "测试图片1.jpg"),
                System.IO.Path.Combine(@"C:\MG\MG文件下载", "测试图片2.jpg"),
            };
        private int rotationCount;

        private int currentImageIndex;

        private int currentRotation;

        private DispatcherTimer timer;

        private int currentRound;
        /// <summary>
        /// Number of full passes through imagePaths; set from count.
        /// </summary>
        private int RoundAll;

        // 内部持有的全屏窗口
        private Window _fullscreenWindow;
        // 持有组件引用
        private Grid _grid;
        private Button _closeBtn;
        // 鼠标点击事件处理器
        private MouseButtonEventHandler _mouseHandler;

        public picCarousel()
        {
            InitializeComponent();
            this.Hide();
        }

        public void StartSlideshow(string[] paths, int count)
        {
            // Null or empty paths, or a count of zero or less, return without touching any state.
            if (paths == null || paths.Length == 0 || count <= 0) return;

            this.imagePaths = paths;
            this.rotationCount = count;
            this.currentImageIndex = 0;
            this.currentRotation = 0;
            this.currentRound = 0;
            this.RoundAll = count;

            // Tears down a previous window and timer before the fields pointing to them are
            // replaced.
            CloseFullscreenWindow();
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(10);
            timer.Tick += Timer_Tick;

            // 生成全屏窗口
            _fullscreenWindow = new Window();
            _fullscreenWindow.WindowStyle = WindowStyle.None;
            _fullscreenWindow.WindowState = WindowState.Maximized;
            _fullscreenWindow.Background = Brushes.Black;
            _fullscreenWindow.Topmost = true;

           

            // 创建图片和关闭按钮
                imageControl = new Image();
                // The close button sits in the bottom-right corner at 0.3 opacity and is wired
                // only to real mouse left clicks.
                _closeBtn = new Button
                {
                    Content = "⛝",
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Margin = new Thickness(2, 2, 10, 10),
                    FontSize = 32,
                    BorderThickness = new Thickness(0),
                    Background = Brushes.Transparent,
                    Opacity = 0.3,
                };

                // 仅鼠标左键触发关闭
                RegisterMouseOnlyClick(_closeBtn, CloseFullscreenWindow);

                // 布局
                _grid = new Grid();
                _grid.Children.Add(imageControl);
                _grid.Children.Add(_closeBtn);
                _fullscreenWindow.Content = _grid;

                // 启动轮播
                timer.Start();
                // Manual first tick, so the first image appears at once and not after the first
                // 10-second interval.
                Timer_Tick(timer, EventArgs.Empty);

                // 显示
                _fullscreenWindow.Show();
           

        }

        /// <summary>
        /// Worked example with two paths and count 1: tick 1 shows image 0, tick 2 shows image 1,
        /// and tick 3 finds the index past the end, resets it and raises the round to 1. That
        /// equals RoundAll, so the window closes about 20 seconds after start.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // 轮播循环判断
            if (currentImageIndex >= imagePaths.Length && currentRound < RoundAll)
            {
                currentImageIndex = 0;
                currentRound++;
            }

            // 轮播结束自动关闭
            if (currentRound >= RoundAll)
            {
                CloseFullscreenWindow();
                return;
            }

            // 加载当前图片
            try
            {
                BitmapImage bitmap = new BitmapImage(new Uri(imagePaths[currentImageIndex], UriKind.Absolute));
                imageControl.Source = bitmap;
            }
            catch (Exception ex)
            {
                // A failed load keeps the previous image on screen, and the index still advances.
                Console.WriteLine("图片加载失败: " + imagePaths[currentImageIndex] + ", 错误信息: " + ex.Message);
            }

            currentImageIndex++;
        }

        /// <summary>
        /// 关闭窗口（给VM命令调用）
        /// </summary>
        public void CloseFullscreenWindow()
        {
            try
            {
                if (timer != null)
                {
                    timer.Stop();
                }
                if (_closeBtn != null)
                {
                    CleanupMouseOnlyClick(_closeBtn);
                }
                if (_fullscreenWindow != null)
                {
                    _fullscreenWindow.Close();
                    // Setting the field to null lets a later call skip the Close.
                    _fullscreenWindow = null;
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("关闭图片轮播错误" + ex);
            }
        }

        #region 仅鼠标点击
        /// <summary>
        /// A non-null StylusDevice marks mouse events promoted from touch or pen, which are
        /// ignored. handledEventsToo is needed because Button marks MouseLeftButtonUp as handled
        /// itself.
        /// </summary>
        private void RegisterMouseOnlyClick(Button btn, Action onClick)
        {
            _mouseHandler = (s, e) =>
            {
                if (e.StylusDevice == null)
                {
                    onClick?.Invoke();
                }
            };
            btn.AddHandler(Button.MouseLeftButtonUpEvent, _mouseHandler, handledEventsToo: true);
        }

        /// <summary>
        /// Only one handler is held; after removal the field is null, so a second call does
        /// nothing.
        /// </summary>
        public void CleanupMouseOnlyClick(Button btn)
        {
            if (_mouseHandler != null)
            {
                btn.RemoveHandler(Button.MouseLeftButtonUpEvent, _mouseHandler);
                _mouseHandler = null;
            }
        }
        #endregion
    }
}

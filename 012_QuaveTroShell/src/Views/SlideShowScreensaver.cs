/*
 * Runs an idle-triggered fullscreen image slideshow. A one-second idle timer counts ticks. Every
 * tenth tick it compares a PNG-encoded screenshot with the previous one, adding 10,000 ms to an
 * unchanged-screen counter or resetting it. Each tick also reads the last-input time through
 * GetLastInputInfo. When both input idle time and unchanged-screen time pass the threshold, it
 * shows the first image, starts the slide timer and shows the window maximized and topmost;
 * renewed input stops the slides and hides the window. An optional start/stop window, checked at
 * construction and on each tick, shuts everything down once the current time falls outside it.
 */
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace QuaveTro.Shell.Views
{
    public partial class SlideShowScreensaver : Window
    {
        /// <summary>
        /// Matches the Win32 RECT layout of four 32-bit ints, so the taskbar bounds can be
        /// marshalled back from SHAppBarMessage.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        /// <summary>
        /// Sequential layout matching the shell's APPBARDATA; cbSize must hold the marshalled size
        /// before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct APPBARDATA
        {
            public uint cbSize;
            public IntPtr hWnd;
            public uint uCallbackMessage;
            public uint uEdge;
            public RECT rc;
            public IntPtr lParam;
        }

        /// <summary>
        /// Message codes for SHAppBarMessage; only GetTaskbarPos is sent in this class.
        /// </summary>
        enum ABM : int
        {
            New = 0,
            Remove = 1,
            QueryPos = 2,
            SetPos = 3,
            GetState = 4,
            GetTaskbarPos = 5,
            Activate = 6,
            GetAutoHideBar = 7,
            SetAutoHideBar = 8,
            WindowPosChanged = 9,
            SetState = 10
        }

        [DllImport("shell32.dll")]
        private static extern int SHAppBarMessage(int msg, ref APPBARDATA data);


        private DispatcherTimer _slideshowTimer;
        private DispatcherTimer _idleTimer;
        private string[] _imagePaths;
        /// <summary>
        /// 获取任务栏高度
        /// </summary>
        /// <returns></returns>
        private static int GetTaskbarHeight()
        {
            // A taskbar rectangle from Top 1040 to Bottom 1080 gives 40. For a taskbar docked on a
            // side, the rectangle spans the screen height, so the result equals that height.
            APPBARDATA data = new APPBARDATA();
            data.cbSize = (uint)Marshal.SizeOf(data);
            int result = SHAppBarMessage((int)ABM.GetTaskbarPos, ref data);

            if (result == 1) // TRUE
            {
                // 计算任务栏高度
                return data.rc.Bottom - data.rc.Top;
            }
            else
            {
                // 如果没有找到任务栏，返回默认值
                return 40; // 你可以根据需要调整默认值
            }
        }


        private int _currentImageIndex = 0;
        /// <summary>
        /// Computed once when the class is first used, so a later change to the taskbar is not
        /// reflected in the screenshot size.
        /// </summary>
        private static int TaskHeight = GetTaskbarHeight();
        private bool _isSlideshowRunning = false;
        /// <summary>
        /// Threshold handed to IsUserActive; it is always assigned together with _IDLE_THRESHOLD.
        /// </summary>
        private uint _timenow = 0;

        private byte[] _previousScreenshotData = null;
        /// <summary>
        /// Milliseconds of consecutively unchanged screen, grown in 10,000 ms steps on every tenth
        /// idle tick and reset to 0 when a change is seen.
        /// </summary>
        private uint _time10 = 0;
        private int _time10S = 0;//定时器计数

        private DateTime startTime = new DateTime();//开始时间
        private DateTime stopTime = new DateTime();//结束时间
        /// <summary>
        /// Any value other than "0" turns on the start/stop window checks.
        /// </summary>
        private string _isPermanent = "";//是否永久
        /// <summary>
        /// Threshold in milliseconds, compared both with input idle time and with _time10.
        /// </summary>
        uint _IDLE_THRESHOLD = 0;
        public SlideShowScreensaver(string[] imagePaths, int fullOrright, int timeS, uint timeOverStart, string isPermanent, DateTime start, DateTime stop)
        {
            InitializeComponent();
            _IDLE_THRESHOLD = _timenow = timeOverStart;//键盘和活动时间
            _imagePaths = imagePaths;
            if (fullOrright == 0)
            {
                img.Stretch = System.Windows.Media.Stretch.Fill;
            }
            else
            {
                img.Stretch = System.Windows.Media.Stretch.Uniform;
            }
            _isPermanent = isPermanent;
            if (isPermanent != "0")
            {
                startTime = start;
                stopTime = stop;
                // Outside the window the constructor returns before creating either timer, leaving
                // both null; later calls reach them only through ?. or through ticks that cannot
                // start.
                if (DateTime.Now < start || DateTime.Now > stop)
                {
                    return;
                }
            }
            _slideshowTimer = new DispatcherTimer();
            // timeS is the number of seconds each image stays on screen.
            _slideshowTimer.Interval = TimeSpan.FromSeconds(timeS);
            _slideshowTimer.Tick += SlideshowTimer_Tick;

            _idleTimer = new DispatcherTimer();
            _idleTimer.Interval = TimeSpan.FromSeconds(1);
            _idleTimer.Tick += IdleTimer_Tick;
            // Only the idle timer starts here; the slide timer waits for the idle condition in
            // IdleTimer_Tick.
            _idleTimer.Start();
        }
        /// <summary>
        /// 设置屏保设置
        /// </summary>
        /// <param name="imagePaths">播放的图片路径数组</param>
        /// <param name="fullOrright">0-文件填充 1-按比例</param>
        /// <param name="timeS">切换图片时间</param>
        /// <param name="timeOverStart">多久启动</param>
        /// <param name="isPermanent">是否永久 0-不永久 1-永久</param>
        /// <param name="start">开始时间</param>
        /// <param name="stop">结束时间</param>
        public void SetSlideshowSettings(string[] imagePaths,int fullOrright, int timeS, uint timeOverStart, string isPermanent, DateTime start, DateTime stop)
        {

            // Clearing the stored screenshot makes the next comparison count as a change, so
            // unchanged-screen time is measured afresh.
            _timenow = 0;
            _previousScreenshotData = null;
            _time10 = 0;
            _time10S = 0;
            _imagePaths = imagePaths;
            _IDLE_THRESHOLD = _timenow = timeOverStart;
            if(fullOrright == 0)
            {
                img.Stretch = System.Windows.Media.Stretch.Fill;
            }
            else
            {
                img.Stretch = System.Windows.Media.Stretch.Uniform;
            }
            _isSlideshowRunning = false;
            // The old timers are stopped before new ones replace the fields, so their ticks no
            // longer fire.
            _slideshowTimer?.Stop();
            _idleTimer?.Stop();
            // Hides the window and clears the image so a running slideshow ends before the new
            // settings apply.
            ResetSlideshow();
            _isPermanent = isPermanent;
            if (isPermanent != "0")
            {
                startTime = start;
                stopTime = stop;
                if (DateTime.Now < start || DateTime.Now > stop)
                {
                    // Outside the window, this returns with both timers stopped; nothing runs
                    // again until this method is called again.
                    return;
                }
            }
            _slideshowTimer = new DispatcherTimer();
            _slideshowTimer.Interval = TimeSpan.FromSeconds(timeS);
            _slideshowTimer.Tick += SlideshowTimer_Tick;
           
            _idleTimer = new DispatcherTimer();
            _idleTimer.Interval = TimeSpan.FromSeconds(1);
            _idleTimer.Tick += IdleTimer_Tick;
            _idleTimer.Start();
        }
        /// <summary>
        /// 停止屏保设置
        /// </summary>
        public void SetShutDownScreenProSettings()
        {

            // Image paths, stretch mode and thresholds are left as they are; only the counters,
            // timers and window state are reset.
            _timenow = 0;
            _previousScreenshotData = null;
            _time10 = 0;
            _time10S = 0;
            
            _isSlideshowRunning = false;
            _slideshowTimer?.Stop();
            _idleTimer?.Stop();
            ResetSlideshow();
            Console.WriteLine("已经停止屏保设置");
        }
        private void IdleTimer_Tick(object sender, EventArgs e)
        {
            // GetLastInputInfo

            LASTINPUTINFO lastInput;
            lastInput = new LASTINPUTINFO();
            lastInput.cbSize = (uint)Marshal.SizeOf(lastInput);
            lastInput.dwTime = 0;
            // Counts one-second ticks toward the next screenshot comparison.
            _time10S++;

            if (_isPermanent != "0")
            {
                if (DateTime.Now < startTime || DateTime.Now > stopTime)
                {
                    // This also stops the idle timer itself, so ticking does not resume when the
                    // window opens again; SetSlideshowSettings has to be called.
                    SetShutDownScreenProSettings();
                    return;
                }
            }
            // With a 60,000 ms threshold, six unchanged comparisons in a row (sixty seconds) bring
            // _time10 to 60,000 and meet the screen condition.
            if (_time10S == 10)
            {

                // 截取当前屏幕
                bool isChange = IsScreenChanged();
                if (!isChange)
                {
                    _time10 += 1000 * 10;
                }
                else
                {
                    _time10 = 0;
                }
                _time10S = 0;
            }
            Console.WriteLine("截图定时器累加中 " + _time10S + " 截图计时" + _time10);
            if (GetLastInputInfo(ref lastInput))
            {
                // Both values are milliseconds from the same tick counter; the uint cast keeps the
                // subtraction correct after Environment.TickCount wraps to negative.
                uint idleTime = (uint)(Environment.TickCount) - lastInput.dwTime;
                Console.WriteLine(idleTime + "输入时间");

                // 判断是否处于活动状态
                bool isUserActive = IsUserActive(_timenow);

                // IsUserActive reports activity while idle time is under threshold plus 1,000 ms.
                // The slideshow therefore starts only after roughly one more second of idleness,
                // e.g. past 61,000 ms for a 60,000 ms threshold.
                if (idleTime > _IDLE_THRESHOLD && !_isSlideshowRunning && !isUserActive && _time10 >= _IDLE_THRESHOLD)
                {
                    _isSlideshowRunning = true;
                    // Show Direct
                    ShowNextImage();
                    // The first image is shown at once so the window is not blank until the first
                    // slide interval elapses.
                    _slideshowTimer.Start();
                    StartSlideshow();
                    Console.WriteLine("已经第一次开启屏保");
                }
                else if (idleTime < _IDLE_THRESHOLD | isUserActive && _isSlideshowRunning)
                {
                    // Because | binds tighter than &&, this branch runs when the slideshow is
                    // running and either idle time dropped below the threshold or IsUserActive
                    // reported activity.
                    _isSlideshowRunning = false;
                    _slideshowTimer.Stop();
                    ResetSlideshow();
                }
            }
        }
        #region 判断相同屏幕是否活动
        /// <summary>
        /// Stores each new screenshot's bytes for the next call, so every comparison is against the
        /// screenshot taken ten ticks earlier. Any exception returns false, which IdleTimer_Tick
        /// counts as an unchanged screen and adds to _time10.
        /// </summary>
        private bool IsScreenChanged()
        {
            try
            {


                // 截取当前屏幕
                var screenshot = GetScreenshot();
                var currentScreenshotData = ImageToByteArray(screenshot);

                bool isScreenChanged = false;

                // 检查前一张截图
                if (_previousScreenshotData == null)
                {
                    // 第一次截图，认为屏幕有变化
                    isScreenChanged = true;
                }
                else
                {
                    // 比较当前截图和前一张截图
                    isScreenChanged = !currentScreenshotData.SequenceEqual(_previousScreenshotData);
                }
                // 更新前一张截图数据
                _previousScreenshotData = currentScreenshotData;

                // 返回屏幕是否有变化
                return isScreenChanged;
            }
            catch (Exception ex)
            {
                Console.WriteLine("判断屏幕截图是否相同错误" + ex);
                LogerHelper.Error("判断屏幕截图是否相同错误" + ex);
                // 如果出现错误，假设屏幕没有变化
                return false;
            }

        }

        private System.Drawing.Bitmap GetScreenshot()
        {
            var screenBounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            // The height excludes the taskbar height found at class load, unless the taskbar spans
            // the full screen height, but CopyFromScreen copies the full screen size into this bitmap.
            int bitmapHeight = screenBounds.Height - TaskHeight;
            if (bitmapHeight <= 0) bitmapHeight = screenBounds.Height;
            var bitmap = new System.Drawing.Bitmap(screenBounds.Width, bitmapHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            {
                // Copies from the screen origin at the primary screen's full size, so only the
                // primary screen is captured.
                g.CopyFromScreen(0, 0, 0, 0, screenBounds.Size);
            }
            return bitmap;
        }
        // 将 Bitmap 转换为字节数组
        private byte[] ImageToByteArray(System.Drawing.Bitmap image)
        {
            // The whole PNG encoding becomes the byte array that IsScreenChanged compares element
            // by element.
            using (var ms = new System.IO.MemoryStream())
            {
                // 将图像保存到内存流中
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                // 返回字节数组
                return ms.ToArray();
            }
        }
        #endregion
        /// <summary>
        /// Reads idle time again on its own and returns true when it is below time + 1,000 ms. If
        /// GetLastInputInfo fails, idleTime stays 0 and the user counts as active.
        /// </summary>
        private bool IsUserActive(uint time)
        {
            long lastInputTicks = 0;
            uint idleTime = 0;

            int lastInputInfoSize = Marshal.SizeOf(typeof(LASTINPUTINFO));
            LASTINPUTINFO lastInputInfo;
            lastInputInfo = new LASTINPUTINFO();
            lastInputInfo.cbSize = (uint)lastInputInfoSize;
            int envTicks = Environment.TickCount;

            if (GetLastInputInfo(ref lastInputInfo))
            {
                lastInputTicks = lastInputInfo.dwTime;
                idleTime = (uint)(envTicks - lastInputTicks);
                Console.WriteLine(idleTime + "活动时间");
            }

            // 如果空闲时间小于键盘时间阈值，或者空闲时间小于会话时间阈值，则认为活动
            return idleTime <( time + 1000 );
        }
        /// <summary>
        /// Layout for GetLastInputInfo; callers set cbSize to the marshalled size before each call.
        /// </summary>
        struct LASTINPUTINFO
        {
            public uint cbSize; // 结构体的大小
            public uint dwTime; // 最后输入事件的时间（毫秒）
        }

        [DllImport("user32.dll")]
        static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        private void SlideshowTimer_Tick(object sender, EventArgs e)
        {
            ShowNextImage();
        }

        /// <summary>
        /// Requires at least one path, since index 0 is read first. Each call loads the current
        /// file and advances the index, wrapping after the last one: with three paths the order is
        /// 0, 1, 2, 0.
        /// </summary>
        private void ShowNextImage()
        {

            string imagePath = _imagePaths[_currentImageIndex];
            // The Uri constructor needs an absolute path or URI string here.
            BitmapImage bitmap = new BitmapImage(new Uri(imagePath));
            img.Source = bitmap;
            _currentImageIndex++;
            if (_currentImageIndex >= _imagePaths.Length)
            {
                _currentImageIndex = 0;
            }
        }

        private void ResetSlideshow()
        {
            // Resetting the index makes the next run start again from the first image.
            _currentImageIndex = 0;
            img.Source = null;
            WindowState = WindowState.Normal;
            WindowStyle = WindowStyle.SingleBorderWindow;
            Topmost = false;
            // Restores the normal bordered, non-topmost state before hiding, so StartSlideshow
            // always switches from the same starting state.
            Hide();
        }

        private void StartSlideshow()
        {
            // Maximized, borderless and topmost makes the window cover the screen while slides
            // run.
            WindowState = WindowState.Maximized;
            WindowStyle = WindowStyle.None;
            Topmost = true;
            Show();
        }
    }
}

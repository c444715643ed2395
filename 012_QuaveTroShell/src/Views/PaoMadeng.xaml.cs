/*
 * Shows a 40-pixel-high strip along the top of the primary screen that scrolls text sideways when
 * an IsNotice event of Type 3 arrives, and adds extended window styles once the native handle
 * exists so the strip does not take mouse input. A notice with isShow false cancels playback. A
 * notice with isShow true starts one of two runs: a counted run of single 10-second passes when
 * PlayTimes is above zero, or a 30-second repeating scroll otherwise. Each start increments
 * _playbackSessionId and replaces _playbackCts, so a run that ends after being replaced sees a
 * newer id or a cancelled token and does not publish. A run that ends normally publishes a Type 3
 * hide notice, which comes back to HandleNotice as a cancel.
 */
using QuaveTro.Infrastructure.Events;
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;
using QuaveTro.Shell.ViewModels;
using Prism.Events;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace QuaveTro.Shell.Views
{
    /// <summary>
    /// PaoMadeng.xaml 的交互逻辑
    /// </summary>
    public partial class PaoMadeng : Window
    {
        /// <summary>
        /// GWL_EXSTYLE selects the extended-style word; SetClickThroughStyle ORs the other two
        /// flags into it, so mouse input is meant to pass through and the window is marked as a
        /// tool window.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_TOOLWINDOW = 0x00000080;

        private readonly IEventAggregator _ea;
        /// <summary>
        /// Token source of the run now playing. Each start replaces it, CancelPlayback cancels and
        /// disposes it, and it is null when nothing is playing.
        /// </summary>
        private CancellationTokenSource _playbackCts;
        /// <summary>
        /// Incremented on every start and on every hide. A run compares the value it captured with
        /// this field to tell whether it has been replaced.
        /// </summary>
        private int _playbackSessionId;

        [DllImport("user32.dll")] private static extern int GetWindowLong(IntPtr hwnd, int index);
        [DllImport("user32.dll")] private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        public PaoMadeng(IEventAggregator ea)
        {
            _ea = ea;
            // Any failure here is logged rather than thrown. If it happens before Subscribe, the
            // window exists but never reacts to notices.
            try
            {
                InitializeComponent();
                ApplyTopBarLayout();
                // UIThread delivery is needed because HandleNotice touches animations and the
                // cancellation source, which belong to the window's thread.
                _ea.GetEvent<Infrastructure.Events.IsNotice>().Subscribe(HandleNotice, ThreadOption.UIThread);
            }
            catch (Exception ex)
            {
                LogerHelper.Error("跑马灯ui" + ex);
            }   

        }
        /// <summary>
        /// Called both from the constructor and from Loaded, so the strip ends up at 0,0 and spans
        /// the primary screen width.
        /// </summary>
        private void ApplyTopBarLayout()
        {
            Left = 0;
            Top = 0;
            Width = SystemParameters.PrimaryScreenWidth;
            Height = 40;
            ShowInTaskbar = false;
            Focusable = false;
        }
        /// <summary>
        /// The HWND first exists at this point, so the style change cannot happen any earlier.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            SetClickThroughStyle();
        }
        private void SetClickThroughStyle()
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            // With no handle there is nothing to restyle, and the window keeps its normal
            // hit-testing.
            if (hwnd == IntPtr.Zero) return;
            int exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            // The OR keeps all existing extended bits and only adds the two flags.
            SetWindowLong(hwnd, GWL_EXSTYLE, exStyle | WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyTopBarLayout();
        }
        private void HandleNotice(Infrastructure.Models.NoticeTypes noticeTypes)
        {
            // Notices of any other Type are left to other listeners.
            if (noticeTypes.Type != 3) return;
            // Both a hide and a new show must first stop the current scroll and cancel its
            // awaiting run.
            CancelPlayback();
            if (!noticeTypes.isShow)
            {
                // Bumping the id makes any run still in flight fail its session check, so it will
                // not publish a second hide.
                _playbackSessionId++;
                return;
            }
            // Queued at Loaded priority, which runs after pending data-binding and render work, so
            // the text being measured is current.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (noticeTypes.PlayTimes > 0)
                {
                    StartScheduledPlayback(noticeTypes.PlayTimes);
                    return;
                }
                StartInstantPlayback();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// async void: no caller awaits this, so every exception has to be caught inside.
        /// </summary>
        private async void StartScheduledPlayback(int totalPlays)
        {
            CancelPlayback();
            int sessionId = ++_playbackSessionId;
            _playbackCts = new CancellationTokenSource();
            var token = _playbackCts.Token;
            var viewModel = DataContext as PaoMadengViewModel;
            try
            {
                // For each play, the callback updates the view model counter and then awaits one
                // full pass of the text. The total time is therefore PlayTimes × 10 seconds.
                await NoticePlaybackHelper.RunCountedPlaysAsync(totalPlays,
                    async (current, total) =>
                    {
                        viewModel?.UpdatePlayCount(current, total);
                        // ConfigureAwait(true) keeps each continuation on the UI thread, which the
                        // next pass needs in order to touch TextTransform.
                        await RunOneMarqueeCycleAsync(token).ConfigureAwait(true);
                    }, token).ConfigureAwait(true);
                // Publishes only if this run is still the latest and was not cancelled. A
                // cancelled run leaves through the TaskCanceledException catch without logging.
                if (sessionId == _playbackSessionId && !token.IsCancellationRequested)
                {
                    PublishHide();
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception ex) { LogerHelper.Error("跑马灯播放错误" + ex); }
        }

        /// <summary>
        /// Clears the counter and scrolls for a fixed 30 seconds, whatever the text length.
        /// </summary>
        private async void StartInstantPlayback()
        {
            CancelPlayback();
            int sessionId = ++_playbackSessionId;
            _playbackCts = new CancellationTokenSource();
            var token = _playbackCts.Token;
            var viewModel = DataContext as PaoMadengViewModel;
            viewModel?.ClearPlayCount();
            try
            {
                // At 10 seconds per pass, 30 seconds gives three passes before the hide.
                await RunMarqueeDurationAsync(30, token).ConfigureAwait(true);
                if (sessionId == _playbackSessionId && !token.IsCancellationRequested)
                {
                    PublishHide();
                }
            }
            catch (TaskCanceledException) { }
            catch (Exception ex) { LogerHelper.Error("跑马灯播放错误" + ex); }
        }

        /// <summary>
        /// Wraps one non-repeating pass in a task. The task succeeds when the animation completes
        /// and is cancelled if the token fires first; TrySet* makes whichever of the two comes
        /// second do nothing.
        /// </summary>
        private Task RunOneMarqueeCycleAsync(CancellationToken token)
        {
            var tcs = new TaskCompletionSource<bool>();
            // Returns at once for a cancelled token, so no animation starts for a run that has
            // already been replaced.
            if (token.IsCancellationRequested)
            {
                tcs.TrySetCanceled();
                return tcs.Task;
            }
            var registration = token.Register(() =>
            {
                StopMarqueeAnimation();
                tcs.TrySetCanceled();
            });
            PrepareScrollingTextLayout();
            // The distance travelled is window width plus text width in a fixed 10 seconds. With a
            // 1920 canvas and 600-wide text, X goes from 1920 to -600, which is 252 px/s, so
            // longer text scrolls faster.
            double textWidth = ScrollingText.DesiredSize.Width;
            double windowWidth = MarqueeCanvas.ActualWidth > 0 ? MarqueeCanvas.ActualWidth : ActualWidth;
            var animation = new DoubleAnimation
            {
                From = windowWidth,
                To = -textWidth,
                Duration = new Duration(TimeSpan.FromSeconds(10)),
                FillBehavior = FillBehavior.Stop
            };
            // The handler removes itself and disposes the token registration, so a finished pass
            // no longer reacts to later cancellation.
            EventHandler onCompleted = null;
            onCompleted = (s, e) =>
            {
                animation.Completed -= onCompleted;
                registration.Dispose();
                tcs.TrySetResult(true);
            };
            animation.Completed += onCompleted;
            // Clears the old animation and sets the base X to the start position. With
            // FillBehavior.Stop the text then falls back off the right edge instead of jumping
            // into view.
            TextTransform.BeginAnimation(TranslateTransform.XProperty, null);
            TextTransform.X = windowWidth;
            TextTransform.BeginAnimation(TranslateTransform.XProperty, animation);
            return tcs.Task;
        }

        /// <summary>
        /// Repeats the pass forever and bounds it with Task.Delay. On cancellation the delay throws
        /// TaskCanceledException to the caller, and the finally block stops the scroll both on
        /// timeout and on cancel.
        /// </summary>
        private async Task RunMarqueeDurationAsync(int seconds, CancellationToken token)
        {
            PrepareScrollingTextLayout();
            double textWidth = ScrollingText.DesiredSize.Width;
            double windowWidth = MarqueeCanvas.ActualWidth > 0 ? MarqueeCanvas.ActualWidth : ActualWidth;
            var animation = new DoubleAnimation
            {
                From = windowWidth,
                To = -textWidth,
                Duration = new Duration(TimeSpan.FromSeconds(10)),
                RepeatBehavior = RepeatBehavior.Forever
            };
            TextTransform.BeginAnimation(TranslateTransform.XProperty, null);
            TextTransform.X = windowWidth;
            TextTransform.BeginAnimation(TranslateTransform.XProperty, animation);
            try
            {
                await Task.Delay(seconds * 1000, token).ConfigureAwait(true);
            }
            finally
            {
                StopMarqueeAnimation();
            }
        }

        /// <summary>
        /// Measuring with infinite space makes DesiredSize the full unwrapped text width. The top
        /// offset centres the text vertically: a height of 40 with 24-high text gives 8.
        /// </summary>
        private void PrepareScrollingTextLayout()
        {
            ScrollingText.UpdateLayout();
            ScrollingText.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetTop(ScrollingText, (ActualHeight - ScrollingText.DesiredSize.Height) / 2);
        }

        private void StopMarqueeAnimation()
        {
            TextTransform.BeginAnimation(TranslateTransform.XProperty, null);
        }

        /// <summary>
        /// Stops the animation even when no run is active. Cancel runs the token's registered
        /// callbacks before Dispose, and the field is then set to null so a repeated call only
        /// stops the animation.
        /// </summary>
        private void CancelPlayback()
        {
            StopMarqueeAnimation();
            if (_playbackCts == null) return;
            _playbackCts.Cancel();
            _playbackCts.Dispose();
            _playbackCts = null;
        }

        /// <summary>
        /// Publishes on the same event this window subscribes to, so the hide comes back through
        /// HandleNotice and bumps the session id.
        /// </summary>
        private void PublishHide()
        {
            _ea.GetEvent<Infrastructure.Events.IsNotice>().Publish(new Infrastructure.Models.NoticeTypes { Type = 3, isShow = false });
        }
    }
}

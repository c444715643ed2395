/*
 * Drives a right-hand notice window with the same IsNotice playback scheme as the centre notice,
 * reacting only to Type 2, and adds a vertical ticker for long text. A one-second DispatcherTimer
 * started on Loaded moves the text element up by a fixed step on its Canvas and jumps back to the
 * top once it has moved past roughly its own height. Scrolling is enabled only when UpdateCanRoll
 * judges the text long, which is rechecked on load and on the NoticeRightTextChange message. Each
 * new show and each counted play restarts the text from the top.
 */
using QuaveTro.Infrastructure.Events;
using QuaveTro.Infrastructure.Models;
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;
using QuaveTro.Shell.ViewModels;
using QuaveTro.TanChuangLanJie.WorkControl;
using Prism.Events;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace QuaveTro.Shell.Views
{

    /// <summary>
    /// noticeright.xaml 的交互逻辑
    /// </summary>
    public partial class NoticeRight : Window
    {
        #region 字段

        private readonly IEventAggregator _ea;
        private CancellationTokenSource _playbackCts;
        private int _playbackSessionId;
        private bool _canRoll;
        /// <summary>
        /// Pixels moved per tick, not a time; the tick period is the timer's one second.
        /// </summary>
        private readonly double _rollingInterval = 40;
        /// <summary>
        /// Margin subtracted from the text height when deciding when to wrap back to the top.
        /// </summary>
        private readonly double _offset = 6;
        private DispatcherTimer _scrollTimer;
        /// <summary>
        /// Canvas.Top of the text; zero or negative while it scrolls upward.
        /// </summary>
        private double _scrollTop = 0;

        #endregion


        #region 构造函数

        public NoticeRight(IEventAggregator ea)
        {
            _ea = ea;
            try
            {
                InitializeComponent();
                var graphics = mouseFindWindows.getGraphics();
                var height = mouseFindWindows.getHeight();
                var width = mouseFindWindows.getWidth();
                // The base size of 400 by 236 is scaled the same way as the centre notice.
                Width = Math.Round(400 / graphics * width);
                Height = Math.Round(236 / graphics * height);
                // Subscribed without a thread option; only the NoticeRightTextChange message has
                // any effect.
                _ea.GetEvent<HelpJobs>().Subscribe(TextChange);
                _ea.GetEvent<IsNotice>().Subscribe(HandleNotice, ThreadOption.UIThread);
                Loaded += NoticeRight_Loaded;

            }
            catch (Exception ex)
            {
                LogerHelper.Error("右下角通知ui" + ex, null);
            }
        }

        #endregion

        #region 通知显示/播放控制

        private void HandleNotice(NoticeTypes noticeTypes)
        {
            // Type 1 events belong to the centre notice and are ignored here.
            if (noticeTypes.Type != 2) return;

            CancelPlayback();

            if (!noticeTypes.isShow)
            {
                // Invalidates a run that is still waiting to publish its hide.
                _playbackSessionId++;
                return;
            }

            // Every shown notice starts with the text at the top, even when scrolling is off.
            ResetScrollPosition();
            if (noticeTypes.PlayTimes > 0)
            {
                StartScheduledPlayback(noticeTypes.PlayTimes);
            }
            else
            {
                StartInstantPlayback();
            }
        }

        private async void StartScheduledPlayback(int totalPlays)
        {
            CancelPlayback();
            var sessionId = ++_playbackSessionId;
            _playbackCts = new CancellationTokenSource();
            var token = _playbackCts.Token;
            var viewModel = DataContext as NoticeRightViewModel;

            try
            {
                await NoticePlaybackHelper.RunCountedPlaysAsync(
                    totalPlays,
                    async (current, total) =>
                    {
                        viewModel?.UpdatePlayCount(current, total);
                        // Each counted play restarts the text from the top before its 10-second
                        // hold.
                        ResetScrollPosition();
                        await NoticePlaybackHelper.DelaySecondsAsync(10, token);
                    },
                    token);

                // The token and the session id together stop a replaced run from hiding a newer
                // one.
                if (sessionId == _playbackSessionId && !token.IsCancellationRequested)
                {
                    PublishHide();
                }
            }
            catch (TaskCanceledException) { }
        }

        private async void StartInstantPlayback()
        {
            CancelPlayback();
            var sessionId = ++_playbackSessionId;
            _playbackCts = new CancellationTokenSource();
            var token = _playbackCts.Token;
            var viewModel = DataContext as NoticeRightViewModel;
            viewModel?.ClearPlayCount();

            try
            {
                await NoticePlaybackHelper.DelaySecondsAsync(30, token);
                if (sessionId == _playbackSessionId && !token.IsCancellationRequested)
                {
                    PublishHide();
                }
            }
            catch (TaskCanceledException) { }
        }

        private void CancelPlayback()
        {
            if (_playbackCts is null)
            {
                return;
            }

            _playbackCts.Cancel();
            _playbackCts.Dispose();
            _playbackCts = null;
        }

        private void PublishHide()
        {
            _ea.GetEvent<IsNotice>().Publish(new NoticeTypes { Type = 2, isShow = false });
        }

        #endregion

        #region 视图事件
        private void TextChange(string data)
        {
            if (data != "NoticeRightTextChange")
            {
                return;
            }

            // New text starts at the top and its length is judged again; otherwise the ticker
            // keeps the previous decision.
            ResetScrollPosition();
            UpdateCanRoll();
        }
        private void NoticeRight_Loaded(object sender, RoutedEventArgs e)
        {
            // Rolling is decided here on load; the timer then ticks regardless and simply returns
            // while rolling is off.
            UpdateCanRoll();
            // 初始化并启动定时器
            _scrollTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1) // 调整更新间隔为1秒，可以根据需要调整
            };
            _scrollTimer.Tick += ScrollTimer_Tick;
            _scrollTimer.Start();
        }

        private void ResetScrollPosition()
        {
            _scrollTop = 0;
            if (noticerighttext != null)
            {
                Canvas.SetTop(noticerighttext, _scrollTop);
            }
        }

        private void UpdateCanRoll()
        {
            if (noticerighttext is null)
            {
                _canRoll = false;
            }
            else
            {
                // Scrolls when the text has 65 or more characters or the element renders taller
                // than 161; null text never scrolls. ActualHeight reflects the last layout pass.
                _canRoll = noticerighttext.Text != null && (noticerighttext.Text.Length >= 65 || noticerighttext.ActualHeight > 161);
            }

        }

        private void ScrollTimer_Tick(object sender, EventArgs e)
        {
            // Example with ActualHeight 200: the limit is 194, so the top goes 0, -40, -80, -120,
            // -160, -200, and then, since 200 exceeds 194, it resets to 0 on the next tick.
            if (noticerighttext == null || !_canRoll) return;

            // 计算向上滚动的偏移量
            if (Math.Abs(_scrollTop) <= noticerighttext.ActualHeight - _offset)
            {
                _scrollTop -= _rollingInterval; // 向上滚动
                Canvas.SetTop(noticerighttext, _scrollTop);

            }
            else
            {
                ResetScrollPosition();
            }
        }
        #endregion


    }
}

/*
 * Drives a centre notice window from IsNotice events of Type 1. A show event starts either a
 * counted run, which holds each play for 10 seconds while the view model shows the count, or a
 * single 30-second display. Both end by publishing a Type 1 hide event, which also comes back into
 * HandleNotice here. A session counter and a cancellation source ensure that only the latest run
 * may publish that hide.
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

namespace QuaveTro.Shell.Views
{
    /// <summary>
    /// notice_middle.xaml 的交互逻辑
    /// </summary>
    public partial class Notice_Middle : Window
    {
        #region 字段

        private readonly IEventAggregator _ea;
        /// <summary>
        /// Belongs to the current run only; CancelPlayback cancels, disposes and nulls it before
        /// any new run.
        /// </summary>
        private CancellationTokenSource _playbackCts;
        /// <summary>
        /// Bumped on every start and every hide, so a run that resumes after a newer event sees a
        /// mismatch and skips its hide.
        /// </summary>
        private int _playbackSessionId;

        #endregion


        #region 构造函数

        public Notice_Middle(IEventAggregator ea)
        {
            _ea = ea;
            try
            {
                InitializeComponent();
                var graphics = mouseFindWindows.getGraphics();
                var height = mouseFindWindows.getHeight();
                var width = mouseFindWindows.getWidth();
                // The base size of 600 by 480 is scaled by width over graphics from
                // mouseFindWindows; for instance, 1.25 and 1 give 600 / 1.25 * 1 = 480.
                Width = Math.Round(600 / graphics * width);
                Height = Math.Round(480 / graphics * height);
                // ThreadOption.UIThread lets the handler touch the window and view model whatever
                // thread publishes.
                _ea.GetEvent<IsNotice>().Subscribe(HandleNotice, ThreadOption.UIThread);

            }
            catch (Exception ex)
            {
                LogerHelper.Error("中心通知ui" + ex, null);
            }
        }

        #endregion

        #region 通知显示/播放控制

        private void HandleNotice(NoticeTypes noticeTypes)
        {
            // Type 2 events belong to the right-hand notice and are ignored here.
            if (noticeTypes.Type != 1) return;

            CancelPlayback();

            if (!noticeTypes.isShow)
            {
                // Incrementing here invalidates any run that is past its last await but has not
                // yet published.
                _playbackSessionId++;
                return;
            }

            // A count of zero or less falls back to the fixed 30-second display.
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
            var viewModel = DataContext as Notice_MiddleViewModel;

            try
            {
                await NoticePlaybackHelper.RunCountedPlaysAsync(
                    totalPlays,
                    async (current, total) =>
                    {
                        viewModel?.UpdatePlayCount(current, total);
                        await NoticePlaybackHelper.DelaySecondsAsync(10, token);
                    },
                    token);

                // Both checks are needed: the token covers cancellation, and the session id covers
                // a newer run that replaced this one.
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
            var viewModel = DataContext as Notice_MiddleViewModel;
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
            _ea.GetEvent<IsNotice>().Publish(new NoticeTypes { Type = 1, isShow = false });
        }

        #endregion

        #region 视图事件
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            CancelPlayback();
            // The session is bumped when the published hide event comes back through HandleNotice.
            PublishHide();
        }

        #endregion
    }
}

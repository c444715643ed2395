using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using QuaveTro.Infrastructure.Events;
using QuaveTro.Infrastructure.Models;
using QuaveTro.Infrastructure.Services;
using QuaveTro.Shell.Views;
using QuaveTro.Shell.Views.CurrentAffairs;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;
using Mp3Play = WelriVan.Infrastructure.Services.Mp3Play;

namespace QuaveTro.Shell.Services
{
    /// <summary>
    /// The UI's windows for the engine's commands and for notices. Start (App.OnInitialized) makes the five notice windows,
    /// so that their IsNotice/HelpJobs subscriptions exist, shows and hides them on IsNotice Type 1–5, and starts the
    /// command poll and the startup plans (UiCommands), whose commands open here, on the UI thread.
    /// </summary>
    public static class UiWindows
    {
        /// <summary>Notice_Middle, NoticeRight, PaoMadeng, RingBell, CountDown: Type 1–5. Held here, as the event aggregator holds its subscribers weakly.</summary>
        private static readonly List<Window> Notices = new List<Window>();
        private static IEventAggregator _ea;
        private static SlideShowScreensaver _screensaver;

        public static void Start(IContainerProvider container)
        {
            _ea = container.Resolve<IEventAggregator>();
            Notices.AddRange(new Window[] { container.Resolve<Notice_Middle>(), container.Resolve<NoticeRight>(), container.Resolve<PaoMadeng>(), container.Resolve<RingBell>(), container.Resolve<CountDown>() });
            _ea.GetEvent<IsNotice>().Subscribe(ShowOrHide, ThreadOption.UIThread);
            var dispatcher = Application.Current.Dispatcher;
            UiCommands.Start(command => dispatcher.InvokeAsync(() => Open(command)));
        }

        private static void ShowOrHide(NoticeTypes notice)
        {
            if (notice.Type < 1 || notice.Type > Notices.Count) return;
            Window win = Notices[notice.Type - 1];
            try
            {
                if (!notice.isShow) { win.Hide(); return; }
                if (notice.Type == 2 || notice.Type == 4)
                    (win.Left, win.Top) = (SystemParameters.WorkArea.Right - win.Width, SystemParameters.WorkArea.Bottom - win.Height);
                win.Show();
            }
            catch (Exception ex) { LogerHelper.Error("通知窗口显示错误" + ex); }
        }

        /// <summary>Opens the command's window (its notice is published here, on the UI thread, where the view models make their brushes).</summary>
        private static void Open(UiCommand c)
        {
            try
            {
                if (c.Notice != null) _ea.GetEvent<IsNotice>().Publish(c.Notice);
                switch (c.Window)
                {
                    case UiWindow.Video: new vedioCarousel(Path.GetFileName(c.Files[0]), c.Count, c.Seconds); break;
                    case UiWindow.Pictures: new picCarousel().StartSlideshow(c.Files, c.Count); break;
                    case UiWindow.NewsPage: CurrentAffairsManager.Instance.Show(new NewsAffairsWin(c.Url, IsLive.equipmentId, c.Seconds > 0 ? c.Seconds.ToString() : "")); break;
                    case UiWindow.NewsVideo: CurrentAffairsManager.Instance.Show(new VideoAffairsWin(c.Files[0], IsLive.equipmentId, c.Seconds > 0 ? c.Seconds.ToString() : "")); break;
                    case UiWindow.Screensaver:
                        if (_screensaver == null) _screensaver = new SlideShowScreensaver(c.Files, c.ShowType, c.Interval, c.IdleMs, c.IsPermanent, c.Start, c.Stop);
                        else _screensaver.SetSlideshowSettings(c.Files, c.ShowType, c.Interval, c.IdleMs, c.IsPermanent, c.Start, c.Stop);
                        break;
                    case UiWindow.Audio:
                        // The bell shows while the sound plays (for its seconds, else its plays) and hides when it ends.
                        string name = Path.GetFileName(c.Files[0]);
                        var dispatcher = Application.Current.Dispatcher;
                        Task.Run(async () =>
                        {
                            if (c.Seconds > 0) Mp3Play.PlayTimesmp3(name, c.Seconds);
                            else await Mp3Play.PlayTimesmp3Count(name, c.Count);
                            dispatcher.Invoke(() => _ea.GetEvent<IsNotice>().Publish(new NoticeTypes { Type = 4, isShow = false }));
                        });
                        break;
                }
            }
            catch (Exception ex) { LogerHelper.Error($"UI 指令 {c.Code} 窗口打开错误" + ex); }
        }
    }
}

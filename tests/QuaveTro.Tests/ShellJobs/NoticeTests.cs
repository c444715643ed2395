using System;
using System.Collections.Generic;
using System.Globalization;
using Prism.Commands;
using Prism.Events;
using QuaveTro.Infrastructure.Events;
using QuaveTro.Infrastructure.Models;
using QuaveTro.Shell.Services;
using QuaveTro.Shell.ViewModels;
using Xunit;

namespace QuaveTro.Tests.ShellJobs
{
    /// <summary>
    /// The notices' view models through the event aggregator, as UiWindows publishes a command's notice and the windows'
    /// close buttons publish the hide (the three text notices' view models hold WPF brushes and are followed by reading);
    /// and the tracking of the current-affairs windows.
    /// </summary>
    public class NoticeTests
    {
        private readonly EventAggregator _ea = new EventAggregator();
        private readonly List<string> _helpJobs = new List<string>();
        private readonly List<NoticeTypes> _published = new List<NoticeTypes>();

        public NoticeTests()
        {
            _ea.GetEvent<HelpJobs>().Subscribe(_helpJobs.Add);
            _ea.GetEvent<IsNotice>().Subscribe(_published.Add);
        }

        private void Publish(NoticeTypes notice) => _ea.GetEvent<IsNotice>().Publish(notice);

        [Fact]
        public void Bell_ShowsTheSoundsNameAndKeepsItWhenHidden_ItsCloseHidesIt()
        {
            // RingBellViewModel is internal: made as the view-model locator makes it, with the aggregator.
            Type type = typeof(CountDownViewModel).Assembly.GetType("QuaveTro.Shell.ViewModels.RingBellViewModel");
            object bell = Activator.CreateInstance(type, _ea);
            (string, string) Shown() => ((string)type.GetProperty("RingBellText").GetValue(bell), (string)type.GetProperty("RingBellTopText").GetValue(bell));
            Publish(new NoticeTypes { Type = 4, isShow = true, Context = "上课铃.mp3", Name = "正在打铃" });
            Publish(new NoticeTypes { Type = 1, isShow = true, Context = "别的通知", Name = "x" });
            Assert.Equal(("上课铃.mp3", "正在打铃"), Shown());

            ((DelegateCommand)type.GetProperty("RingBellClose").GetValue(bell)).Execute();
            Assert.Equal((4, false), (_published[_published.Count - 1].Type, _published[_published.Count - 1].isShow));
            Assert.Equal(("上课铃.mp3", "正在打铃"), Shown());
        }

        [Fact]
        public void Countdown_CountsTheDaysToItsDate_AndKeepsThemWhenHidden()
        {
            var vm = new CountDownViewModel(_ea);
            DateTime target = DateTime.Today.AddDays(30);
            string day = new CultureInfo("zh-CN").DateTimeFormat.GetDayName(target.DayOfWeek);
            Publish(new NoticeTypes { Type = 5, isShow = true, Context = "高考", Name = target.ToString("yyyy-MM-dd") });
            Assert.Equal(("距离：高考", "目标日 " + target.ToString("yyyy-MM-dd") + " " + day, 30), (vm.CountDownText, vm.CountDownDate, vm.CountDownDateCount));
            Assert.Contains("CountDowntextChange", _helpJobs);

            vm.CountDownClose.Execute();
            Assert.False(_published[_published.Count - 1].isShow);
            Assert.Equal(("距离：高考", 30), (vm.CountDownText, vm.CountDownDateCount));
        }

        [Fact]
        public void CurrentAffairs_ANewRebroadcastClosesTheOneOnScreen()
        {
            var manager = CurrentAffairsManager.Instance;
            var closed = new List<string>();
            manager.Replace("news", () => { closed.Add("news"); manager.Forget("news"); });
            manager.Replace("video", () => closed.Add("video"));
            Assert.Equal(new[] { "news" }, closed);
            Assert.Equal("video", manager.Current);

            manager.Forget("video"); // unlocked: closed by its keypad
            Assert.Null(manager.Current);
            manager.Replace("news2", () => closed.Add("news2"));
            Assert.Equal(new[] { "news" }, closed);
            manager.Forget("news2");
        }
    }
}

using System;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

using QuaveTro.Infrastructure.Events;
using QuaveTro.Infrastructure.Models;

namespace QuaveTro.Shell.ViewModels
{
    /// <summary>
    /// 倒计时VM
    /// </summary>
    public class CountDownViewModel : BindableBase
    {
        //EventAggregator
        private IEventAggregator _ea;

        /// <summary>
        /// 倒数内容
        /// </summary>
        private string _CountDownText = "高考";
        /// <summary>
        /// Title text shown above the day count.
        /// </summary>
        public string CountDownText
        {
            get { return _CountDownText; }
            set
            {
                // The setter publishes HelpJobs on every assignment, even when the value is
                // unchanged.
                SetProperty(ref _CountDownText, value);
                //通知客户端修改标题
                _ea.GetEvent<HelpJobs>().Publish("CountDowntextChange");
            }
        }

        /// <summary>
        /// 倒数时间
        /// </summary>
        private string _CountDownDate = "2023-5-5 星期四";
        public string CountDownDate
        {
            get { return _CountDownDate; }
            set { SetProperty(ref _CountDownDate, value); }
        }

        /// <summary>
        /// 还有几天
        /// </summary>
        private int _CountDownDateCount = 30;
        public int CountDownDateCount
        {
            get { return _CountDownDateCount; }
            set { SetProperty(ref _CountDownDateCount, value); }
        }

        /// <summary>
        /// 关闭倒计时
        /// </summary>
        public DelegateCommand CountDownClose { get; private set; }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="ea">事件聚合器</param>
        public CountDownViewModel(IEventAggregator ea)
        {
            _ea = ea;
            CountDownClose = new DelegateCommand(Countdownclose);
            _ea.GetEvent<IsNotice>().Subscribe(OpenNotice);
        }


        //订阅事件处理函数
        private void OpenNotice(NoticeTypes noticeTypes)
        {
            // Only notices of type 5 that show it feed the countdown. All other notices are ignored.
            if (noticeTypes.Type == 5 && noticeTypes.isShow)
            {
                CountDownText = "距离：" + noticeTypes.Context;
                // Name is the target date and must be in yyyy-MM-dd form, or ParseExact throws
                // inside the event handler.
                CountDownDate = "目标日 " + noticeTypes.Name + " " + weekDay(noticeTypes.Name);
                CountDownDateCount = DateCount(noticeTypes.Name);
            }
        }


        /// <summary>
        /// 获取星期几格式
        /// </summary>
        /// <param name="countDate"></param>
        /// <returns></returns>
        private string weekDay(string countDate)
        {
            // An empty date gives an empty weekday instead of a parse error.
            if (countDate == null || countDate == "") return "";
            DateTime targetDate = DateTime.ParseExact(countDate, "yyyy-MM-dd", null);
            DayOfWeek targetWeekDay = targetDate.DayOfWeek;
            // 将DayOfweek转换成中文格式
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("zh-CN");
            // The zh-CN culture makes the weekday name Chinese whatever the machine's culture is.
            string _count = ci.DateTimeFormat.GetDayName(targetWeekDay);
            return _count;
        }

        /// <summary>
        /// 获取倒计时天数
        /// </summary>
        /// <param name="countDate">目标日期</param>
        /// <returns></returns>
        private int DateCount(string countDate)
        {
            // An empty date shows 0 days left.
            if (countDate == "" || countDate == null) return 0;
            DateTime nowDate = DateTime.Now.Date;
            DateTime targetDate = DateTime.ParseExact(countDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            // Both dates are at midnight, so the difference is a whole number of days. A target 30
            // days ahead gives 30, today gives 0, and a past date gives a negative count.
            TimeSpan timeSpan = targetDate - nowDate;
            int _count = (int)timeSpan.TotalDays;
            return _count;
        }

        private void Countdownclose()
        {
            // A type 5 notice with isShow false is published to ask the host to hide the
            // countdown. This view model's own OpenNotice handler also receives it and keeps its text.
            NoticeTypes _noticeTypes = new NoticeTypes();
            _noticeTypes.Type = 5;
            _noticeTypes.isShow = false;
            _ea.GetEvent<IsNotice>().Publish(_noticeTypes);
        }
    }
}

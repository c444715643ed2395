/*
 * Drives the centre notice popup and reacts only to Type 1 notices from the shared IsNotice event.
 * A shown notice sets the text, colour, size and the current date, and starts the play-count label
 * at 1 of PlayTimes. A hide notice only resets the label. Unlike the right-hand and marquee
 * popups, it has no close command, so hiding relies on another publisher.
 */
using System;
using QuaveTro.Infrastructure.Models;
using Prism.Events;
using Prism.Mvvm;
using System.Windows.Media;
using QuaveTro.Infrastructure.Events;
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;

namespace QuaveTro.Shell.ViewModels
{
    /// <summary>
    /// 中心区域提示弹窗
    /// </summary>
    public class Notice_MiddleViewModel : BindableBase
    {
        private readonly IEventAggregator _ea;

        private string _noticeMidlleText = "Prism Unity Application";

        public string NoticeMidlleText
        {
            get { return _noticeMidlleText; }
            set { SetProperty(ref _noticeMidlleText, value); }
        }



        private string _currentDate;
        /// <summary>
        /// 当前日期
        /// </summary>
        public string CurrentDate
        {
            get { return _currentDate; }
            set
            {
                SetProperty(ref _currentDate, value);
            }
        }

        /// <summary>
        /// Black by default, and black again when a notice's colour string cannot be converted.
        /// </summary>
        private Brush _textColor = Brushes.Black;
        public Brush textColor
        {
            get { return _textColor; }
            set { SetProperty(ref _textColor, value); }
        }

        private double _textSize = 28;
        public double textSize
        {
            get { return _textSize; }
            set { SetProperty(ref _textSize, value); }
        }

        private string _playCountText = string.Empty;
        public string PlayCountText
        {
            get { return _playCountText; }
            set { SetProperty(ref _playCountText, value); }
        }

        private bool _isPlayCountVisible;
        public bool IsPlayCountVisible
        {
            get { return _isPlayCountVisible; }
            set { SetProperty(ref _isPlayCountVisible, value); }
        }

        public Notice_MiddleViewModel(IEventAggregator ea)
        {
            _ea = ea;
            // Every IsNotice publish reaches OpenNotice, and the Type check inside it filters out
            // the other popups' notices.
            _ea.GetEvent<IsNotice>().Subscribe(OpenNotice);
        }

        /// <summary>
        /// 更新播放次数显示
        /// </summary>
        public void UpdatePlayCount(int current, int total)
        {
            // Zero or negative totals hide the label; a positive total shows it, formatted from
            // current and total.
            if (total <= 0)
            {
                IsPlayCountVisible = false;
                PlayCountText = string.Empty;
                return;
            }

            IsPlayCountVisible = true;
            PlayCountText = NoticePlaybackHelper.FormatPlayCount(current, total);
        }

        public void ClearPlayCount()
        {
            IsPlayCountVisible = false;
            PlayCountText = string.Empty;
        }

        /// <summary>
        /// 打开中心通知
        /// </summary>
        /// <param name="noticeTypes"></param>
        private void OpenNotice(NoticeTypes noticeTypes)
        {
            if (noticeTypes.Type != 1)
            {
                return;
            }

            // On a hide, the text, style and date stay as they were, and only the counter is
            // reset.
            if (!noticeTypes.isShow)
            {
                ClearPlayCount();
                return;
            }

            NoticeMidlleText = noticeTypes.Context;
            ApplyTextStyle(noticeTypes);
            // The date is taken when the notice opens, not kept current, and uses a four-digit
            // year with two-digit month and day joined by dots.
            CurrentDate = DateTime.Now.ToString("yyyy.MM.dd");

            // PlayTimes 5 shows the counter as 1 of 5; any value of zero or less clears it.
            if (noticeTypes.PlayTimes > 0)
            {
                UpdatePlayCount(1, noticeTypes.PlayTimes);
            }
            else
            {
                ClearPlayCount();
            }
        }

        private void ApplyTextStyle(NoticeTypes noticeTypes)
        {
            // A blank colour leaves the current brush untouched, so a colour from an earlier
            // notice carries over.
            if (!string.IsNullOrWhiteSpace(noticeTypes.textColor))
            {
                try
                {
                    // ColorConverter reads colour names and hex forms such as "#FF0000" and throws
                    // on anything else; the catch logs the error and restores black.
                    var color = (Color)ColorConverter.ConvertFromString(noticeTypes.textColor);
                    textColor = new SolidColorBrush(color);
                }
                catch (Exception ex)
                {
                    LogerHelper.Error("中心弹窗颜色转化错误" + ex.ToString(), null);
                    textColor = Brushes.Black;
                }
            }

            // A size that fails to parse, including null, is ignored, and the previous size
            // remains.
            if (double.TryParse(noticeTypes.textSize, out double size))
            {
                textSize = size;
            }
        }
    }
}

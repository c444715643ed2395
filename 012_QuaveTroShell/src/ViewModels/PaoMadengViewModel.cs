/*
 * Drives the scrolling marquee and reacts only to Type 3 notices on the shared IsNotice event.
 * Showing one sets the text, colour, size and play-count label, while hiding one only clears the
 * label. The RingBellClose command calls CloseMarquee, which publishes a Type 3 hide notice that
 * this view model's own OpenNotice also receives.
 */
using System;
using System.Windows;
using System.Windows.Media;
using QuaveTro.Infrastructure.Events;
using QuaveTro.Infrastructure.Models;
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace QuaveTro.Shell.ViewModels
{
    public class PaoMadengViewModel : BindableBase
    {
        private string _paoMadengtext = "跑马灯 ：体外出学习，今天下午请各班长协助学习委员安排大家在课室自行学习。";

        public string PaoMadengtext
        {
            get { return _paoMadengtext; }
            set
            {
                SetProperty(ref _paoMadengtext, value);
                // Fires on each set, whether or not the text actually changed, telling HelpJobs
                // subscribers the marquee text was replaced.
                _ea.GetEvent<HelpJobs>().Publish("PaoMadengTextChange");
            }
        }

        private readonly IEventAggregator _ea;

        /// <summary>
        /// White by default, and white again after a colour conversion failure.
        /// </summary>
        private Brush _textColor = Brushes.White;

        public Brush textColor
        {
            get { return _textColor; }
            set { SetProperty(ref _textColor, value); }
        }

        /// <summary>
        /// Size 24 stays until a notice brings a size string that parses as a double.
        /// </summary>
        private double _textSize = 24;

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

        public DelegateCommand RingBellClose
        {
            get;
            private set;
        }

        public PaoMadengViewModel(IEventAggregator ea)
        {
            _ea = ea;
            RingBellClose = new DelegateCommand(CloseMarquee);
            // Subscription uses Prism's default options, so OpenNotice runs on whichever thread
            // publishes.
            _ea.GetEvent<IsNotice>().Subscribe(OpenNotice);
        }

        /// <summary>
        /// 更新播放次数显示
        /// </summary>
        public void UpdatePlayCount(int current, int total)
        {
            // With total at zero or below, the label is hidden and emptied whatever current is.
            if (total <= 0)
            {
                IsPlayCountVisible = false;
                PlayCountText = string.Empty;
                return;
            }

            IsPlayCountVisible = true;
            // current is shown as given; this class itself only ever passes 1.
            PlayCountText = NoticePlaybackHelper.FormatPlayCount(current, total);
        }

        public void ClearPlayCount()
        {
            IsPlayCountVisible = false;
            PlayCountText = string.Empty;
        }

        /// <summary>
        /// 打开跑马灯通知
        /// </summary>
        private void OpenNotice(NoticeTypes noticeTypes)
        {
            if (noticeTypes.Type != 3)
            {
                return;
            }

            // A hide keeps the marquee text and style and clears only the counter.
            if (!noticeTypes.isShow)
            {
                ClearPlayCount();
                return;
            }

            PaoMadengtext = noticeTypes.Context;
            ApplyTextStyle(noticeTypes);

            // PlayTimes 2 starts the label at 1 of 2; zero or negative hides it.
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
            // Whitespace or null colour means no change, not a reset to white.
            if (!string.IsNullOrWhiteSpace(noticeTypes.textColor))
            {
                try
                {
                    // Text the converter cannot read throws, and the catch logs it and falls back
                    // to white.
                    var color = (Color)ColorConverter.ConvertFromString(noticeTypes.textColor);
                    textColor = new SolidColorBrush(color);
                }
                catch (Exception ex)
                {
                    LogerHelper.Error("跑马灯颜色转化错误" + ex.ToString(), null);
                    textColor = Brushes.White;
                }
            }

            // Only a successfully parsed number replaces the size; "abc" or null leave it
            // unchanged.
            if (double.TryParse(noticeTypes.textSize, out double size))
            {
                textSize = size;
            }
        }

        /// <summary>
        /// 跑马灯关闭按钮
        /// </summary>
        private void CloseMarquee()
        {
            // Type 3 routes the hide to the marquee's own OpenNotice, which then clears the
            // play-count label.
            NoticeTypes noticeTypes = new NoticeTypes()
            {

                Type = 3,
                isShow = false,
            };
            _ea.GetEvent<IsNotice>().Publish(noticeTypes);
        }
    }
}

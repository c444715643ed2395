/*
 * Drives the bottom-right notice popup and reacts only to Type 2 notices arriving on the shared
 * IsNotice event. A shown notice sets the text, applies the optional colour and size strings, and
 * starts the play-count label at 1 of PlayTimes. A hide notice only clears the label. The close
 * command publishes a Type 2 hide notice on that same event, so this view model's own OpenNotice
 * receives it too and clears the counter.
 */
using System;
using System.Windows.Media;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using QuaveTro.Infrastructure.Events;
using QuaveTro.Infrastructure.Models;
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;

namespace QuaveTro.Shell.ViewModels
{
    public class NoticeRightViewModel : BindableBase
    {
        /// <summary>
        /// 右下角通知
        /// </summary>
        private string _noticeRightText = "老师集体外出学习，今天下午请各班长协助学习委员安排大家在课室自行学习。";

        public string NoticeRightText
        {
            get { return _noticeRightText; }
            set
            {
                SetProperty(ref _noticeRightText, value);
                // Published on every assignment, even when SetProperty found the value equal and
                // raised no PropertyChanged, so HelpJobs subscribers hear of each notice applied.
                _ea.GetEvent<HelpJobs>().Publish("NoticeRightTextChange");
            }
        }

        private readonly IEventAggregator _ea;

        /// <summary>
        /// Default white; ApplyTextStyle also falls back to white when a colour string fails to
        /// convert.
        /// </summary>
        private Brush _textColor = Brushes.White;

        public Brush textColor
        {
            get { return _textColor; }
            set { SetProperty(ref _textColor, value); }
        }
        private double _textSize = 20;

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

        public DelegateCommand NoticeRightClose
        {
            get;
            private set;
        }

        public NoticeRightViewModel(IEventAggregator ea)
        {
            _ea = ea;
            NoticeRightClose = new DelegateCommand(Noticerightclose);

            _ea.GetEvent<IsNotice>().Subscribe(OpenNotice);
        }

        /// <summary>
        /// 更新播放次数显示
        /// </summary>
        public void UpdatePlayCount(int current, int total)
        {
            // A total of zero or less means no counted playback, so the label is hidden and
            // emptied as in ClearPlayCount, and current is ignored.
            if (total <= 0)
            {
                IsPlayCountVisible = false;
                PlayCountText = string.Empty;
                return;
            }

            IsPlayCountVisible = true;
            // OpenNotice always passes 1 here, so advancing the count is left to outside callers
            // of this public method.
            PlayCountText = NoticePlaybackHelper.FormatPlayCount(current, total);
        }

        public void ClearPlayCount()
        {
            IsPlayCountVisible = false;
            PlayCountText = string.Empty;
        }

        /// <summary>
        /// 打开通知
        /// </summary>
        private void OpenNotice(NoticeTypes noticeTypes)
        {
            if (noticeTypes.Type != 2)
            {
                return;
            }

            if (!noticeTypes.isShow)
            {
                ClearPlayCount();
                return;
            }

            NoticeRightText = noticeTypes.Context;
            ApplyTextStyle(noticeTypes);

            // For example, PlayTimes 3 calls UpdatePlayCount(1, 3), while PlayTimes 0 hides the
            // label.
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
            // An empty or whitespace colour keeps the brush left by the previous notice, not the
            // default.
            if (!string.IsNullOrWhiteSpace(noticeTypes.textColor))
            {
                try
                {
                    var color = (Color)ColorConverter.ConvertFromString(noticeTypes.textColor);
                    textColor = new SolidColorBrush(color);
                }
                catch (Exception ex)
                {
                    LogerHelper.Error("右下角通知颜色转化错误" + ex.ToString(), null);
                    textColor = Brushes.White;
                }
            }

            // TryParse returns false for null or unreadable text, which keeps the previous size;
            // "18.5" sets 18.5 under a culture that uses a dot as the decimal separator.
            if (double.TryParse(noticeTypes.textSize, out double size))
            {
                textSize = size;
            }
        }

        /// <summary>
        /// 关闭通知弹窗
        /// </summary>
        private void Noticerightclose()
        {
            // The hide branches here read only Type and isShow, so the other fields can stay at
            // their defaults.
            NoticeTypes noticeTypes = new NoticeTypes()
            {

                Type = 2,
                isShow = false,
            };
            _ea.GetEvent<IsNotice>().Publish(noticeTypes);
        }
    }
}

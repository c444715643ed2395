using System;
using System.Windows;
using QuaveTro.Infrastructure.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using QuaveTro.Infrastructure.Events;
using QuaveTro.Infrastructure.Models;

namespace QuaveTro.Shell.ViewModels
{
    /// <summary>
    /// View model for the bell popup, which handles Type 4 notices. Unlike the others it has no
    /// play counter.
    /// </summary>
    internal class RingBellViewModel:BindableBase
    {
        private string _ringBellText= "好一朵美丽的茉莉花.mp3";

        public string RingBellText
        {
            get { return _ringBellText; }
            set { SetProperty(ref _ringBellText, value); }
        }
        private string _ringBellTopText = "正在打铃";

        public string RingBellTopText
        {
            get { return _ringBellTopText; }
            set {
                SetProperty(ref _ringBellTopText, value); 
            }
        }

        private IEventAggregator _ea;
        public DelegateCommand RingBellClose { 
            get;
             private set; 
        }
       

        public RingBellViewModel(IEventAggregator ea)
        {
            _ea = ea;
            RingBellClose = new DelegateCommand(Ringbellclose);
            //事件订阅
            _ea.GetEvent<IsNotice>().Subscribe(OpenNotice);
        }


        /// <summary>
        /// 打开通知
        /// </summary>
        /// <param name="noticeTypes"></param>
        private void OpenNotice(NoticeTypes noticeTypes)
        {
            //判断是否是打铃的类型的通知
            if (noticeTypes.Type == 4 && noticeTypes.isShow)
            {
                // Context holds the text shown in the main line and Name the heading. A hide event
                // leaves both as they were.
                this.RingBellText = noticeTypes.Context;
                this.RingBellTopText = noticeTypes.Name;
            }
        }

        /// <summary>
        /// 关闭通知弹窗
        /// </summary>
        private void Ringbellclose()
        {
            NoticeTypes noticeTypes = new NoticeTypes()
            {

                Type = 4,
                isShow = false,
            };
            // The hide event is published before the music is stopped, so subscribers react to the
            // close even if stopping the music throws.
            _ea.GetEvent<IsNotice>().Publish(noticeTypes);
            WelriVan.Infrastructure.Services.Mp3Play.StopMusic();
            // Both StopMusic and StopMusicCount are called on close.
            WelriVan.Infrastructure.Services.Mp3Play.StopMusicCount();
        }
    }
}

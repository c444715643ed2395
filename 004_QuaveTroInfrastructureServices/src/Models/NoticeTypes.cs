namespace QuaveTro.Infrastructure.Models
{
    /// <summary>
    /// 通知消息（IsNotice 事件的内容）
    /// </summary>
    public class NoticeTypes
    {
        /// <summary>1 中间通知，2 右下角通知，3 跑马灯，4 铃声，5 倒计时</summary>
        public int Type { get; set; }
        public bool isShow { get; set; }
        /// <summary>播放次数，0 为即时显示</summary>
        public int PlayTimes { get; set; }
        public string Context { get; set; }
        /// <summary>标题（铃声）或目标日期 yyyy-MM-dd（倒计时）</summary>
        public string Name { get; set; }
        public string textColor { get; set; }
        public string textSize { get; set; }
    }
}

using Prism.Events;
using QuaveTro.Infrastructure.Models;

namespace QuaveTro.Infrastructure.Events
{
    /// <summary>通知的显示与隐藏（Type 选定窗口）</summary>
    public class IsNotice : PubSubEvent<NoticeTypes> { }

    /// <summary>通知视图模型的文本变更（"NoticeRightTextChange" 等）</summary>
    public class HelpJobs : PubSubEvent<string> { }

    /// <summary>U 盘查杀已确认</summary>
    public class IsUPanVirusKill : PubSubEvent<bool> { }
}

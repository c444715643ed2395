using System.Collections.Generic;

namespace QuaveTro.Infrastructure.Models
{
    public class HomeworkItem
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string TeacherName { get; set; }
        public string StartDateTime { get; set; }
        public string EndDateTime { get; set; }
        /// <summary>HTML</summary>
        public string Remark { get; set; }
    }

    /// <summary>今日作业接口应答（Code "00000" 为成功）</summary>
    public class HomeworkApiResponse
    {
        public string Code { get; set; }
        public List<HomeworkItem> Data { get; set; }
    }

    public class ScheduleItem
    {
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Remark { get; set; }
        public string Subject { get; set; }
        public string TeacherName { get; set; }
    }

    /// <summary>教学日程接口应答：Data 以日期为键</summary>
    public class ScheduleApiResponse
    {
        public string Code { get; set; }
        public Dictionary<string, List<ScheduleItem>> Data { get; set; }
    }
}

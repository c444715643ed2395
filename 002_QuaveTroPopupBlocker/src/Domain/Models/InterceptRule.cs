using System;
using QuaveTro.PopupBlocker.Domain.Enums;

namespace QuaveTro.PopupBlocker.Domain.Models
{
    /// <summary>
    /// One row of PopupBlockerRule: a window (program path, or name when the path is unknown, plus title
    /// and class) and what to do with it, with its intercept counters. DailyIntercepts counts the day
    /// LastInterceptDate ("yyyy-MM-dd") names.
    /// </summary>
    public class InterceptRule
    {
        public int Id { get; set; }
        public RuleAction Action { get; set; }
        public string ProcessName { get; set; }
        public string ProcessPath { get; set; }
        public string WmClass { get; set; }
        public string WindowTitle { get; set; }
        public bool IsChildWindow { get; set; }
        public string LastInterceptDate { get; set; }
        public int DailyIntercepts { get; set; }
        public int TotalIntercepts { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuaveTro.Infrastructure.Services;
using WelriVan.Infrastructure.Logging;
using WelriVan.Infrastructure.Models;

namespace QuaveTro.PopupBlocker.Services
{
    /// <summary>
    /// The intercept stats not yet reported: the rows of the day log TanChuangAddlogs with isUp 'NO' (one per
    /// rule and day, written by the engine). No server endpoint for popup stats is in the code (the server
    /// calls of 009 have none), so the stats are only read and kept, still 'NO', for when one is known.
    /// TanchuangId is the rule's Id (PopupBlockerRule.Id, the log's ID column).
    /// </summary>
    public class PopupBlockerReportManager
    {
        private const string LogPrefix = "[弹窗拦截-上报] ";

        public List<TanChuangLogs> ReportUnreportedStats()
        {
            DataTable table = SQLiteHelper.GetDataTable("SELECT ID, InterceptCount, AppName, date FROM TanChuangAddlogs WHERE isUp = 'NO' ORDER BY TanchuangId");
            var stats = table == null ? new List<TanChuangLogs>() : table.Rows.Cast<DataRow>().Select(r => new TanChuangLogs
            {
                TanchuangId = Convert.ToInt32(r["ID"]),
                InterceptCount = Convert.ToInt32(r["InterceptCount"]),
                AppName = Convert.ToString(r["AppName"]),
                date = Convert.ToString(r["date"])
            }).ToList();
            AppLog.Info($"{stats.Count} 条未上报的拦截统计保留在本地（没有弹窗统计的上报接口）。", LogPrefix);
            return stats;
        }
    }
}

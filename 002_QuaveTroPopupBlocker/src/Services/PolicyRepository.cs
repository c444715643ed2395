using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using QuaveTro.Infrastructure.Services;
using QuaveTro.PopupBlocker.Domain.Enums;
using QuaveTro.PopupBlocker.Domain.Interfaces;
using QuaveTro.PopupBlocker.Domain.Models;

namespace QuaveTro.PopupBlocker.Services
{
    /// <summary>The rules in the main database's PopupBlockerRule table (through 004's SQLiteHelper).</summary>
    public class PolicyRepository : IPolicyRepository
    {
        private const string Now = "strftime('%Y-%m-%d %H:%M:%S', 'now', 'localtime')";

        public IEnumerable<InterceptRule> GetAllRules()
        {
            DataTable table = SQLiteHelper.GetDataTable("SELECT * FROM PopupBlockerRule ORDER BY Id");
            if (table == null) return new List<InterceptRule>();
            return table.Rows.Cast<DataRow>().Select(r => new InterceptRule
            {
                Id = Convert.ToInt32(r["Id"]),
                Action = (RuleAction)Convert.ToInt32(r["Action"]),
                ProcessName = Convert.ToString(r["ProcessName"]),
                ProcessPath = Convert.ToString(r["ProcessPath"]),
                WmClass = Convert.ToString(r["WmClass"]),
                WindowTitle = Convert.ToString(r["WindowTitle"]),
                IsChildWindow = Convert.ToInt32(r["IsChildWindow"]) != 0,
                LastInterceptDate = Convert.ToString(r["LastInterceptDate"]),
                DailyIntercepts = Convert.ToInt32(r["DailyIntercepts"]),
                TotalIntercepts = Convert.ToInt32(r["TotalIntercepts"]),
                CreatedAt = DateTime.TryParse(Convert.ToString(r["CreatedAt"]), out var created) ? created : default,
                UpdatedAt = DateTime.TryParse(Convert.ToString(r["UpdatedAt"]), out var updated) ? updated : default
            }).ToList();
        }

        public void SetRule(RuleAction action, string processName, string processPath, string wmClass, string windowTitle, bool isChildWindow)
        {
            var values = new object[] { (int)action, processName ?? "", processPath ?? "", wmClass ?? "", windowTitle ?? "", isChildWindow ? 1 : 0 };
            if (SQLiteHelper.ExecuteNonQuery("UPDATE PopupBlockerRule SET Action = @p0, ProcessName = @p1, WmClass = @p3, IsChildWindow = @p5, UpdatedAt = " + Now +
                " WHERE ProcessPath = @p2 AND WindowTitle = @p4", Parameters(values)) > 0) return;
            SQLiteHelper.ExecuteNonQuery("INSERT INTO PopupBlockerRule (Action, ProcessName, ProcessPath, WmClass, WindowTitle, IsChildWindow, CreatedAt, UpdatedAt)" +
                " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, " + Now + ", " + Now + ")", Parameters(values));
        }

        public void ClearRuleByTarget(string processPath, string windowTitle) =>
            SQLiteHelper.ExecuteNonQuery("DELETE FROM PopupBlockerRule WHERE ProcessPath = @p0 AND WindowTitle = @p1", Parameters(new object[] { processPath ?? "", windowTitle ?? "" }));

        /// <summary>The daily count restarts at 1 on the first intercept of a new day.</summary>
        public void RecordIntercept(int ruleId) =>
            SQLiteHelper.ExecuteNonQuery("UPDATE PopupBlockerRule SET TotalIntercepts = TotalIntercepts + 1," +
                " DailyIntercepts = CASE WHEN LastInterceptDate = @p1 THEN DailyIntercepts + 1 ELSE 1 END, LastInterceptDate = @p1 WHERE Id = @p0",
                Parameters(new object[] { ruleId, DateTime.Now.ToString("yyyy-MM-dd") }));

        private static SQLiteParameter[] Parameters(object[] values) =>
            values.Select((v, i) => new SQLiteParameter("@p" + i, v)).ToArray();
    }
}

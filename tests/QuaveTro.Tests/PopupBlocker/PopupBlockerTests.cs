using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QuaveTro.PopupBlocker.Core;
using QuaveTro.PopupBlocker.Domain.Enums;
using QuaveTro.PopupBlocker.Domain.Interfaces;
using QuaveTro.PopupBlocker.Domain.Models;
using QuaveTro.PopupBlocker.Services;
using QuaveTro.Tests.Infrastructure;
using Xunit;

namespace QuaveTro.Tests.PopupBlocker
{
    public class PopupBlockerTests
    {
        private const string AdPath = @"C:\Program Files\Ad\ad.exe";
        private static string Today => DateTime.Now.ToString("yyyy-MM-dd");

        public PopupBlockerTests() => EngineDb.Reset();

        /// <summary>The window source is user32 (008's FindAll), which does not run here: its engine gets no windows.</summary>
        private sealed class NoWindows : IWindowScanner
        {
            public IEnumerable<WindowInfo> GetAllValidWindows() => Enumerable.Empty<WindowInfo>();
        }

        private static WindowInfo Window(int hwnd, string title, string cls = "AdWnd", string name = "ad", string path = AdPath) =>
            new WindowInfo(new IntPtr(hwnd), cls, title, true, new Rectangle(0, 0, 400, 300)) { ProcessName = name, ProcessPath = path };

        private static InterceptRule Rule(PolicyRepository repository, string title) => repository.GetAllRules().Single(r => r.WindowTitle == title);

        [Fact]
        public void BlacklistedWindow_IsClosedOnce_Counted_AndItsDayStatKeptUnreported()
        {
            var repository = new PolicyRepository();
            var engine = new InterceptEngine(repository, new NoWindows());
            repository.SetRule(RuleAction.Blacklist, "ad", AdPath, "AdWnd", "限时优惠", false);
            engine.ReloadPolicies();

            var closed = new List<IntPtr>();
            var popup = Window(7, "限时优惠");
            Assert.Equal(1, engine.Sweep(new[] { popup, Window(8, "主窗口") }, closed.Add));
            // Still listed on the next pass (it ignored WM_CLOSE): not closed or counted again.
            Assert.Equal(0, engine.Sweep(new[] { popup }, closed.Add));
            EngineDb.Until(() => new PopupBlockerReportManager().ReportUnreportedStats().Count == 1, 5);
            // Gone, then shown again: a new intercept, counted in the same day row.
            engine.Sweep(new WindowInfo[0], closed.Add);
            Assert.Equal(1, engine.Sweep(new[] { popup }, closed.Add));

            Assert.Equal(new[] { new IntPtr(7), new IntPtr(7) }, closed);
            var rule = Rule(repository, "限时优惠");
            Assert.Equal((2, 2, Today), (rule.TotalIntercepts, rule.DailyIntercepts, rule.LastInterceptDate));
            EngineDb.Until(() => new PopupBlockerReportManager().ReportUnreportedStats().FirstOrDefault()?.InterceptCount == 2, 5);
            var stat = Assert.Single(new PopupBlockerReportManager().ReportUnreportedStats());
            Assert.Equal((rule.Id, 2, "ad", Today), (stat.TanchuangId, stat.InterceptCount, stat.AppName, stat.date));
            Assert.Equal("NO", EngineDb.Scalar("SELECT isUp FROM TanChuangAddlogs"));
        }

        [Fact]
        public void RuleStore_UpdatesByPathAndTitle_ClearsByTarget_AndRestartsTheDailyCount()
        {
            var repository = new PolicyRepository();
            repository.SetRule(RuleAction.Blacklist, "ad", AdPath, "AdWnd", "弹窗", false);
            repository.SetRule(RuleAction.Blacklist, "ad", AdPath, "AdWnd", "另一个", true);
            repository.SetRule(RuleAction.Whitelist, "ad", AdPath.ToUpper(), "AdWnd2", "弹窗", true);
            repository.SetRule(RuleAction.Blacklist, "tool", "Unknown", "", "弹窗", false);

            var rules = repository.GetAllRules().ToList();
            Assert.Equal(3, rules.Count);
            var updated = rules[0];
            Assert.Equal((RuleAction.Whitelist, "AdWnd2", true), (updated.Action, updated.WmClass, updated.IsChildWindow));
            Assert.NotEqual(default, updated.CreatedAt);
            Assert.Equal(DateTime.Now.Date, updated.UpdatedAt.Date);

            repository.ClearRuleByTarget(AdPath, "弹窗");
            Assert.Equal(new[] { "另一个", "弹窗" }, repository.GetAllRules().Select(r => r.WindowTitle));
            Assert.Equal("Unknown", Rule(repository, "弹窗").ProcessPath);

            var other = Rule(repository, "另一个");
            EngineDb.Exec("UPDATE PopupBlockerRule SET DailyIntercepts = 5, TotalIntercepts = 9, LastInterceptDate = '2020-01-01' WHERE Id = @p0", other.Id);
            repository.RecordIntercept(other.Id);
            repository.RecordIntercept(other.Id);
            other = Rule(repository, "另一个");
            Assert.Equal((11, 2, Today), (other.TotalIntercepts, other.DailyIntercepts, other.LastInterceptDate));
        }

        [Fact]
        public void Engine_MatchesTitleClassAndProgram_ByNameWhenThePathIsUnknown_AndNeverTrustedRules()
        {
            var repository = new PolicyRepository();
            repository.SetRule(RuleAction.Blacklist, "ad", AdPath, "AdWnd", "广告", false);
            repository.SetRule(RuleAction.Blacklist, "Tool", "Unknown", "", "提示", true);
            repository.SetRule(RuleAction.Whitelist, "ad", AdPath, "AdWnd", "信任", false);
            var engine = new InterceptEngine(repository, new NoWindows());
            engine.ReloadPolicies();

            bool Blocks(WindowInfo window) => engine.Sweep(new[] { window }, h => { }) == 1 && engine.Sweep(new WindowInfo[0], h => { }) == 0;
            Assert.True(Blocks(Window(1, "广告", path: AdPath.ToUpper())));
            Assert.False(Blocks(Window(2, "广告", cls: "Other")));
            Assert.False(Blocks(Window(3, "广告", path: @"C:\other\ad.exe")));
            Assert.False(Blocks(Window(4, "广告 ")));
            Assert.True(Blocks(Window(5, "提示", cls: "AnyClass", name: "tool", path: @"D:\x\tool.exe")));
            Assert.False(Blocks(Window(6, "提示", name: "tool2")));
            Assert.False(Blocks(Window(7, "信任")));

            // A rule set after the start acts only once the engine reloads.
            repository.SetRule(RuleAction.Blacklist, "ad", AdPath, "AdWnd", "信任", false);
            Assert.False(Blocks(Window(8, "信任")));
            engine.ReloadPolicies();
            Assert.True(Blocks(Window(8, "信任")));
            // The three intercepts are logged in the background: they land before the next test resets the database.
            EngineDb.Until(() => new PopupBlockerReportManager().ReportUnreportedStats().Sum(s => s.InterceptCount) == 3, 5);
        }
    }
}

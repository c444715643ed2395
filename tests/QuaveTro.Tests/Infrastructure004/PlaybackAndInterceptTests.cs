using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using QuaveTro.Infrastructure.Services;
using QuaveTro.Tests.Infrastructure;
using QuaveTro.TanChuangLanJie.WorkControl;
using Xunit;

namespace QuaveTro.Tests.UiInfrastructure
{
    public class PlaybackAndInterceptTests
    {
        [Fact]
        public async Task NoticePlayback_CountsPlaysAndCancelsWithTaskCanceled()
        {
            var plays = new List<string>();
            await NoticePlaybackHelper.RunCountedPlaysAsync(3, (current, total) => { plays.Add(NoticePlaybackHelper.FormatPlayCount(current, total)); return Task.CompletedTask; }, CancellationToken.None);
            Assert.Equal(new[] { "1/3", "2/3", "3/3" }, plays);

            var cts = new CancellationTokenSource();
            plays.Clear();
            await Assert.ThrowsAsync<TaskCanceledException>(() => NoticePlaybackHelper.RunCountedPlaysAsync(3, (c, t) => { plays.Add(c + ""); cts.Cancel(); return Task.CompletedTask; }, cts.Token));
            Assert.Equal(new[] { "1" }, plays);
            await Assert.ThrowsAsync<TaskCanceledException>(() => NoticePlaybackHelper.DelaySecondsAsync(30, cts.Token));
            await Assert.ThrowsAsync<TaskCanceledException>(() => NoticePlaybackHelper.RunCountedPlaysAsync(2, (c, t) => throw new OperationCanceledException(), CancellationToken.None));
        }

        [Fact]
        public async Task Intercept_MatchesRulesAndLogsPerDay()
        {
            EngineDb.Reset();
            Assert.True(WindowFind.addIntercept("广告", "AdWnd", "1000*600", "广告助手", "", "ad.exe"));
            Assert.True(WindowFind.addIntercept("*", "Popup", "400*300", "", "", ""));
            Assert.True(WindowFind.addIntercept("更新", "*", "200*100", "", "", ""));
            Assert.True(WindowFind.addIntercept("提示", "Tip", "*", "", "", ""));
            Assert.True(WindowFind.addIntercept("停用", "Off", "*", "", "", ""));
            EngineDb.Exec("UPDATE TChungInterceptor SET Status = '已拦截' WHERE Title = '停用'");
            DataTable rules = SQLiteHelper.GetDataTable("SELECT * FROM TChungInterceptor");

            bool Matches(int rule, string cls, string title, int w, int h, float scale = 1f) =>
                WindowFind.IsRuleMatch(rules.Rows[rule], new WindowInfo(IntPtr.Zero, cls, title, true, new Rectangle(5, 5, w, h)), scale);
            Assert.True(Matches(0, "AdWnd", "广告", 1500, 900, 1.5f));  // sizes compare at 100 %
            Assert.False(Matches(0, "AdWnd", "广告", 1500, 900));
            Assert.True(Matches(1, "Popup", "任意标题", 400, 300));
            Assert.False(Matches(1, "Other", "任意标题", 400, 300));
            Assert.True(Matches(1, "Popup", "", 400, 300));             // an empty title reads as "*"
            Assert.True(Matches(2, "AnyClass", "更新", 200, 100));
            Assert.True(Matches(3, "Tip", "提示", 1, 1));
            Assert.False(Matches(4, "Off", "停用", 1, 1));               // the rule is not active

            Assert.Equal(5, WindowFind.InterceptCount());
            WindowFind.WriteLanJieLogs(1, "2026-01-02", "广告", "AdWnd", "ad.exe", "广告助手");
            EngineDb.Until(() => Convert.ToInt64(EngineDb.Scalar("SELECT COUNT(*) FROM TanChuangAddlogs")) != 0, 5);
            WindowFind.WriteLanJieLogs(1, "2026-01-02", "广告", "AdWnd", "ad.exe", "广告助手");
            EngineDb.Until(() => Convert.ToInt64(EngineDb.Scalar("SELECT InterceptCount FROM TanChuangAddlogs")) != 1, 5);
            Assert.Equal((1L, 2L), (Convert.ToInt64(EngineDb.Scalar("SELECT COUNT(*) FROM TanChuangAddlogs")), Convert.ToInt64(EngineDb.Scalar("SELECT InterceptCount FROM TanChuangAddlogs"))));
        }
    }
}

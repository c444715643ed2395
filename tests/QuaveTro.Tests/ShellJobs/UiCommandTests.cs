using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using QuaveTro.Infrastructure.Services;
using QuaveTro.Shell.Services;
using QuaveTro.Shell.Views;
using QuaveTro.Tests.Infrastructure;
using WelriVan.Infrastructure.Utils;
using Xunit;
using ComputerWorks = WelriVan.Infrastructure.Services.ComputerWorks;

namespace QuaveTro.Tests.ShellJobs
{
    /// <summary>
    /// The shell's UI command poll (UiCommands, started by App.OnInitialized through UiWindows.Start): the DownCommands rows
    /// that the engine hands to the UI and the startup plans, each turned into the window it opens (the WPF opening itself
    /// is followed by reading: UiWindows.Open).
    /// </summary>
    public class UiCommandTests
    {
        private const string Video = "1900000000000000011", Bell = "1900000000000000012", Pic1 = "1900000000000000013", Pic2 = "1900000000000000014";

        public UiCommandTests()
        {
            EngineDb.Reset();
            EngineDb.ReadyFile(Video, "课件.mp4");
            EngineDb.ReadyFile(Bell, "上课铃.mp3");
            EngineDb.ReadyFile(Pic1, "a.jpg");
            EngineDb.ReadyFile(Pic2, "b.png");
        }

        private static string File(string name) => Path.Combine(ComputerWorks.folderPath, name);

        private static long Row(string code, string msg, string serverorui = "UI")
        {
            EngineDb.Exec("INSERT INTO DownCommands (code, msg, sendId, receiveId, serverorui) VALUES (@p0, @p1, '', '', @p2)", code, msg, serverorui);
            return (long)EngineDb.Scalar("SELECT max(id) FROM DownCommands");
        }

        private static string Finished(long id) => (string)EngineDb.Scalar("SELECT isFinish FROM DownCommands WHERE id = @p0", id);

        [Fact]
        public void ThePoll_OpensTheUiRowsAndTheReadyStartupPlan_AndFinishesTheRows()
        {
            long video = Row("211", Video + "-30"), server = Row("211", Video + "-30", "SERVER");
            string now = DateTime.Now.AddSeconds(-5).ToString("yyyy-MM-dd HH:mm:ss");
            EngineDb.Exec("INSERT INTO StartupEquipCommandPlanList (planId, planName, planStatus, commandType, taskTime, isReady, serverOrUi) VALUES ('P1', '开机铃', '1', 4, @p0, 'YES', 'UI')",
                now + "&" + Bell + "&120");
            var opened = new List<UiCommand>();
            try
            {
                UiCommands.Start(c => { lock (opened) opened.Add(c); });
                EngineDb.Until(() => { lock (opened) return opened.Count >= 2; }, 10);
                // The plan is marked finished right after its window is handed on.
                EngineDb.Until(() => (string)EngineDb.Scalar("SELECT isFinish FROM StartupEquipCommandPlanList") == "YES", 10);
            }
            finally
            {
                UiCommands.Stop();
            }

            lock (opened)
            {
                var v = opened.Single(c => c.Code == "211");
                Assert.Equal((UiWindow.Video, File("课件.mp4"), 30, int.MaxValue), (v.Window, v.Files.Single(), v.Seconds, v.Count));
                var plan = opened.Single(c => c.Code == "4");
                Assert.Equal((UiWindow.Audio, File("上课铃.mp3"), 120), (plan.Window, plan.Files.Single(), plan.Seconds));
                Assert.Equal((4, true, "上课铃.mp3"), (plan.Notice.Type, plan.Notice.isShow, plan.Notice.Context));
            }
            Assert.Equal(("YES", "NO"), (Finished(video), Finished(server)));
        }

        [Fact]
        public void EachCode_OpensItsWindowWithItsArguments()
        {
            UiCommand Poll(string code, string msg)
            {
                long id = Row(code, msg);
                UiCommand c = UiCommands.PollOnce();
                Assert.Equal("YES", Finished(id));
                return c;
            }

            var audio = Poll("212", Bell + "-15");
            Assert.Equal((UiWindow.Audio, 15, "正在打铃"), (audio.Window, audio.Seconds, audio.Notice.Name));
            // Pictures turn 10 s each: 2 pictures in 45 s take 3 rounds; with no time given, one.
            var pictures = Poll("213", Pic1 + "," + Pic2 + "-45");
            Assert.Equal((UiWindow.Pictures, 3), (pictures.Window, pictures.Count));
            Assert.Equal(new[] { File("a.jpg"), File("b.png") }, pictures.Files);
            Assert.Equal((UiWindow.Pictures, 1), (Poll("223", Pic1 + "-x").Window, 1));
            Assert.Equal((UiWindow.NewsVideo, File("课件.mp4"), 600), ((Func<UiCommand, (UiWindow, string, int)>)(c => (c.Window, c.Files[0], c.Seconds)))(Poll("219", Video + "-600")));
            // An untimed video plays once, in a window whose DispatcherTimer takes at most Int32.MaxValue ms.
            var untimed = Poll("211", Video);
            Assert.Equal((UiWindow.Video, 1), (untimed.Window, untimed.Count));
            Assert.InRange(TimeSpan.FromSeconds(untimed.Seconds).TotalMilliseconds, 1, int.MaxValue);
            // 204 names no window: its file's kind decides.
            Assert.Equal(UiWindow.Audio, Poll("204", Bell + "-20").Window);
            Assert.Equal(UiWindow.Video, Poll("204", Video + "-20").Window);

            var news = Poll("218", "https://news.example/a-b/c-d-300");
            Assert.Equal((UiWindow.NewsPage, "https://news.example/a-b/c-d", 300), (news.Window, news.Url, news.Seconds));
            news = Poll("218", "https://news.example/live-now");
            Assert.Equal(("https://news.example/live-now", 0), (news.Url, news.Seconds));

            var saver = Poll("215", Pic1 + "," + Pic2 + "/1/30/5/2026-01-01 08:00:00,2026-12-31 18:00:00");
            Assert.Equal((UiWindow.Screensaver, 2, 1, 30, 5000u, "1"), (saver.Window, saver.Files.Length, saver.ShowType, saver.Interval, saver.IdleMs, saver.IsPermanent));
            Assert.Equal((new DateTime(2026, 1, 1, 8, 0, 0), new DateTime(2026, 12, 31, 18, 0, 0)), (saver.Start, saver.Stop));
            Assert.Equal("0", Poll("215", Pic1 + "/0/10/60/0").IsPermanent);

            // Rows that open nothing are finished all the same, so that they do not hold up the poll.
            Assert.Equal(UiWindow.None, Poll("215", Pic1 + "/broken").Window);
            Assert.Equal(UiWindow.None, Poll("211", "1900000000000000099-30").Window); // a file the engine does not know
            Assert.Equal(UiWindow.None, Poll("999", "nothing").Window);
            Assert.Null(UiCommands.PollOnce());
        }

        [Fact]
        public void DuePlans_OpenTheCountdownTheirNoticeOrTheirFiles()
        {
            const string insert = "INSERT INTO EquipmentCommandPlanList (id, planStatus, commandType, enforce, loopType, loopCron, taskTime, orgId, msgContent, msgPlayModel, msgPlayTimes, fileIds, serverorui, createUserId) " +
                                  "VALUES (@p0, '1', @p1, '0', '1', @p2, @p3, '9', @p4, @p5, @p6, '', 'UI', 1)";
            EngineDb.Exec(insert, "C1", "7", "0 0 8 * * ?", "2027-06-07 00:00:00", "高考", "", "");
            EngineDb.Exec(insert, "N1", "21", "", "2026-03-02 08:00:00", "下午放学后大扫除", "2", "3");
            EngineDb.Exec(insert, "F1", "12", "0 0 10 * * ?&" + Pic1 + "," + Pic2 + "&60|0 0 14 * * ?&" + Pic1, "", "", "", "");
            EngineDb.Exec(insert, "L1", "3", "", "2026-03-02 08:00:00&" + Pic1, "", "", "");
            UiCommand Due(string type, string id) { Row(type, id); return UiCommands.PollOnce(); }

            var countdown = Due("7", "C1");
            Assert.Equal((UiWindow.Notice, 5, true, "高考", "2027-06-07"), (countdown.Window, countdown.Notice.Type, countdown.Notice.isShow, countdown.Notice.Context, countdown.Notice.Name));
            var notice = Due("21", "N1");
            Assert.Equal((UiWindow.Notice, 2, 3, "下午放学后大扫除"), (notice.Window, notice.Notice.Type, notice.Notice.PlayTimes, notice.Notice.Context));
            var files = Due("12", "F1");
            Assert.Equal((UiWindow.Pictures, 2, 60, 3), (files.Window, files.Files.Length, files.Seconds, files.Count));
            Assert.Equal(UiWindow.None, Due("3", "L1").Window); // a logo plan: no window is told for it
            Assert.Equal(UiWindow.None, Due("6", "C1").Window);  // no plan of that type with that id
        }

        /// <summary>
        /// The disk freeze (511): the listed drives go to the driver's registry values and the local list; no drive sets the
        /// driver's stop flag and clears the list; each asks for the restart (the stand-in shutdown).
        /// </summary>
        [Fact]
        public void DiskFreeze_WritesTheDrivesOrTheStopFlag_ThenRestarts()
        {
            const string driver = @"SYSTEM\ControlSet001\Services\FreezingPointReductionDrive";
            Registry.LocalMachine.DeleteSubKeyTree(driver, false);
            System.IO.File.Delete(StandInCommands.ShutdownLog);
            string Value(string name) { using (var key = Registry.LocalMachine.OpenSubKey(driver)) return (string)key.GetValue(name); }
            string List() => (string)EngineDb.Scalar("SELECT IceDiskList FROM IceMsg");

            Row("511", "C;D;-1");
            Assert.Equal(UiWindow.None, UiCommands.PollOnce().Window);
            Assert.Equal(("C;D;", "C:1;D:0;", null), (List(), Value("PanWBList"), Value("StopIce")));
            Assert.Contains(@"D:\Program Files (x86);", Value("AllSeeDir"));

            Row("511", "-2");
            UiCommands.PollOnce();
            Assert.Equal((";", "1"), (List(), Value("StopIce")));
            EngineDb.Until(() => System.IO.File.Exists(StandInCommands.ShutdownLog) && System.IO.File.ReadAllLines(StandInCommands.ShutdownLog).Length == 2, 5);
        }

        [Fact]
        public void IntelligentControlMessages_KeepThePasswordsAndTheLockScreensNetworkSwitch()
        {
            bool network = LockConfigManager.IsNetworkLayoutEnabled();
            try
            {
                foreach (string msg in new[] { "lockScreenPassword-135790", "icePwd-24-68", "managerExitPassword-975310", "lockScreenNetworkEffect-1", "autoMode-1|autoModeTime-600" })
                    Row("505", msg);
                for (UiCommand c; (c = UiCommands.PollOnce()) != null;) Assert.Equal(UiWindow.None, c.Window);

                // Read as PasswordWin (current-affairs unlock), 007's freeze password and the tray's exit prompt read them.
                Assert.Equal("135790", SQLiteHelper.GetFirstRowAsArray("SELECT lockScreenPassword FROM SystemPassword LIMIT 1")[0]);
                Assert.Equal("24-68", SQLiteHelper.GetFirstColumnData());
                Assert.True(ExitPasswordPrompt.IsExitPassword("975310"));
                Assert.True(LockConfigManager.IsNetworkLayoutEnabled());
                Row("505", "lockScreenNetworkEffect-0");
                UiCommands.PollOnce();
                Assert.False(LockConfigManager.IsNetworkLayoutEnabled());
            }
            finally
            {
                LockConfigManager.SetNetworkLayoutEnabled(network);
            }
        }
    }
}

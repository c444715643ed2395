using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuaveTro.Infrastructure.Models;
using QuaveTro.Infrastructure.Services;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Utils;
using ComputerWorks = WelriVan.Infrastructure.Services.ComputerWorks;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;

namespace QuaveTro.Shell.Services
{
    /// <summary>The window that a command handed to the UI opens.</summary>
    public enum UiWindow { None, Video, Audio, Pictures, Screensaver, NewsPage, NewsVideo, Notice }

    /// <summary>One command for the UI, with the arguments of its window (UiWindows.Open opens it).</summary>
    public class UiCommand
    {
        public string Code;
        public UiWindow Window;
        /// <summary>Full paths of its files in the download folder.</summary>
        public string[] Files = new string[0];
        /// <summary>How long it plays, in seconds (0: not given; an untimed video gets the longest that its window's timer takes); Count: the plays (video, audio) or rounds (pictures) that fill it.</summary>
        public int Seconds, Count = 1;
        public string Url;
        /// <summary>The notice published with it (a text notice, the countdown, or the bell that shows while audio plays).</summary>
        public NoticeTypes Notice;
        /// <summary>Screensaver (215): 0 fill / 1 uniform, seconds per image, idle milliseconds before it starts, "0" always or else from Start to Stop.</summary>
        public int ShowType, Interval;
        public uint IdleMs;
        public string IsPermanent = "0";
        public DateTime Start, Stop;
    }

    /// <summary>
    /// The UI side of the engine's commands: DownCommands rows handed to the UI (serverorui 'UI': the engine's codes 204–223,
    /// its intelligent-control messages 505, the disk freeze 511, and CheckCron's due plans, code = commandType and msg = plan id) and the
    /// startup plans of StartupSingleFetchEquipPlanService, each turned into the window it opens.
    /// </summary>
    public static class UiCommands
    {
        /// <summary>The plan types that the engine pushes to the UI as logo settings (GetFromServer): no window of this program is told for them.</summary>
        private static readonly string[] LogoPlanTypes = { "2", "3", "4", "5", "21", "30" };

        private static CancellationTokenSource _poll;

        /// <summary>Starts the command poll (every second) and the startup plans; each command with a window goes to <paramref name="open"/>.</summary>
        public static void Start(Action<UiCommand> open)
        {
            Stop();
            var token = (_poll = new CancellationTokenSource()).Token;
            StartupSingleFetchEquipPlanService.Instance.StatTask(plan =>
            {
                var command = FromStartupPlan(plan);
                if (command.Window != UiWindow.None) open(command);
                return Task.CompletedTask;
            });
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // A few rows a round at most, so that a row that cannot be marked finished does not spin.
                        UiCommand command;
                        for (int i = 0; i < 20 && !token.IsCancellationRequested && (command = PollOnce()) != null; i++)
                            if (command.Window != UiWindow.None) open(command);
                    }
                    catch (Exception ex) { LogerHelper.Error("UI 指令轮询错误" + ex); }
                    await Task.Delay(1000);
                }
            });
        }

        public static void Stop()
        {
            _poll?.Cancel();
            StartupSingleFetchEquipPlanService.Instance.StopTask();
        }

        /// <summary>
        /// Takes the next unfinished UI row (SQLUIJobs.GetCommandsnow), marks it finished and returns what it opens
        /// (Window None when it opens nothing); null when there is none.
        /// </summary>
        public static UiCommand PollOnce()
        {
            if (!SQLUIJobs.GetCommandsnow()) return null;
            MyQueueLink1 row = SQLUIJobs.myQueueLink1;
            SQLiteHelper.ExecuteNonQuery("UPDATE DownCommands SET isFinish = 'YES' WHERE id = @id", new SQLiteParameter("@id", row.id));
            var command = new UiCommand { Code = row.Code };
            string msg = row.msg ?? "";
            try
            {
                switch (row.Code)
                {
                    case "505": Apply505(msg); break;
                    case "511": Apply511(msg); break;
                    // File commands, "ids-seconds" as the engine checks them: 211 video, 212 audio, 213/223 pictures
                    // (课间文化), 219 current-affairs video; 204's window is not told by the engine, so its file's kind decides.
                    case "204": case "211": case "212": case "213": case "219": case "223":
                        string[] parts = msg.Split('-');
                        Files(command, parts[0], parts.Length > 1 ? parts[parts.Length - 1] : "");
                        command.Window = row.Code == "211" ? UiWindow.Video : row.Code == "212" ? UiWindow.Audio : row.Code == "219" ? UiWindow.NewsVideo
                            : row.Code == "204" ? KindOf(command.Files) : UiWindow.Pictures;
                        break;
                    // Screensaver: "ids/showType/intervalTime/autoScreensaverTime/indate", indate "0" (always) or "start,end".
                    case "215":
                        string[] p = msg.Split('/'), range = p[4].Split(',');
                        Files(command, p[0], "");
                        (command.Window, command.ShowType, command.Interval, command.IdleMs) = (UiWindow.Screensaver, int.Parse(p[1]), int.Parse(p[2]), uint.Parse(p[3]) * 1000);
                        if (range.Length == 2) (command.IsPermanent, command.Start, command.Stop) = ("1", DateTime.Parse(range[0]), DateTime.Parse(range[1]));
                        break;
                    // Current-affairs news page: "url[-seconds]".
                    case "218":
                        int dash = msg.LastIndexOf('-');
                        bool timed = dash > 0 && int.TryParse(msg.Substring(dash + 1), out command.Seconds);
                        (command.Window, command.Url) = (UiWindow.NewsPage, timed ? msg.Substring(0, dash) : msg);
                        break;
                    default: FromPlanRow(command, msg); break;
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error($"UI 指令 {row.Code} 无法解析: {msg} " + ex);
                command.Window = UiWindow.None;
            }
            Fill(command);
            if (command.Window == UiWindow.None && row.Code != "505") LogerHelper.Info($"UI 指令 {row.Code} ({msg}) 没有可打开的窗口");
            return command;
        }

        /// <summary>A startup plan handed on by StartupSingleFetchEquipPlanService: msgContent is "fileIds-seconds".</summary>
        public static UiCommand FromStartupPlan(CommandPlanListModel plan)
        {
            var command = new UiCommand { Code = plan.commandType };
            string[] parts = (plan.msgContent ?? "").Split('-');
            Files(command, parts[0], parts.Length > 1 ? parts[1] : "");
            command.Window = KindOf(command.Files);
            Fill(command);
            return command;
        }

        /// <summary>
        /// A due plan (CheckCron): its row in EquipmentCommandPlanList. Type 7 is the countdown to the date of its taskTime
        /// (SqlJobs.CheckCountDownIsOk); a plan with text and a play model 1–3 is that notice, played msgPlayTimes times;
        /// else the files of its (first) "expr&amp;ids[&amp;seconds]" segment open by their kind (not for the logo types).
        /// </summary>
        private static void FromPlanRow(UiCommand command, string planId)
        {
            DataTable t = SQLiteHelper.GetDataTable("SELECT loopCron, taskTime, msgContent, msgPlayModel, msgPlayTimes, fileIds FROM EquipmentCommandPlanList WHERE id = @id AND commandType = @type LIMIT 1",
                new SQLiteParameter("@id", planId), new SQLiteParameter("@type", command.Code));
            string S(int i) => t.Rows[0][i] as string ?? "";
            if (t == null || t.Rows.Count == 0) return;
            bool text = int.TryParse(S(3), out int model) && model >= 1 && model <= 3 && S(2).Length > 0;
            if (command.Code == "7")
            {
                DateTime.TryParse(S(1).Split('&')[0], out DateTime date);
                command.Notice = new NoticeTypes { Type = 5, isShow = true, Context = S(2), Name = date.ToString("yyyy-MM-dd") };
            }
            else if (text)
            {
                int.TryParse(S(4), out int times);
                command.Notice = new NoticeTypes { Type = model, isShow = true, PlayTimes = times, Context = S(2) };
            }
            else
            {
                if (LogoPlanTypes.Contains(command.Code)) return;
                string[] segment = (S(0).Length > 0 ? S(0) : S(1)).Split('|')[0].Split('&');
                Files(command, segment.Length > 1 ? segment[1] : S(5), segment.Length > 2 ? segment[2] : "");
                command.Window = KindOf(command.Files);
                return;
            }
            command.Window = UiWindow.Notice;
        }

        /// <summary>The intelligent-control messages "name-value" (GetFromServer.GetIntelligentControl) that the UI keeps: the three passwords and the lock screen's network switch.</summary>
        private static void Apply505(string msg)
        {
            int dash = msg.IndexOf('-');
            string name = msg.Substring(0, dash), value = msg.Substring(dash + 1);
            if (name == "lockScreenPassword" || name == "managerExitPassword") SQLUIJobs.UpdateSystemPassword(name, value);
            else if (name == "icePwd") SQLUIJobs.UpdateSystemPassword("icePassword", value);
            else if (name == "lockScreenNetworkEffect") LockConfigManager.SetNetworkLayoutEnabled(value == "1");
        }

        /// <summary>
        /// The disk-freeze setting (GetFromServer.GetIceMsg): "drives;flag", flag -1 (the server's list differs from the local
        /// one), -2 (the server freezes no drive) or -3 (there was no local list, so the driver is installed first). Listed
        /// drives are frozen and recorded; with none, the stop flag tells the driver to remove itself and the list is
        /// cleared. The restart lets the driver take effect; a failed install leaves the list as it was, for the next fetch.
        /// </summary>
        private static void Apply511(string msg)
        {
            string[] parts = msg.Split(';'), disks = parts.Take(parts.Length - 1).ToArray();
            if (disks.Length == 0)
            {
                DiskMsgHelp.WriteFlagStop("1");
                SQLUIJobs.InsertIceDiskName(";");
            }
            else
            {
                DiskMsgHelp.WriteRegistry(disks);
                if (parts[parts.Length - 1] == "-3" && !DiskMsgHelp.InstallDriver()) return;
                SQLUIJobs.InsertIceDiskName(string.Join(";", disks) + ";");
            }
            DiskMsgHelp.CloseWindow();
        }

        private static void Files(UiCommand command, string ids, string seconds)
        {
            command.Files = ids.Split(',').Select(SQLUIJobs.Getmp3).Where(name => name != "NO").Select(name => Path.Combine(ComputerWorks.folderPath, name)).ToArray();
            int.TryParse(seconds, out command.Seconds);
        }

        /// <summary>The window a file opens, by its kind: mp3 (Mp3Play) the bell, a video the video carousel, images the picture carousel.</summary>
        private static UiWindow KindOf(string[] files)
        {
            string ext = files.Length == 0 ? "" : Path.GetExtension(files[0]).ToLowerInvariant();
            if (ext == ".mp3") return UiWindow.Audio;
            if (new[] { ".mp4", ".avi", ".wmv", ".mov", ".mkv", ".flv" }.Contains(ext)) return UiWindow.Video;
            return new[] { ".jpg", ".jpeg", ".png", ".bmp", ".gif" }.Contains(ext) ? UiWindow.Pictures : UiWindow.None;
        }

        /// <summary>
        /// The counts that fill the play time: a timed video loops until its time is up, an untimed one plays once within the
        /// longest time that its window's DispatcherTimer takes (Int32.MaxValue ms); pictures turn 10 s each, for as many
        /// rounds as fit (one at least). Audio shows the bell with the file's name while it plays.
        /// </summary>
        private static void Fill(UiCommand c)
        {
            if (c.Window != UiWindow.Notice && c.Window != UiWindow.NewsPage && c.Files.Length == 0) c.Window = UiWindow.None;
            if (c.Window == UiWindow.Video && c.Seconds > 0) c.Count = int.MaxValue;
            else if (c.Window == UiWindow.Video) c.Seconds = int.MaxValue / 1000;
            if (c.Window == UiWindow.Pictures) c.Count = Math.Max(1, (c.Seconds + 10 * c.Files.Length - 1) / (10 * c.Files.Length));
            if (c.Window == UiWindow.Audio) c.Notice = new NoticeTypes { Type = 4, isShow = true, Context = Path.GetFileName(c.Files[0]), Name = "正在打铃" };
        }
    }
}

using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using QuaveTro.Tests.JiHuo2;
using QuaveTro.Tests.Infrastructure;
using SecurityManger.Controls;
using SecurityManger.fileSwitch;
using SecurityManger.Helper;
using SecurityManger.model;
using Xunit;

namespace QuaveTro.Tests.SecurityManger
{
    public class SecurityMangerTests
    {
        [Fact]
        public void SocketServer_Code101_TakesTheShowWindowPath()
        {
            var server = typeof(CommandData).Assembly.GetType("SecurityManger.model.SocketServer");
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            new Thread(() => server.GetMethod("StartListening").Invoke(null, new object[] { "127.0.0.1", 56201 })) { IsBackground = true }.Start();
            try
            {
                Send("{\"Code\":7,\"Message\":\"other\"}");
                Assert.DoesNotContain("显示安全管理", output.ToString());
                Send("{\"Code\":101,\"Message\":\"openSecurity\"}");
                // The show-window call goes through WPF's dispatcher, which Mono lacks: it gets as
                // far as loading PresentationFramework.
                Assert.Contains("显示安全管理", output.ToString());
                Assert.Contains("PresentationFramework", output.ToString());
                Send("{\"Code\":101,", "\"Message\":\"openSecurity\"}"); // one message over two reads
                Assert.Equal(2, output.ToString().Split(new[] { "显示安全管理" }, StringSplitOptions.None).Length - 1);
            }
            finally
            {
                server.GetMethod("StopListening").Invoke(null, null);
                Console.SetOut(console);
            }
        }

        /// <summary>Sends like the shell's tray, the parts 200 ms apart, and waits until the server has closed the connection.</summary>
        private static void Send(params string[] parts)
        {
            using (var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                for (int i = 0; !client.Connected; i++)
                {
                    try { client.Connect("127.0.0.1", 56201); }
                    catch (SocketException) when (i < 50) { Thread.Sleep(100); }
                }
                foreach (string part in parts)
                {
                    client.Send(Encoding.UTF8.GetBytes(part));
                    Thread.Sleep(200);
                }
                client.Shutdown(SocketShutdown.Send);
                client.Receive(new byte[16]);
            }
        }

        [Fact]
        public void GuardSwitches_RoundTripThroughTheIni_MissingKeyIsOn()
        {
            string ini = Path.Combine(@"C:\MG\PCJK\Data", "SecurityManger.ini");
            if (File.Exists(ini)) File.Delete(ini);
            try
            {
                Assert.Null(Globalstatics.GetIniValue("IsNetworkProtectionEnabled"));
                Assert.Equal(3, new GuardViewModel().GuardCount);
                new GuardViewModel { IsFileSystemProtectionEnabled = false, IsPermissionManagementEnabled = false };
                Assert.Equal("false", Globalstatics.GetIniValue("IsFileSystemProtectionEnabled"));

                var guard = new GuardViewModel();
                Assert.Equal(new[] { true, false, false }, new[] { guard.IsNetworkProtectionEnabled, guard.IsFileSystemProtectionEnabled, guard.IsPermissionManagementEnabled });
                Assert.Equal(1, guard.GuardCount);
                Assert.Equal(4, File.ReadAllLines(ini).Length);
            }
            finally
            {
                File.Delete(ini);
            }
        }

        [Fact]
        public void SchoolName_ReadFromPCUptimeCard_PlaceholderIsEmpty()
        {
            string db = @"C:\MG\PCJK\Data\QuaveTroGuanLi.db";
            if (File.Exists(db)) File.Delete(db);
            try
            {
                SQLiteHelper.ExecuteNonQuery("CREATE TABLE PCUptimeCard(equipmentId TEXT, isBind INTEGER, schoolName TEXT)");
                Assert.Equal("", SQLiteHelper.GetOrganizationName());
                SQLiteHelper.ExecuteNonQuery("INSERT INTO PCUptimeCard VALUES('E1', 1, '实验中学')");
                Assert.Equal("实验中学", SQLiteHelper.GetOrganizationName());
                SQLiteHelper.ExecuteNonQuery("UPDATE PCUptimeCard SET schoolName = 'xx学校'");
                Assert.Equal("", SQLiteHelper.GetOrganizationName());
            }
            finally
            {
                SQLiteConnection.ClearAllPools();
                File.Delete(db);
            }
        }

        /// <summary>The vulnerability page's listing from Get-WindowsUpdate's JSON (a stand-in powershell.exe prints it): a list, and one update, which ConvertTo-Json gives as an object.</summary>
        [Fact]
        public void UpdateList_ParsedFromGetWindowsUpdateJson()
        {
            StandInCommands.Write("powershell.exe", "cat <<'EOF'\n[{\"Status\":\"-D-----\",\"KB\":\"KB5005565\",\"Size\":\"12MB\",\"Title\":\"2021-09 Update\"},\n" +
                                                    " {\"Status\":\"-------\",\"KB\":\"KB890830\",\"Size\":\"40MB\",\"Title\":\"Removal Tool\"}]\nEOF");
            var updates = new PowerShellHelper().GetKbUpdates();
            Assert.Equal(new[] { "KB5005565", "KB890830" }, updates.Select(u => u.KB));
            Assert.Equal(new[] { "-D-----", "12MB", "2021-09 Update" }, new[] { updates[0].Status, updates[0].Size, updates[0].Title });

            StandInCommands.Write("powershell.exe", "echo '{\"Status\":\"-------\",\"KB\":\"KB890830\",\"Size\":\"40MB\",\"Title\":\"Removal Tool\"}'");
            Assert.Equal(("KB890830", "Removal Tool"), new PowerShellHelper().GetKbUpdates().Select(u => (u.KB, u.Title)).Single());
        }

        [Fact]
        public void FileWatcher_MatchesOnlyItsType_AndLogsOneChangePerBurst()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sm-fw-" + Guid.NewGuid().ToString("N"));
            string script = Path.Combine(dir, "run.ps1"), note = Path.Combine(dir, "note.txt");
            Directory.CreateDirectory(dir);
            // The service belongs to the UI thread, which runs a dispatcher.
            var watcher = ActivationBench.Ui.Run(() => new FileWatcherService(dir, FileWatcherService.FileType.Script));
            try
            {
                string[] Log() => ActivationBench.Ui.Run(() => watcher.EventsLog.ToArray());
                File.WriteAllText(script, "x");
                File.WriteAllText(note, "x");
                Thread.Sleep(1500);
                var created = Log();
                Assert.Single(created, e => e.Contains("文件匹配"));
                Assert.Contains(created, e => e.Contains("文件匹配: " + script));
                Assert.Contains(created, e => e.Contains("文件创建: " + note));

                for (int i = 0; i < 5; i++) File.AppendAllText(note, "y");
                Thread.Sleep(1500);
                Assert.Single(Log().Skip(created.Length), e => e.EndsWith("文件修改: " + note));
            }
            finally
            {
                watcher.StopWatching();
                Directory.Delete(dir, true);
            }
        }
    }
}

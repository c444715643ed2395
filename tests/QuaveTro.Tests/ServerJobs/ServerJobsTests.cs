using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ManagementServer;
using Newtonsoft.Json.Linq;
using QuaveTro.Infrastructure.Services.IPC;
using QuaveTro.Tests.Infrastructure;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services;
using WelriVan.Infrastructure.Services.Activation;
using WelriVan.Infrastructure.Services.FileDownload;
using WelriVan.Infrastructure.Services.GetPost;
using WelriVan.Infrastructure.Services.IPC;
using WelriVan.Infrastructure.Services.Queen;
using WelriVan.Infrastructure.Services.Report;
using WelriVan.Service;
using Xunit;

namespace QuaveTro.Tests.ServerJobs
{
    /// <summary>
    /// The engine's server jobs against the management server stand-in on 127.0.0.1 (a free port), each test
    /// on a fresh database with sys.endpoint.json pointing there; the process-wide state (EndpointConfig's
    /// cached settings, GlobalStatics.Shttp, the activation state) is put back afterwards.
    /// </summary>
    public sealed class ServerJobsTests : IDisposable
    {
        private const string Mac = "AA:BB:CC:DD:EE:06", OrgCode = "600600600";
        private readonly StandInServer _server = new StandInServer();
        private Store Store => _server.Store;

        public ServerJobsTests()
        {
            EngineDb.Reset();
            ActivationManager.Instance.ResetActivationState();
            ActivationManager.Instance.Current.Mac1 = Mac; // Linux has no adapter MAC to read
        }

        public void Dispose()
        {
            ActivationManager.Instance.ResetActivationState();
            _server.Dispose();
        }

        /// <summary>A device approved on the server and live here (the validity check finds it there).</summary>
        private Device Live()
        {
            var org = Store.AddOrg(OrgCode, "实验小学");
            var device = Store.Devices[Mac] = new Device { Id = Store.NewId(), Mac1 = Mac, OrgCode = OrgCode, OrgId = org.Id, OrgIdArr = org.IdArr, Status = 1 };
            var current = ActivationManager.Instance.Current;
            current.EquipmentId = device.Id;
            current.OrgId = current.OrgIdArr = org.Id;
            current.IsLive = true;
            return device;
        }

        [Fact]
        public async Task Activation_AppliedOverThePipe_GoesLiveWhenTheServerApproves()
        {
            ActivationManager.Instance.RegisterIpcHandlers();
            NamedPipeServer.Start();
            string Row() => EngineDb.Scalar("SELECT status || ' ' || isLive || ' ' || orgCode FROM DeviceActivation WHERE id = 1") as string;
            Task<JObject> Apply(string code) => NamedPipeClient.SendRequestAsync("APPLY_ACTIVATION", new JObject { ["actCode"] = code, ["equipName"] = "三年二班" });
            lock (Store) Store.AddOrg(OrgCode, "实验小学");

            Assert.Equal("NOT_FOUND", (string)(await Apply("999999999"))["Status"]);
            Assert.Equal("0 0 ", Row()); // a refused code leaves the device as it was

            JObject applied = await Apply(OrgCode);
            Assert.Equal(("SUCCESS", false), ((string)applied["Status"], (bool)applied["IsLive"]));
            Assert.Equal("3 0 " + OrgCode, Row());

            Device device;
            lock (Store) device = Store.Approve(Mac);
            EngineDb.Until(() => Row() == "1 1 " + OrgCode); // the approval poll (every 3 s) sees it

            JObject status = await NamedPipeClient.SendRequestAsync("GET_ACTIVATION_STATUS");
            Assert.True((bool)status["IsLive"]);
            Assert.Equal((device.Id, device.OrgId, "三年二班", Mac),
                ((string)status["EquipmentId"], (string)status["OrgId"], (string)status["EquipmentName"], (string)status["Mac1"]));
        }

        private static JObject Plan(string id, string commandType, string loopCron, string msgContent = "") => new JObject
        {
            ["id"] = id, ["planStatus"] = "1", ["commandType"] = commandType, ["enforce"] = "0", ["loopType"] = "0", ["loopCron"] = loopCron,
            ["taskTime"] = "", ["orgId"] = "42", ["msgContent"] = msgContent, ["msgPlayModel"] = "", ["msgPlayTimes"] = "", ["fileIds"] = "", ["createUserId"] = 7,
        };

        [Fact]
        public void ConfigurationFetch_ReplacesThePlanRows_AndQueuesTheFilesOfUiPlans()
        {
            var device = Live();
            lock (Store) Store.Plans[device.Id] = new JArray(Plan("11", "1", "0 0 8 * * ?", "Tom's class"), Plan("12", "6", "0 0 9 * * ?&1900000000000000777"));
            EngineDb.Exec("INSERT INTO EquipmentCommandPlanList (id) VALUES ('old')");

            Assert.True(GetFromServer.GetEquipmentConfigurationInformationVORes());
            EngineDb.RunSqlQueue(); // the engine's GlobalQueue2 consumer

            Assert.Equal("11 1 SERVER Tom's class 7|12 6 UI  7", EngineDb.Scalar(
                "SELECT group_concat(id || ' ' || commandType || ' ' || serverorui || ' ' || msgContent || ' ' || createUserId, '|') FROM (SELECT * FROM EquipmentCommandPlanList ORDER BY id)"));
            // The UI plan's file (after '&') is queued for download, with its Filedownload row.
            Assert.Equal(1L, EngineDb.Scalar("SELECT count(*) FROM Filedownload WHERE downid = '1900000000000000777'"));
            Assert.Equal("1900000000000000777", GlobalQueue4.Dequeue()?.FileUpDownID);
        }

        [Fact]
        public void Download_BrokenOff_ResumesByRange_IntoTheDownloadFolder()
        {
            var data = new byte[200000];
            new Random(6).NextBytes(data);
            string id;
            lock (Store)
            {
                id = Store.AddFile("课件 1.mp4", data);
                Store.Files[id].BreakAfter = 50000;
            }
            void RunSqlAndDownload()
            {
                EngineDb.RunSqlQueue();
                RunQueuedDownload();
                EngineDb.RunSqlQueue();
            }
            string file = Path.Combine(ComputerWorks.folderPath, "课件 1.mp4");
            string Row() => EngineDb.Scalar("SELECT filename || ' ' || isexist || ' ' || isDownFinsh FROM Filedownload WHERE downid = @p0", id) as string;

            Assert.False(SqlJobs.Getdownfileisexist(id)); // no row yet: queued from 0
            RunSqlAndDownload();
            long part = new FileInfo(file).Length;
            Assert.InRange(part, 1, data.Length - 1);
            Assert.Equal("课件 1.mp4 NO NO", Row());

            Assert.False(SqlJobs.Getdownfileisexist(id)); // unfinished file on disk: queued from its size
            RunSqlAndDownload();

            Assert.Equal(data, File.ReadAllBytes(file));
            Assert.Equal("课件 1.mp4 YES YES", Row());
            Assert.Equal(new[] { "bytes=0-", $"bytes={part}-" }, _server.Received("api/v1/bizFile/down/{}").Select(r => r.Range));
        }

        [Fact]
        public async Task UnfinishedTransfer_UnderItsOwnName_IsFetchedWholeAtStart()
        {
            var data = new byte[100000];
            new Random(8).NextBytes(data);
            string id;
            lock (Store) id = Store.AddFile("作业.pdf", data);
            string file = Path.Combine(Constant.FileStorageDir, "transmission", "作业.pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, data.Take(30000).ToArray()); // broken off before its name was recorded
            EngineDb.Exec("INSERT INTO FileDownloadRecord (fileId, category, totalBytes, isFinish) VALUES (@p0, 1, 0, 'NO')", id);

            await FileDownloadManager.Instance.RestoreUnfinishedDownloadsAsync();

            EngineDb.Until(() => "YES".Equals(EngineDb.Scalar("SELECT isFinish FROM FileDownloadRecord WHERE fileId = @p0", id)));
            Assert.Equal(data, File.ReadAllBytes(file));
        }

        /// <summary>The engine's GlobalQueue4 consumer, for the next queued download.</summary>
        private static void RunQueuedDownload() => typeof(EngineHost).GetMethod("Download", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { GlobalQueue4.Dequeue() });

        [Theory]
        [InlineData(false)] // no row: its insert is queued
        [InlineData(true)]  // marked done but the file is gone: its reset is queued
        public void Download_FinishingBeforeTheQueuedRowWrite_StillLeavesTheFileReady(bool hadRow)
        {
            string id;
            lock (Store) id = Store.AddFile("small.txt", new byte[3000]);
            if (hadRow) EngineDb.Exec("INSERT INTO Filedownload (downid, filename, isexist, isDownFinsh) VALUES (@p0, 'small.txt', 'YES', 'YES')", id);

            Assert.False(SqlJobs.Getdownfileisexist(id));
            RunQueuedDownload(); // before GlobalQueue2's consumer gets to the row's queued write
            EngineDb.RunSqlQueue();

            Assert.Equal("small.txt YES YES", EngineDb.Scalar("SELECT filename || ' ' || isexist || ' ' || isDownFinsh FROM Filedownload WHERE downid = @p0", id));
            Assert.True(SqlJobs.Getdownfileisexist(id));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("用户请求参数错误")] // a refusal that would always come back counts as done
        public void SoftwareUsageReport_MarksThePastRowsItSent(string refusal)
        {
            var device = Live();
            string yesterday = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), today = DateTime.Today.ToString("yyyy-MM-dd");
            const string row = "INSERT INTO SoftwareUsage (mappedTitle, usageCount, usageDuration, type, usageDate) VALUES (@p0, @p1, @p2, 1, @p3)";
            EngineDb.Exec(row, "Word", 3, 600, yesterday);
            EngineDb.Exec(row, "Excel", 1, 120, yesterday);
            EngineDb.Exec(row, "Paint", 1, 60, today);
            if (refusal != null) lock (Store) Store.Errors["api/v1/bizProgramActivityLog"] = refusal;

            DataReportService.Instance.ReportAllPastData(() => GlobalStatics.equipmentId, () => GlobalStatics.orgId); // as the engine does once live

            EngineDb.Until(() => EngineDb.Scalar("SELECT group_concat(mappedTitle) FROM SoftwareUsage WHERE isReported = 1") as string == "Word,Excel");
            var sent = _server.Received("api/v1/bizProgramActivityLog").SelectMany(r => r.Body).ToList();
            Assert.Equal(new[] { "Word 10", "Excel 2" }, sent.Select(i => i["softName"] + " " + i["usageDuration"]).Distinct()); // minutes
            Assert.All(sent, i => Assert.Equal((device.Id, device.OrgId, yesterday), ((string)i["equipmentId"], (string)i["orgId"], (string)i["runDate"])));
        }
    }
}

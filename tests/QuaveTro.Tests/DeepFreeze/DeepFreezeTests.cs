using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Prism.Ioc;
using Prism.Services.Dialogs;
using QuaveTro.DeepFreeze.Models;
using QuaveTro.DeepFreeze.Services;
using QuaveTro.DeepFreeze.ViewModels;
using QuaveTro.Infrastructure.Services;
using QuaveTro.Tests.Infrastructure;
using QuaveTro.Tests.Modules;
using WelriVan.Infrastructure.Commons;
using Xunit;

namespace QuaveTro.Tests.DeepFreeze
{
    /// <summary>The management server stand-in, with EndpointConfig pointed at it for this class (read once per process, so its Lazy is swapped).</summary>
    public sealed class FreezeServerFixture : IDisposable
    {
        public const string Route = "api/v1/diskInformation";
        private readonly StandInServer _server = new StandInServer();
        public ManagementServer.Server Server => _server.Server;

        /// <summary>The freeze reports received so far, waiting up to 10 s for <paramref name="count"/> (they are posted from the thread pool).</summary>
        public List<ManagementServer.Received> Reports(int count)
        {
            EngineDb.Until(() => _server.Received(Route).Count >= count, 10);
            return _server.Received(Route);
        }

        public void Dispose() => _server.Dispose();
    }

    public class DeepFreezeTests : IClassFixture<FreezeServerFixture>
    {
        private const string EquipmentId = "1800000000000000007";
        private readonly FreezeServerFixture _server;

        public DeepFreezeTests(FreezeServerFixture server)
        {
            _server = server;
            EngineDb.Reset();
            IsLive.equipmentId = EquipmentId;
            lock (server.Server.Store) server.Server.Store.Received.Clear();
        }

        /// <summary>The driver as the service exposes it: what is frozen, whether it is ready, and the calls it got.</summary>
        private sealed class FakeFreezeService : IDeepFreezeService
        {
            public List<string> Protected = new List<string>();
            public bool Installed = true;
            public List<string> Calls = new List<string>();
            public bool EnsureDriverInstalled() { Calls.Add("ENSURE"); return Installed; }
            public List<string> GetProtectedDrives() => Protected;
            public void FreezeAndReboot(IEnumerable<string> d) => Calls.Add("FREEZE " + string.Join(",", d));
            public void UnfreezeAndReboot(IEnumerable<string> d) => Calls.Add("UNFREEZE " + string.Join(",", d));
            public bool AddSaveData(string d) => throw new NotSupportedException();
            public bool RemoveSaveData(string d) => throw new NotSupportedException();
            public void UninstallDriverAndReboot() => throw new NotSupportedException();
            public bool CheckAndFixDataDirectory(string p) => throw new NotSupportedException();
        }

        /// <summary>Opens the registered password dialog's view model, types, confirms; a dialog still open is then cancelled.</summary>
        private sealed class TypingDialogService : IDialogService
        {
            public string Typed;
            public PasswordDialogViewModel Dialog;

            public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
            {
                Assert.Equal("PasswordDialogView", name);
                Dialog = new PasswordDialogViewModel();
                IDialogResult result = null;
                Dialog.RequestClose += r => result = r;
                Dialog.InputPassword = Typed;
                Dialog.ConfirmCommand.Execute();
                if (result == null) Dialog.CancelCommand.Execute();
                callback(result);
            }
        }

        private sealed class Provider : IContainerProvider
        {
            public IDeepFreezeService Service;
            public object Resolve(Type type) => Service;
            public T Resolve<T>() => (T)Service;
        }

        [Theory]
        [InlineData("246810", "246810", true, true)]
        [InlineData("246810", "246810", false, false)] // the driver is missing: install prompt instead of the page
        [InlineData("246810", "888888", true, false)]
        [InlineData("246810", "", true, false)]
        [InlineData("246810", null, true, false)]
        [InlineData("", "888888", true, true)]         // no password set: the default
        public void Start_OpensTheDiskManager_OnlyWithTheStoredPasswordAndTheDriver(string stored, string typed, bool installed, bool opens)
        {
            EngineDb.Exec("UPDATE SystemPassword SET icePassword = @p0", stored);
            var service = new FakeFreezeService { Installed = installed };
            var regions = new FakeRegionManager();
            var dialogs = new TypingDialogService { Typed = typed };

            new DeepFreezeMainViewModel(dialogs, regions, service).StartCommand.Execute();

            Assert.Equal(opens ? new[] { "DiskManagerView" } : new string[0], regions.Navigated);
            bool passed = typed == (stored == "" ? "888888" : stored);
            Assert.Equal(passed ? new[] { "ENSURE" } : new string[0], service.Calls);
            // A wrong entry stays in the dialog with the message and an emptied box.
            Assert.Equal(passed ? (false, null, typed) : (true, "密码错误，请重新输入。", ""),
                (dialogs.Dialog.HasError, dialogs.Dialog.ErrorMessage, dialogs.Dialog.InputPassword));
        }

        [Fact]
        public void DiskList_HoldsTheReadyFixedDrives_MarkedAsTheDriverSays_WhenPowerShellIsMissing()
        {
            var fixedDrives = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).ToList();
            string first = fixedDrives[0].Name.Substring(0, 1).ToUpper();

            List<DiskItemModel> disks = new DiskService(new FakeFreezeService { Protected = { first } }).GetValidDisks();

            // No PowerShell here: the USB lookup fails quietly and drops nothing.
            Assert.Equal(fixedDrives.Select(d => d.Name.Substring(0, 1).ToUpper()), disks.Select(d => d.DriveLetter));
            Assert.Equal(disks.Select(d => d.DriveLetter == first), disks.Select(d => d.IsProtected));
            Assert.Equal(Math.Round(fixedDrives[0].TotalSize / 1073741824.0, 1), disks[0].TotalSizeGB);
            Assert.All(disks, d => Assert.False(d.IsSelected));
        }

        [Theory]
        [InlineData(new[] { "E", "C", "H" }, "3,1", 1)] // H has no server code
        [InlineData(new string[0], "", 0)]
        public void Report_SendsTheServerCodesOfTheFrozenDrives(string[] frozen, string disks, int onOff)
        {
            new FreezeReportManager(new FakeFreezeService { Protected = frozen.ToList() }).ReportCurrentState(EquipmentId);

            var body = _server.Reports(1).Single().Body;
            Assert.Equal((EquipmentId, disks, onOff), ((string)body["equipmentId"], (string)body["diskDrive"], (int)body["onOff"]));
        }

        [Theory]
        [InlineData("FREEZE:1,3", true, "FREEZE C,E")]
        [InlineData("unfreeze: 2 ,9,,2", true, "UNFREEZE D,D")] // unknown codes are skipped
        [InlineData("FREEZE:1", false, null)]                   // driver not ready
        [InlineData("REBOOT:1", true, null)]
        [InlineData("FREEZE:9,x", true, null)]
        [InlineData("FREEZE", true, null)]
        [InlineData("FREEZE:1:2", true, null)]
        [InlineData(" ", true, null)]
        public void ServerCommand_IsParsedToTheServiceCall_ThenTheStateIsReported(string msg, bool installed, string call)
        {
            var service = new FakeFreezeService { Installed = installed, Protected = { "D" } };
            var current = typeof(ContainerLocator).GetProperty(nameof(ContainerLocator.Current));
            object saved = current.GetValue(null);
            current.SetValue(null, new Provider { Service = service });
            try { DeepFreezeWebSocketHandler.HandleCommand(msg); }
            finally { current.SetValue(null, saved); }

            Assert.Equal(call, service.Calls.FirstOrDefault(c => c != "ENSURE"));
            if (call == null) { Thread.Sleep(300); Assert.Empty(_server.Reports(0)); return; }
            Assert.Equal("2", (string)_server.Reports(1).Single().Body["diskDrive"]);
        }
    }
}

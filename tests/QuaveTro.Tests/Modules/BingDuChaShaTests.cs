using System;
using System.IO;
using System.Linq;
using System.Threading;
using Prism.Events;
using Prism.Services.Dialogs;
using QuaveTro.BingDuChaSha.ViewModels;
using QuaveTro.Tests.Infrastructure;
using Xunit;

namespace QuaveTro.Tests.Modules
{
    /// <summary>The USB check: no USB drive here, and no KillVirusDll.dll (a native Windows library).</summary>
    public class BingDuChaShaTests
    {
        [Fact]
        public void Start_WithoutUsbDrive_AsksForOne_AndConfirmingGoesToTheScanPage()
        {
            Assert.DoesNotContain(DriveInfo.GetDrives(), d => d.DriveType == DriveType.Removable);
            var events = new EventAggregator();
            var regions = new FakeRegionManager();
            var dialogs = new FakeDialogService();
            IDialogResult closed = null;
            dialogs.Dialog = (name, parameters, callback) =>
            {
                var detect = new UPanDetectViewModel(dialogs, events);
                detect.RequestClose += r => closed = r;
                detect.ConfirmCommand.Execute();
            };
            var start = new UPanVirusKillViewModel(dialogs, regions, events);

            start.StartUPanKillCommand.Execute();

            Assert.Equal(new[] { "UPanDetect" }, dialogs.Shown);
            Assert.Equal(ButtonResult.OK, closed.Result);
            Assert.Equal(new[] { "UPanVirusScaning" }, regions.Navigated);
            GC.KeepAlive(start);
        }

        [Fact]
        public void ScanPage_GoesToTheOutcomeAfter5s_OnlyIfTheUserStayed()
        {
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            try
            {
                var regions = new FakeRegionManager();
                var stayed = new UPanVirusScaningViewModel(regions);
                var left = new UPanVirusScaningViewModel(regions);
                left.OnNavigatedFrom(null);

                EngineDb.Until(() => regions.Navigated.Count != 0, 10);
                Thread.Sleep(500);

                Assert.Equal(new[] { "UPanVirusDetectOutcome" }, regions.Navigated);
            }
            finally { SynchronizationContext.SetSynchronizationContext(old); }
        }
    }
}

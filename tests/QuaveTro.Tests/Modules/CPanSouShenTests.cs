using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prism.Services.Dialogs;
using QuaveTro.CPanSouShen.ViewModels;
using QuaveTro.CPanSouShen.WorkControl;
using QuaveTro.Infrastructure.Models;
using QuaveTro.Infrastructure.Services;
using Xunit;

namespace QuaveTro.Tests.Modules
{
    /// <summary>
    /// The C-drive scan over a tree made here, listed in files.txt (relative here, like every C:\ path on Linux) through
    /// environment variables, as the shipped file names %TEMP% and %USERPROFILE%. The scan runs the steps of
    /// ScanningViewModel.DoScan (whose timers need WPF) but the recycle bin's, which needs the Windows shell.
    /// </summary>
    public class CPanSouShenTests : IDisposable
    {
        private const string FilesTxt = @"C:\MG\PCJK\UI\Data\files.txt";
        private readonly string _root = Path.Combine(Path.GetTempPath(), "cpan-" + Guid.NewGuid().ToString("N"));
        private readonly string _moveTarget = @"X:\C盘搬家";

        public CPanSouShenTests()
        {
            Sparse(P("temp", "big.tmp"), 1536L * 1024 * 1024 - 512 * 1024);
            Sparse(P("temp", "sub", "small.tmp"), 512 * 1024);
            Sparse(P("logs", "cbs.log"), 256 * 1024);
            Sparse(P("logs", "keep.txt"), 1000);
            Sparse(P("desk", "plan.docx"), 20 * 1024);
            Sparse(P("desk", ".hidden.ini"), 100);
            Sparse(P("pics", "p.jpg"), 30 * 1024);
            foreach (var name in new[] { "temp", "logs", "desk", "pics" })
                Environment.SetEnvironmentVariable("CPAN_" + name.ToUpper(), P(name));
            File.WriteAllLines(FilesTxt, new[]
            {
                "1，文件夹，1，%CPAN_TEMP%", "2，文件，2，%CPAN_LOGS%\\*.log", "3，搬家，1，%CPAN_DESK%", "4，搬家，4，%CPAN_PICS%"
            });
            QingLiViewModel.data1.Clear();
            QingLiViewModel.dataMove.Clear();
            MoveFilesMsg.FileCheckPathtem.Clear();
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
            if (Directory.Exists(_moveTarget)) Directory.Delete(_moveTarget, true);
            File.Delete(FilesTxt);
        }

        private string P(params string[] parts) => Path.Combine(new[] { _root }.Concat(parts).ToArray());

        private static void Sparse(string path, long size)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path)) file.SetLength(size);
        }

        /// <summary>The Scanning page: files.txt read on each visit, then DoScan's steps.</summary>
        private static void Scan()
        {
            new GetFilepath().GetFilespath();
            var engine = new ClearRecycle();
            ClearRecycle.RecycleBinSize = 0;
            engine.TongJi();
            engine.TongJiMoveFiles();
            engine.TypeClassify();
            engine.MoveTypeClassify();
        }

        private static string Rows(List<QuaveTro.CPanSouShen.Models.filesTypeSize> rows) =>
            string.Join("; ", rows.Select(r => $"{r.fileType} {r.typeName} {r.typeSize}"));

        [Fact]
        public void Scan_ClassifiesJunkByTypeAndSize_AndListsTheFilesToMove()
        {
            Scan();
            Scan();

            // A second visit reads files.txt anew instead of adding its lines again.
            Assert.Equal(4, GetFilepath.allfilePaths.Count);
            Assert.Equal("1 系统临时文件 1.50G; 2 系统日志 0.25MB", Rows(ClearRecycle.ClearTypes));
            Assert.Equal("1 桌面文件 0.02MB; 4 图片 0.03MB", Rows(ClearRecycle.MoveTypes));
            Assert.Equal(new[] { P("desk", "plan.docx"), P("pics", "p.jpg") }, ClearRecycle.MovefileParamenter.Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(1536L * 1024 * 1024 + 256 * 1024 + 50 * 1024, new ClearRecycle().GetRecycleBinSize());
        }

        [Fact]
        public void QingLi_CleansTheTickedTypes_AndShowsWhatIsLeft()
        {
            Scan();
            var page = new QingLiViewModel(new FakeDialogService(), new FakeRegionManager());
            Assert.Same(ClearRecycle.ClearTypes, page.ClearTypes);
            // What the view's check handler (chk) records for the ticked "1.50G" row.
            QingLiViewModel.data1.Add(new Item { fileType = 1, size = 1536 });

            page.CleanCommand.Execute();

            Assert.False(File.Exists(P("temp", "big.tmp")));
            Assert.False(File.Exists(P("temp", "sub", "small.tmp")));
            Assert.True(File.Exists(P("logs", "cbs.log")));
            Assert.Equal("2 系统日志 0.25MB", Rows(page.ClearTypes));
            Assert.Empty(QingLiViewModel.data1);
        }

        [Fact]
        public void QingLi_MovesTheTickedTypeAndTheFilesTickedInFilesShow_ToTheChosenDisk()
        {
            Scan();
            var dialogs = new FakeDialogService();
            var page = new QingLiViewModel(dialogs, new FakeRegionManager());
            QingLiViewModel.dataMove.Add(new Item { fileType = 1, size = 0.02 });
            MoveFilesMsg.FileCheckPathtem.Add(P("pics", "p.jpg"));
            string pick = null;
            dialogs.Dialog = (name, parameters, callback) =>
            {
                Assert.Equal("MoveFileSelect", name);
                var select = new MoveFileSelectViewModel();
                select.RequestClose += callback;
                select.OnDialogOpened(parameters);
                select.ConfirmCommand.Execute();      // no disk picked: the dialog stays open
                if (pick == null) { select.CloseCommand.Execute(); return; }
                Globaldata.diskMove = pick;           // the view's radio button
                select.ConfirmCommand.Execute();
            };

            page.MoveCommand.Execute();               // closed without a disk
            Assert.True(File.Exists(P("desk", "plan.docx")));

            pick = "X";
            page.MoveCommand.Execute();

            string Moved(string path) => Path.Combine(_moveTarget, path.Substring(Path.GetPathRoot(path).Length));
            Assert.True(File.Exists(Moved(P("desk", "plan.docx"))));
            Assert.True(File.Exists(Moved(P("pics", "p.jpg"))));
            Assert.False(File.Exists(P("desk", "plan.docx")));
            Assert.True(File.Exists(P("desk", ".hidden.ini")));
            Assert.Empty(ClearRecycle.MovefileParamenter);
            Assert.Empty(page.MoveTypes);
            Assert.Equal(new[] { "MoveFileSelect", "MoveFileSelect" }, dialogs.Shown);
        }

        [Fact]
        public void MoveFiles_LeavesAFileWhoseTargetExists()
        {
            string target = P("target"), taken = P("desk", "plan.docx"), free = P("pics", "p.jpg");
            Sparse(Path.Combine(target, taken.Substring(Path.GetPathRoot(taken).Length)), 1);

            var moved = MoveFilesMsg.MoveFiles(new[] { taken, free }, target);

            Assert.Equal(new[] { free }, moved);
            Assert.True(File.Exists(taken));
            Assert.True(File.Exists(Path.Combine(target, free.Substring(Path.GetPathRoot(free).Length))));
        }
    }
}

using QuaveTro.CPanSouShen.Models;
using QuaveTro.Infrastructure.Models;
using QuaveTro.Infrastructure.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace QuaveTro.CPanSouShen.WorkControl
{
    /// <summary>
    /// The C-drive scan. A files.txt line (GetFilepath.allfilePaths) is "ID，检测方式，检测类型，路径": 检测方式 "文件夹"
    /// takes every file under the folder as junk, "文件" the files of the folder that match the path's last part
    /// (such as *.log), "搬家" every visible file under the folder as a file to move; 检测类型 is the type number.
    /// The recycle bin is junk of type 0. The results are static: the QingLi, FilesShow and MoveFileSelect pages use them.
    /// </summary>
    public class ClearRecycle
    {
        /// <summary>Bytes found so far by the scan.</summary>
        public static long RecycleBinSize;
        /// <summary>The junk found, and the files that can move (listed by FilesShow through MoveFilesMsg).</summary>
        public static List<FileParamenter> ClearfileParamenter = new List<FileParamenter>();
        public static List<FileParamenter> MovefileParamenter = new List<FileParamenter>();
        /// <summary>One row per type for QingLi's two lists (TypeClassify / MoveTypeClassify).</summary>
        public static List<filesTypeSize> ClearTypes = new List<filesTypeSize>();
        public static List<filesTypeSize> MoveTypes = new List<filesTypeSize>();

        public static readonly Dictionary<int, string> ClearTypeNames = new Dictionary<int, string>
        { [0] = "回收站", [1] = "系统临时文件", [2] = "系统日志", [3] = "浏览器缓存", [4] = "系统更新缓存" };
        public static readonly Dictionary<int, string> MoveTypeNames = new Dictionary<int, string>
        { [1] = "桌面文件", [2] = "我的文档", [3] = "下载", [4] = "图片", [5] = "视频", [6] = "音乐" };

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, uint dwFlags);

        private volatile string _pathName = "";
        private readonly HashSet<string> _seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The folder being read now (read by the scanning page's timer while the scan runs).</summary>
        public string GetRecyclePathName() => _pathName;

        public long GetRecycleBinSize() => Interlocked.Read(ref RecycleBinSize);

        /// <summary>Degrees the scanning ring turns per 10 ms tick.</summary>
        public int GetCycle() => 6;

        /// <summary>Lists the junk that files.txt names.</summary>
        public void TongJi() => ClearfileParamenter = Collect(p => p.CheckType != "搬家");

        /// <summary>Lists the files in the folders that files.txt marks 搬家.</summary>
        public void TongJiMoveFiles() => MovefileParamenter = Collect(p => p.CheckType == "搬家");

        /// <summary>Adds the recycle bin's items (type 0); a deleted folder counts by the files in it.</summary>
        public void WriteLineRecycleBin(Shell32.Folder folder)
        {
            if (folder == null) return;
            try
            {
                foreach (Shell32.FolderItem2 item in folder.Items())
                {
                    _pathName = item.Path;
                    if (Directory.Exists(item.Path)) Walk(item.Path, "*", true, f => Add(ClearfileParamenter, f.FullName, f.Length, 0));
                    else Add(ClearfileParamenter, item.Path, item.Size, 0);
                }
            }
            catch (Exception ex)
            {
                WelriVan.Infrastructure.Services.LogerHelper.Error("读取回收站失败" + ex);
            }
        }

        public void TypeClassify() => ClearTypes = Classify(ClearfileParamenter, ClearTypeNames);

        public void MoveTypeClassify() => MoveTypes = Classify(MovefileParamenter, MoveTypeNames);

        /// <summary>
        /// Deletes the junk of the given types (type 0 empties the recycle bin), takes it off the list and regroups the
        /// rows; a file that cannot be deleted (in use, read-only) stays listed. Returns the bytes freed.
        /// </summary>
        public static long Clean(IEnumerable<int> fileTypes)
        {
            var types = new HashSet<int>(fileTypes);
            var deleted = new HashSet<FileParamenter>();
            if (types.Remove(0) && SHEmptyRecycleBin(IntPtr.Zero, null, 7) >= 0)
                deleted.UnionWith(ClearfileParamenter.Where(f => f.filesType == 0));
            foreach (var file in ClearfileParamenter.Where(f => types.Contains(f.filesType)))
            {
                try
                {
                    File.Delete(file.Name);
                    deleted.Add(file);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    WelriVan.Infrastructure.Services.LogerHelper.Error("清理文件失败 " + file.Name + " " + ex.Message);
                }
            }
            ClearfileParamenter.RemoveAll(deleted.Contains);
            ClearTypes = Classify(ClearfileParamenter, ClearTypeNames);
            return deleted.Sum(f => f.Unit);
        }

        /// <summary>Size text of the rows and of MoveFilesMsg's files (UnitStr): "x.xxG" from 1024 MB on, else "x.xxMB".</summary>
        public static string SizeText(long bytes) =>
            bytes / 1048576 >= 1024 ? (bytes / 1048576 / 1024.0).ToString("F2") + "G" : (bytes / 1048576.0).ToString("F2") + "MB";

        private static List<filesTypeSize> Classify(List<FileParamenter> files, Dictionary<int, string> names) =>
            files.GroupBy(f => f.filesType).OrderBy(g => g.Key).Select((g, i) => new filesTypeSize
            {
                Id = i,
                fileType = g.Key,
                typeName = names.TryGetValue(g.Key, out var name) ? name : "其他",
                typeSize = SizeText(g.Sum(f => f.Unit))
            }).ToList();

        private List<FileParamenter> Collect(Func<FilePath, bool> which)
        {
            var found = new List<FileParamenter>();
            _seen.Clear();
            foreach (var line in GetFilepath.allfilePaths.Where(which))
            {
                int.TryParse(line.Type, out int type);
                bool pattern = line.CheckType == "文件", move = line.CheckType == "搬家";
                string folder = pattern ? line.Name.Substring(0, line.Name.Length - line.Match.Length).TrimEnd('\\') : line.Name;
                Walk(folder, pattern ? line.Match : "*", !pattern, f =>
                {
                    // Hidden and system files (desktop.ini and the like) stay where they are.
                    if (!move || (f.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0)
                        Add(found, f.FullName, f.Length, type);
                });
            }
            return found;
        }

        private void Add(List<FileParamenter> list, string path, long size, int type)
        {
            if (!_seen.Add(path)) return;
            list.Add(new FileParamenter { Name = path, Unit = size, filesType = type });
            Interlocked.Add(ref RecycleBinSize, size);
        }

        /// <summary>The files of the folder matching the pattern, and with <paramref name="deep"/> those of its subfolders
        /// (junctions are not followed); a folder that cannot be read is passed over.</summary>
        private void Walk(string folder, string pattern, bool deep, Action<FileInfo> found)
        {
            _pathName = folder;
            try
            {
                var dir = new DirectoryInfo(folder);
                foreach (var file in dir.GetFiles(pattern)) found(file);
                if (deep)
                    foreach (var sub in dir.GetDirectories())
                        if ((sub.Attributes & FileAttributes.ReparsePoint) == 0) Walk(sub.FullName, pattern, true, found);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException || ex is ArgumentException)
            {
            }
        }
    }

}

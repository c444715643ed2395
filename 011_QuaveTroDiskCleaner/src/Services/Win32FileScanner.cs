using System;
using System.IO;

namespace QuaveTro.DiskCleaner.Services
{
    /// <summary>
    /// Lists one folder level, with the framework's enumeration (FindFirstFile/FindNextFile on Windows): each file
    /// goes to onFile, each subfolder's full path to onSubDirectory; either may be null. A folder that cannot be read
    /// lists nothing from the point where reading failed. Linked folders (reparse points) are not passed on, so a walk
    /// never leaves the tree it started in.
    /// </summary>
    public static class Win32FileScanner
    {
        public struct FileEntry
        {
            public string FileName;
            public string FilePath;
            public long FileSizeBytes;
        }

        public static void EnumerateDirectory(string dir, Action<FileEntry> onFile, Action<string> onSubDirectory)
        {
            try
            {
                foreach (var entry in new DirectoryInfo(dir).EnumerateFileSystemInfos())
                {
                    if (entry is FileInfo file)
                        onFile?.Invoke(new FileEntry { FileName = file.Name, FilePath = file.FullName, FileSizeBytes = file.Length });
                    else if ((entry.Attributes & FileAttributes.ReparsePoint) == 0)
                        onSubDirectory?.Invoke(entry.FullName);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
            {
            }
        }
    }
}

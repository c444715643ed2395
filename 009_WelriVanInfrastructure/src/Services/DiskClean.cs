using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace WelriVan.Infrastructure.Services
{
    public class DiskClean
    {
        public void formatDisk(string driveLetter)
        {
            try
            {
                if (!driveLetter.EndsWith(":"))
                {
                    driveLetter += ":";
                }
                bool isC = driveLetter.IndexOf("c", StringComparison.OrdinalIgnoreCase) >= 0;
                if (diskExist(driveLetter + "\\") && !isC)
                {
                    FormatDiskAsync(driveLetter);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }

        }

        private bool diskExist(string driveLetter)
        {
            // 查找是否存在指定的驱动器
            bool driveExists = DriveInfo.GetDrives().Any(d => d.Name.Equals(driveLetter, StringComparison.OrdinalIgnoreCase));

            // 返回结果：true 表示驱动器存在，false 表示不存在
            return driveExists;
        }

        // 异步方法
        public static async Task FormatDiskAsync(string driveLetter)
        {
            if (!driveLetter.EndsWith(":"))
            {
                driveLetter += ":";
            }
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = $"/c format {driveLetter} /FS:NTFS /Q /Y",
                    Verb = "runas",
                    UseShellExecute = true,
                    CreateNoWindow = true
                };

                // 使用 Task.Run 包装同步操作
                await Task.Run(() =>
                {
                    using (Process process = Process.Start(startInfo))
                    {
                        if (process != null)
                        {
                            process.WaitForExit();
                            if (process.ExitCode != 0)
                            {
                                throw new InvalidOperationException($"format exited with code {process.ExitCode}");
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }

        }
    }
}

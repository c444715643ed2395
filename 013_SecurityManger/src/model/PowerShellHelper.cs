/*
 * Drives Windows PowerShell as a child process to manage Windows updates. SetExecutionPolicy
 * changes the current user's script policy, GetKbUpdates runs Get-WindowsUpdate and maps its JSON
 * output to WindowsUpdateInfo items, and the install and uninstall methods run one cmdlet for a
 * single checked KB number. MoveModuleToPowerShellPath copies a module folder into the
 * machine-wide module directory. Outcomes are reported on the console, with a bool only from
 * InstallUpdateByKbNumber.
 */
using Newtonsoft.Json;
using SecurityManger.Pages;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace SecurityManger.model
{
    public class PowerShellHelper
    {
        // 假设你在运行时知道源文件夹路径
        public static void MoveModuleToPowerShellPath(string sourceFolderPath)
        {
            // PowerShell 模块默认的存放路径
            string powerShellModulesPath = @"C:\Program Files\WindowsPowerShell\Modules";

            // 获取源文件夹名称并生成目标路径
            string targetFolderPath = Path.Combine(powerShellModulesPath, Path.GetFileName(sourceFolderPath));

            // 检查源文件夹是否存在
            if (!Directory.Exists(sourceFolderPath))
            {
                Console.WriteLine("指定的源文件夹不存在。");
                return;
            }

            // Writing under Program Files normally needs an elevated process, which the first
            // catch reports; files copied before a failure stay in the target.
            try
            {
                // 复制文件夹到 PowerShell 模块目录
                CopyDirectory(sourceFolderPath, targetFolderPath);
                Console.WriteLine("模块已成功移动到 PowerShell 模块目录中。");
            }
            catch (UnauthorizedAccessException)
            {
                Console.WriteLine("需要管理员权限才能将模块移动到目标路径。");
            }
            catch (Exception ex)
            {
                Console.WriteLine("出现错误: " + ex.Message);
            }
        }

        // 复制文件夹的辅助方法
        private static void CopyDirectory(string sourceDir, string targetDir)
        {
            // 创建目标文件夹
            Directory.CreateDirectory(targetDir);

            // 复制文件夹中的所有文件
            foreach (var file in Directory.GetFiles(sourceDir))
            {
                var destFile = Path.Combine(targetDir, Path.GetFileName(file));
                // Same-named files are overwritten, so a rerun refreshes an installed module in
                // place; files present only in the target are kept.
                File.Copy(file, destFile, true);
            }

            // 递归复制子文件夹
            foreach (var dir in Directory.GetDirectories(sourceDir))
            {
                // Recursion mirrors the tree: source\A\B becomes target\A\B, and each level
                // creates its folder before copying into it.
                var destDir = Path.Combine(targetDir, Path.GetFileName(dir));
                CopyDirectory(dir, destDir);
            }
        }
        // 用于存储补丁更新项的 ObservableCollection
        public static ObservableCollection<WindowsUpdateInfo> KbUpdates = new ObservableCollection<WindowsUpdateInfo>();

        // 执行 PowerShell 命令，设置执行策略
        public static void SetExecutionPolicy()
        {
            try
            {
                // UseShellExecute must be true for the runas verb to request elevation, so output
                // cannot be redirected and only the exit code reports the result; declining the
                // elevation prompt throws and lands in the catch below.
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = "Set-ExecutionPolicy RemoteSigned -Scope CurrentUser -Force",
                    Verb = "runas", // 以管理员权限执行
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                using (Process process = Process.Start(psi))
                {
                    process.WaitForExit();
                    // Exit code 0 counts as success; any other code is reported as failure.
                    if (process.ExitCode == 0)
                    {
                        Console.WriteLine("执行策略已成功更改为 RemoteSigned");
                    }
                    else
                    {
                        Console.WriteLine("执行策略更改失败");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("出现错误: " + ex.Message);
            }
        }
        // 获取补丁列表并解析 JSON 数据
        public ObservableCollection<WindowsUpdateInfo> GetKbUpdates()
        {
            // Each call returns its own new collection, left empty when anything fails.
            var kbUpdates = new ObservableCollection<WindowsUpdateInfo>();

            // 设置 PowerShell 命令
            var command = "-Command \" Get-WindowsUpdate | ConvertTo-Json\"";

            try
            {
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = command,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    Verb = "runas", // 以管理员权限执行
                    CreateNoWindow = true
                };

                using (Process process = Process.Start(psi))
                {
                    if (process != null)
                    {
                        // Standard output is read to the end before WaitForExit, so a large JSON
                        // result cannot fill the pipe and stall the child while this side waits.
                        string output = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();

                        // Empty output skips parsing and leaves the collection empty.
                        if (!string.IsNullOrEmpty(output))
                        {
                            // 解析 PowerShell 返回的 JSON 数据
                            dynamic updates = JsonConvert.DeserializeObject(output); // 使用 Newtonsoft.Json 解析返回的 JSON

                            // ConvertTo-Json emits a single object rather than an array when there
                            // is one update: that object is the list's only item.
                            if (updates is Newtonsoft.Json.Linq.JObject single) updates = new Newtonsoft.Json.Linq.JArray(single);
                            // Each item is read dynamically by property name; a property missing
                            // from the JSON yields null, so that field of WindowsUpdateInfo stays
                            // null.
                            foreach (var update in updates)
                            {
                                string status = update.Status;
                                string kbNumber = update.KB;
                                string size = update.Size;
                                string title = update.Title;

                                // 将解析后的数据添加到集合中
                                kbUpdates.Add(new WindowsUpdateInfo
                                {
                                    Status = status,
                                    KB = kbNumber,
                                    Size = size,
                                    Title = title
                                });
                                // 打印每条补丁信息到控制台
                                Console.WriteLine($"Status: {status}, KB: {kbNumber}, Size: {size}, Title: {title}");
                            }
                        }
                        else
                        {
                            Console.WriteLine("没有获取到更新信息。");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("获取更新项失败: " + ex.Message);
            }

            return kbUpdates;
        }

        // 方法：根据补丁编号安装未安装的补丁
        public static bool InstallUpdateByKbNumber(string kbNumber)
        {
            try
            {
                // Only letters and digits pass, so a value like "KB123456" is accepted while
                // spaces, quotes or semicolons are rejected before the value is placed inside the
                // -Command string.
                if (kbNumber == null || !Regex.IsMatch(kbNumber, "^[A-Za-z0-9]+$"))
                {
                    Console.WriteLine("补丁编号无效: " + kbNumber);
                    return false;
                }

                // 构建安装命令
                var command = $"-Command \"Install-WindowsUpdate -KBArticleID {kbNumber} -AcceptAll -IgnoreReboot\"";

                // 启动 PowerShell 命令
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = command,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    Verb = "runas", // 以管理员权限执行
                    CreateNoWindow = true
                };

                using (Process process = Process.Start(psi))
                {
                    if (process != null)
                    {
                        // 读取 PowerShell 输出
                        string output = process.StandardOutput.ReadToEnd();
                        // Success is decided only by whether anything was written to standard
                        // error; the exit code is not checked, so any error-stream text counts as
                        // failure.
                        string error = process.StandardError.ReadToEnd();
                        process.WaitForExit();

                        // 处理输出和错误
                        if (!string.IsNullOrEmpty(error))
                        {
                            Console.WriteLine("安装失败: " + error);
                            return false; // 返回失败
                        }
                        else
                        {
                            Console.WriteLine($"补丁 {kbNumber} 已成功安装。");
                            return true; // 返回成功
                        }
                    }
                    else
                    {
                        // Process.Start can return null when no new process is started; that
                        // counts as failure.
                        return false; // 如果进程未启动
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as powershell.exe not being found, is logged and reported as
                // false, like other failures.
                Console.WriteLine("安装过程发生异常: " + ex.Message);
                return false; // 返回异常失败
            }
        }

        // 方法：根据补丁编号卸载已安装的补丁
        public static void UninstallUpdateByKbNumber(string kbNumber)
        {
            try
            {
                // Same letters-and-digits check as in InstallUpdateByKbNumber; this method returns
                // nothing, so its outcome is visible only on the console.
                if (kbNumber == null || !Regex.IsMatch(kbNumber, "^[A-Za-z0-9]+$"))
                {
                    Console.WriteLine("补丁编号无效: " + kbNumber);
                    return;
                }

                // 构建卸载命令
                var command = $"-Command \"Uninstall-WindowsUpdate -KBArticleID {kbNumber} -AcceptAll -IgnoreReboot\"";

                // 启动 PowerShell 命令
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = command,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    Verb = "runas", // 以管理员权限执行
                    CreateNoWindow = true
                };

                using (Process process = Process.Start(psi))
                {
                    if (process != null)
                    {
                        string output = process.StandardOutput.ReadToEnd();
                        string error = process.StandardError.ReadToEnd();
                        process.WaitForExit();

                        // As with install, any text on standard error is treated as failure.
                        if (!string.IsNullOrEmpty(error))
                        {
                            Console.WriteLine("卸载失败: " + error);
                        }
                        else
                        {
                            Console.WriteLine($"补丁 {kbNumber} 已成功卸载。");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("卸载过程发生异常: " + ex.Message);
            }
        }
    }

}

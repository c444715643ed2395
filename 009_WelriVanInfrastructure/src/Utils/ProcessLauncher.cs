/*
 * Starts a program, document or other path through the Windows shell with optional arguments,
 * printing the outcome to the console instead of throwing.
 */
using System;
using System.Diagnostics;

namespace WelriVan.Infrastructure.Utils
{
    public class ProcessLauncher
    {
        public static void LaunchProcess2(string processPath, string arguments = null)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo()
            {
                FileName = processPath,
                Arguments = arguments ?? string.Empty,
                UseShellExecute = true                   // 使用操作系统 shell 直接启动
            };

            try
            {
                // The returned Process is not kept, so callers cannot wait on or stop the launched
                // program.
                Process.Start(processStartInfo);
                Console.WriteLine("成功启动进程: " + processPath + " " + arguments);
            }
            catch (Exception ex)
            {
                Console.WriteLine("启动进程异常: " + ex);
            }
        }
    }
}
